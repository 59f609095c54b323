/*
 * Cuts curve shapes in the document, either at a picked point on one selected shape or with a
 * dragged rectangle, and replaces each source shape with the pieces that result. The host calls
 * Initialize, then OnActivating and OnActivated; ChangeMode then sets the selection behaviour for
 * the chosen cut type. In point mode, OnShapeSelected keeps one shape and OnSetPoint tracks a
 * marker on it until release, when DoCutSingleShape sends the shape to a per-type Cut method. In
 * rectangle modes, OnSetPoint draws a preview over two process steps; on release, shapes captured
 * by the rectangle go to the MakeHole methods. Both paths queue commands on mTool.ModifyCommands,
 * and isTypeCutInsideRect carries the cut type into the clipping calls.
 */
using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Parameters;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.UI;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Standard
{
    public class CutLineTool : IToolPlugin
    {
        /// <summary>
        /// Attribute keys that carry label and arrow data from a source shape onto its pieces;
        /// MakeLine copies all three, while the hole-making methods set only the two arrow keys.
        /// </summary>
        private const int AttributeLabel = 100;
        private const int AttributeStartArrow = 400;
        private const int AttributeEndArrow = 500;
        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_CutLine;
        public string ToolTip => Resources.ToolTip_CutLine;
        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;
        /// <summary>
        /// Option keys compared throughout the class: "cp" selects the point cut, and any other
        /// value takes the rectangle path, with "ci" also setting isTypeCutInsideRect.
        /// </summary>
        private static readonly OptionItemSelector.SelectorItem[] cutTypes = new[]
        {
            new OptionItemSelector.SelectorItem("cp", Resources.ToolOption_CutLine_Point),
            new OptionItemSelector.SelectorItem("ci", Resources.ToolOption_CutLine_InsideRect),
            new OptionItemSelector.SelectorItem("co", Resources.ToolOption_CutLine_OutsideRect)
        };
        private readonly OptionItemSelector mCutType = new OptionItemSelector("CutType", cutTypes, "cp");
        private IToolPluginHost mTool;
        public Bitmap Icon => Resources.ic_tool_cutline;
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }
        public void OnActivating()
        {
            mTool.AddOptionItem(mCutType, Resources.CutType);
            // The handler is assigned rather than added, so repeated activations leave a single
            // callback that resets the tool whenever the cut type changes.
            mCutType.OnSelectChanged = _ => ChangeMode();
        }
        public void OnActivated()
        {
            // These defaults are set before ChangeMode, which then overrides IsSelectMode and
            // SelectType for the current cut type.
            mTool.IsSelectMode = true;
            mTool.IsUIShapeBone = true;
            mTool.UIShape = null;
            ChangeMode();
        }
        /// <summary>
        /// Point mode picks a shape by its border, while rectangle modes switch selection off so
        /// that clicks reach OnSetPoint. Clearing the preview and calling ResetProcess drops any
        /// half-drawn rectangle or marker, so a mode switch or OnCancel always starts a fresh
        /// operation.
        /// </summary>
        private void ChangeMode()
        {
            if (mCutType.Value == "cp")
            {
                mTool.IsSelectMode = true;
                mTool.SetStatusMessage(Resources.ToolStatusMessage_CutLIneTool_Set, Resources.ToolStatusMessage_CutLIneTool_Point_Sel);
                mTool.SelectType = SelectType.Border;
            }
            else
            {
                mTool.IsSelectMode = false;
                mTool.SetStatusMessage(Resources.ToolStatusMessage_CutLIneTool_Rect_Set, "");
                mTool.SelectType = SelectType.Body;
            }
            mTool.UIShape = null;
            mTool.ResetProcess();
            mTool.InvalidateView();
        }
        /// <summary>
        /// ArcShape is handled as a CircleShape elsewhere in this class, so the CircleShape test
        /// also admits arcs.
        /// </summary>
        public bool IsShapeSelectable(CadShape shape)
        {
            if (shape is LineShape) { return true; }
            if (shape is CircleShape) { return true; }
            if (shape is PolylineShape) { return true; }
            if (shape is BezierShape) { return true; }
            if (shape is SplineShape) { return true; }
            return false;
        }
        /// <summary>
        /// Returns false when nothing is selected. In point mode the loop removes from the end down
        /// to index 1, so only the first shape remains; with 3 shapes it removes index 2, then
        /// index 1. Turning off select mode sends the following clicks to OnSetPoint. Rectangle
        /// modes leave the selection as it is.
        /// </summary>
        public bool OnShapeSelected(CadPoint p)
        {
            var c = mTool.SelectedShapes.Count;
            if (c < 1) { return false; }

            if (mCutType.Value == "cp")
            {
                for (int i = c - 1; i >= 1; --i)
                {
                    mTool.SelectedShapes.RemoveAt(i);
                }
                mTool.IsSelectMode = false;
            }
            return true;
        }
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            if (mCutType.Value == "cp")
            {
                return DoCutByPoint(p, buttonAction);
            }
            else
            {
                return DoCutByRect(p, buttonAction);
            }
        }
        /// <summary>
        /// Cancel is offered only while a preview marker or rectangle exists; OnCancel then resets
        /// through ChangeMode.
        /// </summary>
        public bool IsCancelable => mTool.UIShape != null;
        public bool OnCancel()
        {
            ChangeMode();
            return true;
        }
        /// <summary>
        /// The identifiers here must match those in GetContextMenuActions; each check mark is read
        /// live from mCutType.Value.
        /// </summary>
        public void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            menus.Add(new ContextSubMenuItem(Resources.CutType, new ContextMenuItem[]
            {
                new ContextCheckableMenuItem("Option::CutPoint", Resources.ToolOption_CutLine_Point, () => mCutType.Value == "cp", null, true),
                new ContextCheckableMenuItem("Option::CutInside", Resources.ToolOption_CutLine_InsideRect, () => mCutType.Value == "ci", null, true),
                new ContextCheckableMenuItem("Option::CutOutside", Resources.ToolOption_CutLine_OutsideRect, () => mCutType.Value == "co", null, true)
            }, null));
        }
        public ContextMenuAction[] GetContextMenuActions()
        {
            return new[]
            {
                new ContextMenuAction("Option::CutPoint", () => true, () => mCutType.Value = "cp"),
                new ContextMenuAction("Option::CutInside", () => true, () => mCutType.Value = "ci"),
                new ContextMenuAction("Option::CutOutside", () => true, () => mCutType.Value = "co")
            };
        }
        /// <summary>
        /// The two rectangle corners, indexed by the host's ProcessCount.
        /// </summary>
        readonly CadPoint[] mP = new CadPoint[2];
        /// <summary>
        /// Set at the start of each rectangle cut and read by every MakeHole method when it calls
        /// ClippingHelper.
        /// </summary>
        private bool isTypeCutInsideRect;
        /// <summary>
        /// Runs on every pointer event in point mode. Each call recomputes the nearest point on the
        /// first selected shape and shows an asterisk marker there, or clears the preview when no
        /// near point exists. On button up it cuts, restores select mode and clears the selection
        /// so the next cut begins with picking a shape; it returns true only then.
        /// </summary>
        private bool DoCutByPoint(CadPoint p, ButtonAction buttonAction)
        {
            var s0 = mTool.SelectedShapes[0].Shape;
            var p00 = GetLinePoint(s0, p);
            if (p00 != null)
            {
                var m0 = new MarkerShape() { MarkerStyle = { TypeName = "asterisk", Size = 5.0f } };
                m0.P0.Set(p00);
                mTool.UIShape = m0;
            }
            else
            {
                mTool.UIShape = null;
            }
            if (buttonAction == ButtonAction.Up)
            {
                if (mTool.UIShape != null)
                {
                    // The marker position is used rather than the raw pointer p, so the cut lies
                    // exactly on the curve.
                    DoCutSingleShape(((MarkerShape)mTool.UIShape).P0);
                }
                mTool.UIShape = null;
                mTool.IsSelectMode = true;
                mTool.SelectedShapes.Clear();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Rebuilds the closed preview rectangle on every call. While ProcessCount is 0, both
        /// corners take p, giving a zero-size rectangle; at 1 only the second corner follows the
        /// pointer and the first stays fixed. The cut runs only on button up in step 1.
        /// </summary>
        private bool DoCutByRect(CadPoint p, ButtonAction buttonAction)
        {
            var e = mTool;
            if (e.UIShape == null) { e.UIShape = new PolylineShape(); }
            var pl0 = (PolylineShape)e.UIShape;
            pl0.ClearPoints();
            pl0.IsClosed = true;
            for (var i = mTool.ProcessCount; i < 2; ++i) { mP[i] = p; }
            var r0 = new CadRect(mP[0], mP[1]);
            pl0.AddPoints(r0.GetVertices());

            if (mTool.ProcessCount == 1)
            {
                if (buttonAction == ButtonAction.Up)
                {
                    mTool.UIShape = null;
                    // Captures only shapes that IsShapeSelectable accepts, so every shape handed
                    // on has a case in the dispatch below.
                    var sps = mTool.CaptureShapesByRectangle(r0, false, x => IsShapeSelectable(x));
                    DoCutByRect(sps, r0);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The ArcShape case must stay before CircleShape, because an arc is also a CircleShape and
        /// would otherwise get a full-circle nearest point. Unsupported types, or helpers that find
        /// no point, yield null, which hides the marker. Splines are measured with
        /// SplineShape.DefaultTension.
        /// </summary>
        private CadPoint GetLinePoint(CadShape s, CadPoint p)
        {
            switch (s)
            {
                case LineShape s0:
                    return LineHelper.GetNearPointOnLine(s0.P0, s0.P1, p);
                case PolylineShape s0:
                    {
                        var pp = PolylineHelper.GetNearPointOnSegment(s0.Points, s0.IsClosed, p);
                        return pp?.P;
                    }
                case ArcShape s0:
                    {
                        var pr = CircleHelper.GetNearPointOnArc(s0.P0, s0.Radius, s0.Flatness, s0.Angle, s0.StartAngle, s0.SweepAngle, p);
                        return pr?.Item1;
                    }
                case CircleShape s0:
                    {
                        var pr = CircleHelper.GetNearPointOnCircle(s0.P0, s0.Radius, s0.Flatness, s0.Angle, p);
                        return pr?.Item1;
                    }
                case BezierShape s0:
                    {
                        var bezierPoint = BezierHelper.GetNearBezier3PointOnSegment(s0.Points, p);
                        return bezierPoint?.P;

                    }
                case SplineShape s0:
                    {
                        var nearPointOnSegment = SplineHelper.GetNearCardinalSplinePointOnSegment(s0.Points, s0.IsClosed, SplineShape.DefaultTension, p);
                        return nearPointOnSegment?.P;
                    }
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same case order as GetLinePoint for arcs. A spline is converted to a Bezier shape and
        /// cut as one, so its pieces come back as Bezier shapes; if conversion fails, nothing is
        /// queued. UpdateShape then applies whatever commands the cut methods added.
        /// </summary>
        private void DoCutSingleShape(CadPoint p)
        {
            var s0 = mTool.SelectedShapes[0].Shape;
            switch (s0)
            {
                case LineShape s:
                    CutLine(mTool.SelectedShapes[0].Hit, s, p); break;
                case PolylineShape s:
                    CutPolyline(mTool.SelectedShapes[0].Hit, s, p); break;
                case ArcShape s:
                    CutArc(mTool.SelectedShapes[0].Hit, s, p); break;
                case CircleShape s:
                    CutCircle(mTool.SelectedShapes[0].Hit, s, p); break;
                case BezierShape s:
                    CutBezier(mTool.SelectedShapes[0].Hit, s, p); break;
                case SplineShape s:
                    var s1 = ShapeConverters.CurveToBezierShape(s);
                    if (s1 != null) { CutBezier(mTool.SelectedShapes[0].Hit, s1, p); }
                    break;
                default: break;
            }
            mTool.UpdateShape();
            mTool.InvalidateView(true);
        }

        /// <summary>
        /// The rectangle is sorted on a copy, leaving cutRect as passed, before its vertices become
        /// the clip polygon shared by every captured shape.
        /// </summary>
        private void DoCutByRect(IReadOnlyList<ShapePosition> sps, CadRect cutRect)
        {
            isTypeCutInsideRect = mCutType.Value == "ci";

            var clipPoly = cutRect.Copy();
            clipPoly.Sort();
            var clip = clipPoly.GetVertices();
            foreach (var sp in sps)
            {
                var s0 = sp.Shape;
                switch (s0)
                {
                    case LineShape s: MakeHoleForLine(s, sp, clip); break;
                    case PolylineShape s: MakeHoleForPolyline(s, sp, clip); break;
                    case CircleShape s: MakeHoleForCircle(s, sp, clip); break;
                    case BezierShape s: MakeHoleForBezier(s, sp, clip); break;
                    case SplineShape s:
                        var s1 = ShapeConverters.CurveToBezierShape(s);
                        if (s1 != null) { MakeHoleForBezier(s1, sp, clip); }
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// A line is treated as a two-point open polyline, so it shares the splitting and attribute
        /// rules of MakeLine.
        /// </summary>
        private void CutLine(ShapePosition ss, LineShape s0, CadPoint p)
        {
            var ppa = new List<List<CadPoint>>();
            var pts = new List<CadPoint>() { s0.P0, s0.P1 };
            ppa.AddRange(PolylineHelper.SplitPolyline(pts, false, p));
            MakeLine(ss, s0, ppa);
        }
        private void CutPolyline(ShapePosition ss, PolylineShape s0, CadPoint p)
        {
            var ppa = new List<List<CadPoint>>();
            ppa.AddRange(PolylineHelper.SplitPolyline(s0.Points, s0.IsClosed, p));
            MakeLine(ss, s0, ppa);
        }
        /// <summary>
        /// A closed circle has no ends to split, so it becomes a single arc with a 360-degree sweep
        /// that starts at the cut point's angle. The result is an open curve whose two ends meet at
        /// p. Only the line style is carried over.
        /// </summary>
        private void CutCircle(ShapePosition ss, CircleShape s0, CadPoint p)
        {
            var sa = CircleHelper.TranslatePoint(s0.P0, s0.Flatness, s0.Angle, p, false).GetAngle360();
            var s1 = new ArcShape();
            s1.P0.Set(s0.P0);
            s1.Radius = s0.Radius;
            s1.Flatness = s0.Flatness;
            s1.Angle = s0.Angle;
            s1.StartAngle = sa;
            s1.SweepAngle = 360;
            s1.LineStyle.Set(s0.LineStyle);
            mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
        }
        /// <summary>
        /// SplitArc returns two slots, and a null slot is skipped, so a cut may yield fewer than
        /// two arcs. Each piece copies the line style and both arrow styles of the source.
        /// </summary>
        private void CutArc(ShapePosition ss, ArcShape s0, CadPoint p)
        {
            var arcs = CircleHelper.SplitArc(s0.P0, s0.Radius, s0.Flatness, s0.Angle,
                s0.StartAngle, s0.SweepAngle, p);
            if (arcs[0] != null)
            {
                var s1 = new ArcShape();
                s1.SetOvalArcParameter(arcs[0]);
                s1.LineStyle.Set(s0.LineStyle);
                s1.StartArrowStyle.Set(s0.StartArrowStyle);
                s1.EndArrowStyle.Set(s0.EndArrowStyle);
                mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
            }
            if (arcs[1] != null)
            {
                var s1 = new ArcShape();
                s1.SetOvalArcParameter(arcs[1]);
                s1.LineStyle.Set(s0.LineStyle);
                s1.StartArrowStyle.Set(s0.StartArrowStyle);
                s1.EndArrowStyle.Set(s0.EndArrowStyle);
                mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
            }
        }
        /// <summary>
        /// Index and T locate the segment and parameter of the cut. Pieces with fewer than four
        /// points, which are not a full cubic segment, are dropped.
        /// </summary>
        private void CutBezier(ShapePosition ss, BezierShape s0, CadPoint p)
        {
            var nearBezier = BezierHelper.GetNearBezier3PointOnSegment(s0.Points, p);
            if (nearBezier == null) { return; }
            var bzs = s0.CutCurve(nearBezier.Index, nearBezier.T);
            foreach (var s1 in bzs)
            {
                if (s1.Points.Count >= 4)
                {
                    mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
                }
            }
        }

        /// <summary>
        /// Two-point pieces become LineShape and longer ones PolylineShape, taking the style of a
        /// line or polyline source. The attribute step relies on ModifyCommands holding only this
        /// cut's commands: with one piece, all three attributes move onto it; with two, the first
        /// keeps the label and start arrow and the second keeps the label and end arrow. With any
        /// other count, no attributes are copied.
        /// </summary>
        private void MakeLine(ShapePosition ss, CadShape s0, List<List<CadPoint>> ppa)
        {
            foreach (var pp in ppa)
            {
                if (pp.Count == 2)
                {
                    var s1 = new LineShape();
                    if (s0 is LineShape ls0) { s1.LineStyle.Set(ls0.LineStyle); }
                    else if (s0 is PolylineShape ps0) { s1.LineStyle.Set(ps0.LineStyle); }
                    s1.P0.Set(pp[0]);
                    s1.P1.Set(pp[1]);
                    mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
                }
                else
                {
                    var s1 = new PolylineShape();
                    if (s0 is LineShape ls0) { s1.LineStyle.Set(ls0.LineStyle); }
                    else if (s0 is PolylineShape ps0) { s1.LineStyle.Set(ps0.LineStyle); }
                    s1.AddPoints(PolylineHelper.CopyPoints(pp));
                    mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
                }
            }
            var a0 = s0.GetAttribute(AttributeLabel);
            var sa0 = s0.GetAttribute(AttributeStartArrow);
            var ea0 = s0.GetAttribute(AttributeEndArrow);
            if (mTool.ModifyCommands.Count == 1)
            {
                var s1 = mTool.ModifyCommands[0].GetNewShape();
                if (a0 != null && s1 != null) { s1.SetAttribute(AttributeLabel, a0); }
                if (sa0 != null && s1 != null) { s1.SetAttribute(AttributeStartArrow, sa0); }
                if (ea0 != null && s1 != null) { s1.SetAttribute(AttributeEndArrow, ea0); }
            }
            else if (mTool.ModifyCommands.Count == 2)
            {
                var s1 = mTool.ModifyCommands[0].GetNewShape();
                if (a0 != null && s1 != null) { s1.SetAttribute(AttributeLabel, a0); }
                if (sa0 != null && s1 != null) { s1.SetAttribute(AttributeStartArrow, sa0); }
                var s2 = mTool.ModifyCommands[1].GetNewShape();
                if (a0 != null && s2 != null) { s2.SetAttribute(AttributeLabel, a0); }
                if (ea0 != null && s2 != null) { s2.SetAttribute(AttributeEndArrow, ea0); }
            }
        }

        /// <summary>
        /// If clipping leaves no segment, the line is removed. Each remaining segment gets an arrow
        /// only at an end that coincides with the matching end of the original, so arrows never
        /// appear on cut ends.
        /// </summary>
        private void MakeHoleForLine(LineShape s0, ShapePosition ss, IReadOnlyList<CadPoint> polyClip)
        {
            var lines = ClippingHelper.ClipLine(s0.P0, s0.P1, polyClip, isTypeCutInsideRect);
            if (lines.Count == 0)
            {
                mTool.ModifyCommands.Add(new RemoveShapeCommand(ss));
                return;
            }
            foreach (var l in lines)
            {
                var s1 = new LineShape();
                s1.LineStyle.Set(s0.LineStyle);
                s1.P0.Set(l.P0);
                s1.P1.Set(l.P1);
                if (CadPoint.PointEQ(s0.P0, s1.P0))
                {
                    s1.StartArrowStyle.Set(s0.StartArrowStyle);
                }
                if (CadPoint.PointEQ(s0.P1, s1.P1))
                {
                    s1.EndArrowStyle.Set(s0.EndArrowStyle);
                }
                mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
            }
        }
        /// <summary>
        /// No pieces means removal. A closed polyline that clips to one piece is rebuilt with
        /// checkLoop, so it can be closed again. Otherwise every piece is open, and arrows are
        /// stored as attributes on the first or last piece only when that piece starts or ends at
        /// the source's first or last point.
        /// </summary>
        private void MakeHoleForPolyline(PolylineShape polySrc, ShapePosition ss, IReadOnlyList<CadPoint> polyClip)
        {
            var plz = ClippingHelper.ClipPolyline(polySrc.Points, polySrc.IsClosed, polyClip, isTypeCutInsideRect);
            if (plz.Count == 0)
            {
                mTool.ModifyCommands.Add(new RemoveShapeCommand(ss));
                return;
            }
            if (plz.Count == 1 && polySrc.IsClosed) // close loop
            {
                var pp = plz[0];
                var s1 = CreatePolylineShape(polySrc, pp, true);
                if (s1 != null)
                {
                    mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
                }
            }
            else
            {
                for (int i = 0; i < plz.Count; ++i)
                {
                    var pp = plz[i];
                    var po = CreatePolylineShape(polySrc, pp, false);
                    if (po != null)
                    {
                        if (i == 0 && CadPoint.PointEQ(pp[0], polySrc.Points[0]))
                        {
                            po.SetAttribute(AttributeStartArrow, polySrc.StartArrowStyle);
                        }
                        if (i == plz.Count - 1 && CadPoint.PointEQ(pp.Last(), polySrc.Points.Last()))
                        {
                            po.SetAttribute(AttributeEndArrow, polySrc.EndArrowStyle);
                        }
                        mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, po));
                    }
                }
            }
        }

        /// <summary>
        /// Degenerate cleans the points in place before counting them. Fewer than two leaves
        /// nothing to draw, so the result is null and callers skip it. Two points give a LineShape
        /// with no fill. With checkLoop, a run such as A,B,C,A becomes A,B,C marked as closed.
        /// </summary>
        PreCad.Shape.CadShape CreatePolylineShape(PolylineShape s0, List<CadPoint> pts, bool checkLoop)
        {
            PolylineHelper.Degenerate(pts, false, false);
            if (pts.Count < 2) { return null; }
            if (pts.Count == 2) // Line
            {
                var s1 = new LineShape() { P0 = pts[0].Copy(), P1 = pts[1].Copy() };
                s1.LineStyle.Set(s0.LineStyle);
                return s1;
            }
            else //Polyline
            {
                var npl = new PolylineShape();
                var plz = PolylineHelper.CopyPoints(pts);
                if (checkLoop && CadPoint.PointEQ(plz[0], plz.Last())) // loop
                {
                    plz.RemoveAt(plz.Count - 1);
                    npl.IsClosed = true;
                }
                npl.AddPoints(plz);
                npl.LineStyle.Set(s0.LineStyle);
                npl.FillStyle.Set(s0.FillStyle);
                return npl;
            }
        }

        /// <summary>
        /// Also handles arcs, since ArcShape is a CircleShape; a plain circle is expressed as a 0
        /// to 360 degree arc. Normalize reports whether the direction was reversed, which decides
        /// whether the start and end arrows swap. A circle that comes back as one 360-degree arc
        /// was not cut, so nothing is queued.
        /// </summary>
        private void MakeHoleForCircle(CircleShape s0, ShapePosition ss, IReadOnlyList<CadPoint> polyClip)
        {
            var aa = s0 as ArcShape;
            var isCircleShape = aa == null;
            var op0 = aa != null ? aa.GetOvalArcParameter() : new OvalArcParameter(s0.P0, s0.Radius, s0.Flatness, s0.Angle, 0, 360);
            var isReverted = op0.Normalize();
            var arcs = ClippingHelper.ClipOvalArc(op0, isCircleShape, polyClip, isTypeCutInsideRect);
            if (arcs.Count == 0)
            {
                mTool.ModifyCommands.Add(new RemoveShapeCommand(ss));
                return;
            }
            if (isCircleShape && (arcs.Count == 1 && CadMath.FloatEQ(arcs[0].SweepAngle, 360)))
            {
                return;
            }

            // Only arcs carry arrow styles; for circles both stay null and the arrow step below is
            // skipped. The ends are compared in the normalized direction.
            var sa0 = aa?.StartArrowStyle;
            var ea0 = aa?.EndArrowStyle;
            var pa0 = op0.GetStartPoint();
            var pa1 = op0.GetEndPoint();
            for (var i = 0; i < arcs.Count; ++i)
            {
                var op = arcs[i];
                var s1 = new ArcShape();
                s1.SetOvalArcParameter(op);
                s1.LineStyle.Set(s0.LineStyle);
                s1.FillStyle.Set(s0.FillStyle);
                if (sa0 != null && ea0 != null)
                {
                    if (i == 0 && CadPoint.PointEQ(s1.GetStartPoint(), pa0)) { s1.StartArrowStyle.Set(isReverted ? ea0 : sa0); }
                    if (i == arcs.Count - 1 && CadPoint.PointEQ(s1.GetEndPoint(), pa1)) { s1.EndArrowStyle.Set(isReverted ? sa0 : ea0); }
                }
                mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
            }
        }

        /// <summary>
        /// Each clipped Bezier piece is a flat point list: a start point, then triples of two
        /// control points and an end point. For 7 points, j takes the values 1 and 4, giving curves
        /// (1,2,3) and (4,5,6). Lists with fewer than four points are skipped. Arrows follow the
        /// same end-matching rule as polylines.
        /// </summary>
        private void MakeHoleForBezier(BezierShape bezierSrc, ShapePosition ss, IReadOnlyList<CadPoint> polyClip)
        {
            var beziers = ClippingHelper.ClipBezier(bezierSrc.Points, polyClip, isTypeCutInsideRect);
            if (beziers.Count == 0)
            {
                mTool.ModifyCommands.Add(new RemoveShapeCommand(ss));
                return;
            }
            for (var i = 0; i < beziers.Count; ++i)
            {
                var bezier = beziers[i];
                if (bezier.Count < 4) { continue; }

                var s1 = new BezierShape();
                s1.AddPoint(bezier[0]);
                for (var j = 1; j < bezier.Count; j += 3)
                {
                    s1.AddCurve(bezier[j], bezier[j + 1], bezier[j + 2]);
                }

                s1.LineStyle.Set(bezierSrc.LineStyle);
                s1.FillStyle.Set(bezierSrc.FillStyle);

                if (i == 0 && CadPoint.PointEQ(bezier[0], bezierSrc.Points[0]))
                {
                    s1.SetAttribute(AttributeStartArrow, bezierSrc.StartArrowStyle);
                }
                if (i == beziers.Count - 1 && CadPoint.PointEQ(bezier.Last(), bezierSrc.Points.Last()))
                {
                    s1.SetAttribute(AttributeEndArrow, bezierSrc.EndArrowStyle);
                }
                
                mTool.ModifyCommands.Add(new ModifyShapeCommand(ss, s1));
            }
        }
    }
}
