/*
 * Lets the user pick one line, circle or ellipse, polyline, Bezier, spline or path shape, then
 * builds a parallel copy at a signed distance taken from a second pointer position.
 * OnShapeSelected stores the picked shape in mSrc and leaves selection mode. SetPoint dispatches
 * on the source type: each Offset* method derives the signed distance into mLastSpace from the
 * pointer and passes a clone to its DoOffset* partner, which may replace the magnitude with the
 * Gap option. Until the committing button release the result is only queued as a preview through
 * AddShape; on release ApplyOffset queues removal of the source (unless Copy is on) and makes the
 * new shape the next source. ReExecute repeats the last distance from the current mSrc for the OK
 * command.
 */
using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Parameters;
using CadMath2D.Path;
using PreCad.Document;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.UI;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using System;
using System.Collections.Generic;

namespace PreCad.Tool
{
    internal class OffsetTool : DrawTool
    {
        /// <summary>
        /// Pick point on the source shape; it is overwritten in place with Set, so this instance is
        /// never replaced.
        /// </summary>
        private readonly CadPoint mHitPoint = new CadPoint();
        /// <summary>
        /// Shape the next offset is measured from. It is set on selection and replaced after every
        /// applied offset by the newly added shape, so repeated offsets step outward from the
        /// latest result.
        /// </summary>
        private ShapePosition mSrc;
        /// <summary>
        /// Source hit of the last applied offset. OK is only available while this is non-null, and
        /// AddShape falls back to its layer.
        /// </summary>
        private ShapePosition mLastSelect;
        /// <summary>
        /// Signed offset distance shared by the Offset* and DoOffset* pairs and reused by
        /// ReExecute; the sign picks the side, and zero means there is nothing to repeat.
        /// </summary>
        private double mLastSpace;

        /// <summary>
        /// When checked, DoOffset* keep only the side (sign) from the pointer and take the
        /// magnitude from this value via DocToPaper. If mLastSpace is exactly 0, Math.Sign gives 0
        /// and the gap collapses to 0 as well.
        /// </summary>
        private readonly OptionItemDouble mGap = new OptionItemDouble("Gap", false, 20.0, true);
        private readonly OptionItemBoolean mCopy = new OptionItemBoolean("Copy", true);
        private readonly OptionItemBoolean mCopyStyle = new OptionItemBoolean("CopyStyle", true);
        private readonly OptionItemBoolean mCurrentLayer = new OptionItemBoolean("CurrentLayer", true);
        private OptionItemButton mReExeButton = new OptionItemButton("EditOk", "OK");
        private OptionItemButton mOptionButton = new OptionItemButton("Option::Option", "...");


        public override string StatusMessageSelect => Resources.ToolStatusMessageSel_Offset;

        public override string StatusMessageSet => Resources.ToolStatusMessageSet_Offset;

        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddOptionItem(mGap, Resources.ToolOption_Gap, 80, "");
            DrawController.AddOptionItem(mCopy, Resources.ToolOption_Copy, 0, "");
            DrawController.AddOptionItem(mCopyStyle, Resources.ToolOption_CopyStyle, 0, "");
            DrawController.AddOptionItem(mCurrentLayer, Resources.ToolOption_CurrentLayer, 0, Resources.ToolTip_OffsetTool_CurrentLayer);
            DrawController.AddOptionItem(mReExeButton, Resources.ToolOption_ReExecute, 80, "");
            DrawController.AddOptionItem(mOptionButton, Resources.ToolOption_Option, 80, "");
        }

        public override void OnActivated()
        {
            // Clears state from any earlier use so OK cannot repeat an offset from a previous
            // session.
            IsSelectMode = true;
            mLastSpace = 0.0;
            mSrc = null;
            mLastSelect = null;
            base.OnActivated();
        }
        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);
            menus.Add(CreateOkCommandMenuItem());
            // The checkable items read the live option state through lambdas, and their command
            // ids are the ones handled in OnCommand.
            menus.Add(new ContextSubMenuItem(Resources.ToolOption_Option, new ContextMenuItem[]
            {
                new ContextCheckableMenuItem("Option::Copy", Resources.ToolOption_Copy, () => mCopy.IsChecked),
                new ContextCheckableMenuItem("Option::CopyStyle", Resources.ToolOption_CopyStyle, () => mCopyStyle.IsChecked),
                new ContextCheckableMenuItem("Option::CurrentLayer", Resources.ToolOption_CurrentLayer, () => mCurrentLayer.IsChecked,Resources.ToolTip_OffsetTool_CurrentLayer),
                new ContextCommandMenuItem("Option::Option", Resources.ToolOption_Option),
            }));
        }

        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            // With checkOnly true the caller only asks whether a command is available; nothing is
            // toggled or executed.
            switch (cmd)
            {
                case "Option::Copy":
                    if (!checkOnly)
                    {
                        mCopy.IsChecked = !mCopy.IsChecked;
                    }
                    return true;
                case "Option::CopyStyle":
                    if (!checkOnly)
                    {
                        mCopyStyle.IsChecked = !mCopyStyle.IsChecked;
                    }
                    return true;
                case "Option::CurrentLayer":
                    if (!checkOnly)
                    {
                        mCurrentLayer.IsChecked = !mCurrentLayer.IsChecked;
                    }
                    return true;
                case "Option::Option":
                    if (!checkOnly)
                    {
                        var dlg = new UI.Dialog.OffsetToolOptionDialog();
                        DrawController.UIManager.ShowDialog(dlg);
                    }
                    return true;

                case OkCommand:
                    // Until ApplyOffset has recorded a selection there is no previous offset to
                    // repeat, so OK reports itself unavailable.
                    if (mLastSelect == null)
                    {
                        return false;
                    }
                    if (!checkOnly)
                    {
                        ReExecute();
                    }
                    return true;

            }

            return base.OnCommand(cmd, checkOnly);
        }
        /// <summary>
        /// Must stay in step with the type cases in SetPoint, or a selectable shape would produce
        /// no offset.
        /// </summary>
        public override bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape || shape is CircleShape || shape is PolylineShape || shape is BezierShape || shape is SplineShape || shape is PathShape;
        }

        protected override bool OnShapeSelected(CadPoint p)
        {
            // Only a single picked shape starts an offset; a multi-selection leaves the tool in
            // selection mode.
            if (SelectedShapes.Count == 1)
            {
                mLastSelect = null;
                mSrc = SelectedShapes[0].Hit;
                mHitPoint.Set(SelectedShapes[0].P);
                IsSelectMode = false;
            }
            return false;
        }

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // Reaching this without a source means no shape was picked, so the tool resets instead
            // of offsetting.
            if (mSrc == null)
            {
                DebugLog.Log(this, "setPoint:dst or src is null");
                ResetProcess();
                return false;
            }
            // Each call rebuilds its commands from scratch so previews from earlier pointer
            // positions do not accumulate.
            ModifyCommands.Clear();
            CadShape shape;
            switch (mSrc.Shape)
            {
                case LineShape line:
                    shape = OffsetLine(line,p, buttonAction);
                    break;
                case CircleShape circle:
                    shape = OffsetCircle(circle, p, buttonAction);
                    break;
                case PolylineShape polyline:
                    shape = OffsetPolyline(polyline, p, buttonAction);
                    break;
                case BezierShape bezier:
                    shape = OffsetBezier(bezier, p, buttonAction);
                    break;
                case SplineShape spline:
                    shape = OffsetSpline(spline, p, buttonAction);
                    break;
                case PathShape path:
                    shape = OffsetPath(path, p, buttonAction);
                    break;

                default:
                    shape = null;
                    break;
            }

            // A button release with a non-negative ProcessCount commits: the offset is applied and
            // the tool returns to selection for the next shape. Any other call only queues the
            // shape as a preview.
            if (ProcessCount >= 0 && buttonAction == ButtonAction.Up)
            {
                if (shape != null)
                {
                    ApplyOffset(shape);
                }
                IsSelectMode = true;
                SelectedShapes.Clear();
                return true;
            }
            if (shape!=null)
            {
                AddShape(shape);
            }
            return false;
        }

        private void ReExecute()
        {
            // A zero distance, or no source, gives nothing to repeat.
            if (mLastSpace.FloatEQ(0.0)) return;
            if (mSrc == null) return;
            // mSrc is the result of the previous offset here, so OK adds one more copy the same
            // distance further out. Only these four source types are handled; any other type
            // leaves ret false and nothing is added.
            var dst = mSrc.Shape.Clone();
            ModifyCommands.Clear();
            bool ret;
            switch (mSrc.Shape)
            {
                case LineShape line:
                    ret = DoOffsetLine((LineShape)dst, line);
                    break;
                case CircleShape circle:
                    ret = DoOffsetCircle((CircleShape)dst, circle);
                    break;
                case PolylineShape polyline:
                    ret = DoOffsetPolyline((PolylineShape)dst, polyline);
                    break;
                case BezierShape bezier:
                    ret = DoOffsetBezier((BezierShape)dst, bezier);
                    break;
                default:
                    ret = false;
                    break;
            }
            if (ret)
            {
                ApplyOffset(dst);
                UpdateShape();
            }

            // The view is redrawn whether or not a shape was produced.
            DrawController.InvalidateView(true);
        }

        private LineShape OffsetLine(LineShape src,CadPoint p,ButtonAction buttonAction)
        {
            // The sign of the cross product between the pointer vector and the line direction
            // decides the side; the magnitude is the perpendicular distance. For a line from (0,0)
            // to (10,0) and a pointer at (3,4), the foot is (3,0) and the magnitude is 4.
            CadPoint dsv = src.P1 - src.P0;
            double sign = CadPoint.Cross(p - src.P0, dsv);
            mLastSpace = Math.Sign(sign) * (p - CrossPointHelper.GetPerpPoint(src.P1, src.P0, p).P).Hypot();
            var dst = (LineShape)src.Clone();
            if (!DoOffsetLine(dst, src)) return null;
            return dst;
        }

        private bool DoOffsetLine(LineShape dst,LineShape src)
        {
            if (mGap.IsChecked)
            {
                mLastSpace = DrawController.DocToPaper(mGap, true) * Math.Sign(mLastSpace);
            }
            DebugLog.Log(this, $"Gap:{mLastSpace}");
            // The offset is computed from the source endpoints and written into the clone, so this
            // step cannot fail.
            var pr = OffsetHelper.OffsetLine(src.P0, src.P1, mLastSpace);
            dst.SetLineParameter(pr);
            return true;
        }

        private CadShape OffsetCircle(CircleShape src, CadPoint p, ButtonAction buttonAction)
        {
            // The ellipse mode comes from user settings, falling back to Simple. A true ellipse in
            // Bezier mode is converted and offset as a Bezier, so the result and the next mSrc are
            // Bezier shapes.
            var mode = Settings.Default.OffsetToolEllipseMode.IntToEnum(OffsetToolEllipseMode.Simple);
            if (!src.Flatness.FloatEQ(1.0) && mode == OffsetToolEllipseMode.Bezier)
            {
                var bezier = src.CurveToBezierShape();
                if (bezier == null) return null;
                return OffsetBezier(bezier, p, buttonAction);
            }
            if (mode == OffsetToolEllipseMode.Simple)
            {
                // Simple mode measures to the nearest point on the ellipse and negates the
                // distance when the pointer lies inside, so inward offsets are negative.
                var nearpoint = CircleHelper.GetNearPointOnCircle(src.P0, src.Radius, src.Flatness, src.Angle, p);
                if (nearpoint == null) return null;
                mLastSpace = CircleHelper.IsPointContained(src.P0, src.Radius, src.Flatness, src.Angle, p)
                    ? -nearpoint.Item2 : nearpoint.Item2;
            }
            else
            {
                // Other modes map the pointer into the ellipse's own frame and use its distance
                // from the center minus the radius.
                var lp = CircleHelper.TranslatePoint(src.P0, src.Flatness, src.Angle, p, false);
                mLastSpace = lp.Hypot() - src.Radius;
            }

            var dst = (CircleShape)src.Clone();
            if (!DoOffsetCircle(dst, src)) return null;
            return dst;
        }

        private bool DoOffsetCircle(CircleShape dst,CircleShape src)
        {
            var mode = Settings.Default.OffsetToolEllipseMode.IntToEnum(OffsetToolEllipseMode.Simple);
            if (mGap.IsChecked)
            {
                mLastSpace = DrawController.DocToPaper(mGap, true) * Math.Sign(mLastSpace);
            }
            double radius = src.Radius + mLastSpace;
            // Offsetting inward by at least the radius is rejected. For example, radius 10 and
            // space -12 give -2.
            if (radius <= 0.0) return false;
            if (mode != OffsetToolEllipseMode.FixedFlatness)
            {
                // The second semi-axis (Radius * Flatness) grows by the same distance as the
                // first. For radius 10, flatness 0.5 and space 2, the axes become 12 and 7 and the
                // flatness 7/12. FixedFlatness skips this and scales both axes by the same ratio.
                double flatness = (src.Radius * src.Flatness + mLastSpace) / radius;
                // A second axis shrunk past zero is rejected. For radius 10, flatness 0.5 and
                // space -6, the result is (5-6)/4, which is negative.
                if (flatness <= 0.0) return false;

                dst.Flatness = flatness;
            }

            dst.Radius = radius;
            return true;
        }

        private PolylineShape OffsetPolyline(PolylineShape src, CadPoint p, ButtonAction buttonAction)
        {
            var points = PolylineHelper.CopyPoints(src.Points);
            var ep = PolylineHelper.GetNearPointOnSegment(points, src.IsClosed, p);
            if (ep == null) return null;
            // The side comes from the cross product of the pointer and the nearest point, both
            // taken relative to the start vertex of the nearest segment. The magnitude is that
            // segment's distance.
            mLastSpace = CadPoint.Cross(p - points[ep.Index], ep.P - points[ep.Index]) < 0.0 ? -ep.Distance : ep.Distance;
            DebugLog.Log(this, mLastSpace.ToString());
            var dst = (PolylineShape)src.Clone();
            if (!DoOffsetPolyline(dst, src)) return null;
            return dst;
        }

        private bool DoOffsetPolyline(PolylineShape dst,PolylineShape src)
        {
            if (mGap.IsChecked)
            {
                mLastSpace = DrawController.DocToPaper(mGap, true) * Math.Sign(mLastSpace);
            }
            // dst is emptied before validation; on failure the clone is discarded by the caller
            // anyway.
            dst.ClearPoints();
            var points = PolylineHelper.CopyPoints(src.Points);
            // A polyline needs at least two points to define an offset direction.
            if (points.Count < 2) return false;
            bool reduceEndPoint = false;
            var offsets = OffsetHelper.OffsetPolyline(points, src.IsClosed, mLastSpace, reduceEndPoint);
            dst.AddPoints(offsets);
            return true;
        }

        private CadShape OffsetSpline(SplineShape spline, CadPoint p, ButtonAction buttonAction)
        {
            // The default spline mode converts the spline to a Bezier and offsets that curve, so
            // the result is a Bezier shape.
            var mode = Settings.Default.OffsetToolSplineMode.IntToEnum(OffsetToolSplineMode.Bezier);
            if (mode == OffsetToolSplineMode.Bezier)
            {
                var bezier = spline.CurveToBezierShape();
                if (bezier == null) return null;
                return OffsetBezier(bezier, p, buttonAction);
            }
            var points = spline.Points;
            // Otherwise the nearest point is found on the cardinal spline drawn with the default
            // tension, and the side is decided relative to the vertex at its index.
            var np = SplineHelper.GetNearCardinalSplinePointOnSegment(points, spline.IsClosed, SplineShape.DefaultTension, p);
            if (np == null) return null;
            mLastSpace = CadPoint.Cross(p - points[np.Index], np.P - points[np.Index]) < 0.0 ? -(p - np.P).Hypot() : (p - np.P).Hypot();
            DebugLog.Log(this, mLastSpace.ToString());
            var dst = (SplineShape)spline.Clone();
            if (!DoOffsetSpline(dst, spline)) return null;
            return dst;
        }

        private bool DoOffsetSpline(SplineShape dst, SplineShape src)
        {
            if (mGap.IsChecked)
            {
                mLastSpace = DrawController.DocToPaper(mGap, true) * Math.Sign(mLastSpace);
            }
            dst.ClearPoints();
            var points = PolylineHelper.CopyPoints(src.Points);
            if (points.Count < 2) return false;
            bool reduceEndPoint = false;
            // Only the spline's control points are offset, as a polyline; the curve redrawn
            // through them follows the offset approximately.
            var offsets = OffsetHelper.OffsetPolyline(points, src.IsClosed, mLastSpace, reduceEndPoint);
            dst.AddPoints(offsets);
            return true;
        }

        private BezierShape OffsetBezier(BezierShape src, CadPoint p, ButtonAction buttonAction)
        {
            var pts = src.Points;
            // The nearest point on the cubic segments gives the distance, and the control point at
            // its index is the reference for the side test.
            var np = BezierHelper.GetNearBezier3PointOnSegment(pts, p);
            if (np == null) return null;
            mLastSpace = CadPoint.Cross(p - pts[np.Index], np.P - pts[np.Index]) < 0.0 ? -(p - np.P).Hypot() : (p - np.P).Hypot();
            DebugLog.Log(this, mLastSpace.ToString());
            var dst = (BezierShape)src.Clone();
            if (!DoOffsetBezier(dst, src)) return null;
            return dst;

        }

        private bool DoOffsetBezier(BezierShape dst, BezierShape src)
        {
            if (mGap.IsChecked)
            {
                mLastSpace = DrawController.DocToPaper(mGap, true) * Math.Sign(mLastSpace);
            }
            var tolerance = Settings.Default.OffsetToolBezierTolerance;
            // Split mode offsets within the configured tolerance through OffsetBezier3; any other
            // mode uses the plain variant.
            var mode = Settings.Default.OffsetToolBezierMode.IntToEnum(OffsetToolBezierMode.Simple);
            dst.ClearPoints();
            var points = PolylineHelper.CopyPoints(src.Points);
            double offset = mLastSpace;
            List<CadPoint> offsets;
            if (mode == OffsetToolBezierMode.Split)
            {
                offsets = OffsetHelper.OffsetBezier3(points, offset, tolerance);
            }
            else
            {
                offsets = OffsetHelper.OffsetBezier3Simple(points, offset);
            }
            // A valid result needs a start point plus at least one segment of three points.
            if (offsets.Count < 4) return false;
            DebugLog.Log(this, $"pts:{offsets.Count}");
            dst.AddPoint(offsets[0]);
            // After the start point, the points come in groups of control, control, end. With 7
            // points, curves start at indices 1 and 4.
            for (int i = 1; i < offsets.Count; i += 3)
            {
                dst.AddCurve(offsets[i], offsets[i + 1], offsets[i + 2]);
            }
            return true;
        }

        
        private PathShape OffsetPath(PathShape src, CadPoint p, ButtonAction buttonAction)
        {
            // The helper returns the nearest point together with the point list its Index refers
            // to; a null first item means nothing was found.
            var np = PathHelper.GetNearPoint(src.PathElements, p);
            if (np.Item1 == null) return null;
            double distance = (np.Item1.P - p).Hypot();
            mLastSpace = CadPoint.Cross(p - np.Item2[np.Item1.Index], np.Item1.P - np.Item2[np.Item1.Index]) < 0.0 ? -distance : distance;
            DebugLog.Log(this, mLastSpace.ToString());

            var dst = (PathShape)src.Clone();
            if (!DoOffsetPath(dst, src)) return null;
            return dst;
        }

        private bool DoOffsetPath(PathShape dst, PathShape src)
        {
            if (mGap.IsChecked)
            {
                mLastSpace = DrawController.DocToPaper(mGap, true) * Math.Sign(mLastSpace);
            }
            var tolerance = Settings.Default.OffsetToolBezierTolerance;
            dst.ClearPathElements();
            double offset = mLastSpace;
            List<IPathElement> offsets;

            offsets = OffsetHelper.OffsetPath(src.PathElements, offset, tolerance);
            // An empty element list means the offset failed, and the emptied clone is discarded.
            if (offsets.Count == 0) return false;
            dst.AddPath(offsets);
            return true;
        }

        private ShapePosition AddShape(CadShape dst)
        {
            CadLayer layer;
            // The target layer is either the current layer or the source's layer. When nothing is
            // selected anymore, the layer of the last applied source is used.
            if (mCurrentLayer.IsChecked)
            {
                layer = DrawController.DocumentViewModel.CurrentLayer;
            }
            else
            {
                layer = SelectedShapes.Count > 0 ? SelectedShapes[0].Hit.Layer : mLastSelect?.Layer;
            }
            // Without a layer no command is queued, and null is returned; ApplyOffset stores that
            // in mSrc, so the next SetPoint resets the tool.
            if (layer == null) return null;
            ModifyCommands.Add(new NewShapeCommand(dst, layer));
            return new ShapePosition(dst, layer);
        }

        private void ApplyOffset(CadShape dst)
        {
            // With Copy off, the source is removed so the offset replaces it; mSrc is preferred
            // because after the first offset it is the previous result.
            if (!mCopy.IsChecked)
            {
                if (mSrc != null) ModifyCommands.Add(new RemoveShapeCommand(mSrc));
                else if (SelectedShapes.Count > 0) ModifyCommands.Add(new RemoveShapeCommand(SelectedShapes[0].Hit));
            }
            if (SelectedShapes.Count > 0) mLastSelect = SelectedShapes[0].Hit;
            if (!mCopyStyle.IsChecked)
            {
                // With CopyStyle off, the new shape gets attributes through ApplyAttributes
                // instead of keeping those cloned from the source.
                ApplyAttributes(dst, new int[] { 100, 2000 });
            }
            // The new shape becomes the source for the next pointer position or OK.
            mSrc = AddShape(dst);
        }
    }
}
