/*
 * Implements a plugin tool that cuts lines, circles, arcs, polylines, Béziers and splines where
 * they cross other shapes, and queues modify or remove commands for the results. A single click on
 * one shape splits it at the clicked point and uses the crossings with other snappable shapes on
 * either side. A multi-shape or rectangle selection instead splits each shape at every point where
 * it crosses the tracking intersection line. The Clipping option chooses which pieces survive: the
 * piece TrimHelper2 returns as Select, or its RemainList pieces. mTool is set by Initialize and
 * must be set before any other callback, since they dereference it with the null-forgiving
 * operator.
 */
using System;
using System.Collections.Generic;

using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Tool;
using HitShape = PreCad.Tool.Helper.HitShape;
using PreCad.UI.ToolControl;

namespace Standard
{
    /// <summary>
    /// 線を削ります
    /// </summary>
    public class EraseLineTool : PreCad.Plugin.IToolPlugin
    {
        /// <summary>
        /// Host set by Initialize; null until then.
        /// </summary>
        private PreCad.Plugin.IToolPluginHost? mTool = null;
        /// <summary>
        /// Option shown in the tool bar by OnActivating, unchecked by default; read on every
        /// selection, so toggling it takes effect on the next click.
        /// </summary>
        private readonly OptionItemBoolean mClipping = new OptionItemBoolean("Clipping", false);

        /// <summary>
        /// 名称
        /// </summary>
        public string Name => GetType().Name;

        /// <summary>
        /// ツールの名前
        /// </summary>
        public string DisplayName => Properties.Resources.ToolName_EraseLine;

        /// <summary>
        /// ツールチップ
        /// </summary>
        public string ToolTip => Properties.Resources.ToolTip_EraseLine;

        /// <summary>
        /// カテゴリ(ツールの分類を表わします)
        /// </summary>
        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;

        /// <summary>
        /// アイコン
        /// </summary>
        public System.Drawing.Bitmap Icon => Properties.Resources.ic_tool_eraseline_16;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(PreCad.Plugin.IToolPluginHost tool)
        {
            mTool = tool;
        }

        /// <summary>
        /// ツールが選択される直前に(ツールオプションを初期化するために)呼ばれます
        /// </summary>
        public void OnActivating()
        {
            // オプションを追加
            mTool!.AddOptionItem(mClipping, Properties.Resources.ToolOption_EraseLine_Clipping, 80, "");
        }

        /// <summary>
        /// このツールが選択された時に呼ばれます
        /// </summary>
        public void OnActivated()
        {
            // メッセージ
            mTool!.SetStatusMessage("", Properties.Resources.ToolStatusMessage_EraseLine_Sel);

            // 図形を取得したいので選択モードにする
            mTool.IsSelectMode = true;
            // 文字とハッチングを選択対象から外す
            mTool.SelectType = SelectType.Shape & ~SelectType.Note & ~SelectType.Hatching;
        }

        /// <summary>
        /// 選択対象の図形かどうかを判定
        /// </summary>
        public bool IsShapeSelectable(CadShape shape)
        {
            // ArcShape is handled as a CircleShape elsewhere in this class, so arcs are accepted
            // by the CircleShape test as well.
            if (shape is LineShape)
            {
                return true;
            }
            else if (shape is CircleShape)
            {
                return true;
            }
            else if (shape is PolylineShape)
            {
                return true;
            }
            else if (shape is BezierShape)
            {
                return true;
            }
            else if (shape is SplineShape)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 図形が選択されたら削る
        /// </summary>
        public bool OnShapeSelected(CadPoint p)
        {
            // A click leaves exactly one shape selected and no tracking rectangle; a drag or
            // multiple selection takes the intersection-line branch.
            if (mTool!.SelectedShapes.Count == 1 && mTool!.GetTrackingRectangle().IsNull())
            {
                var hs = mTool.SelectedShapes[0];
                // With exactly = false, the piece at hs.P is bounded by crossings that the
                // callbacks collect from all other snappable shapes.
                var (shape, newList) = EraseShape(hs.Shape!, hs.P, hs, false);
                // Clipping keeps only the Select piece, so a null Select removes the shape.
                // Otherwise the Select piece is dropped and the RemainList pieces replace the
                // shape. With an empty RemainList the shape is removed.
                if (mClipping.IsChecked)
                {
                    if (shape == null)
                        mTool!.ModifyCommands.Add(new RemoveShapeCommand(hs.Hit!));
                    else
                        mTool!.ModifyCommands.Add(new ModifyShapeCommand(hs.Hit!, shape));
                }
                else
                {
                    if (newList.Count == 0)
                        mTool!.ModifyCommands.Add(new RemoveShapeCommand(hs.Hit!));
                    else
                        foreach (var sss in newList)
                            mTool!.ModifyCommands.Add(new ModifyShapeCommand(hs.Hit!, sss));
                }

                // The commands queued above are applied here, and the selection is then cleared so
                // the next click starts fresh.
                mTool.UpdateShape();
                mTool.SelectedShapes.Clear();
            }
            else
            {
                // The line drawn by the tracking gesture; every selected shape is split where it
                // crosses it.
                var lineInt = ToolHelper.CreateIntersectionLine(mTool);
                foreach (var hs in mTool.SelectedShapes)
                {
                    var newList = new List<CadShape>();
                    EraseShape(hs.Shape!.Clone(), lineInt, hs, newList);
                    // An empty list means every piece was cut away. Without clipping the shape is
                    // removed; with clipping it is left untouched because no command is queued.
                    if(newList.Count == 0)
                    {
                        if (!mClipping.IsChecked)
                            mTool!.ModifyCommands.Add(new RemoveShapeCommand(hs.Hit!));
                    }
                    else
                    {
                        foreach (var ss in newList)
                            mTool!.ModifyCommands.Add(new ModifyShapeCommand(hs.Hit!, ss));
                    }
                }

                mTool.UpdateShape();
                mTool.SelectedShapes.Clear();
            }

            return true;
        }

        // shapeを exactly に従って削る
        // 削られた先頭のshapeを返す
        // 残った配列を返す
        // 削る対象が無ければ nullを返す
        private (CadShape?, List<CadShape>) EraseShape(CadShape src, CadPoint p, HitShape hs, bool exactly)
        {
            switch (src)
            {
                case LineShape l1:
                    return EraseLine(l1, p, hs, exactly);
                case CircleShape c1:
                    return EraseCircle(c1, p, hs, exactly);
                case PolylineShape pl:
                    return ErasePolyline(pl, p, hs, exactly);
                case BezierShape b1:
                    return EraseBezier(b1, p, hs, exactly);
                case SplineShape s1:
                    return EraseSpline(s1, p, hs, exactly);
            }
            return (null, new List<CadShape>());
        }

        /// <summary>
        /// Splits src at each point where it crosses lineInt and writes the surviving pieces to
        /// dst. A shape that does not cross is passed to dst unchanged by CheckCross.
        /// </summary>
        private void EraseShape(CadShape src, LineShape lineInt, HitShape hs, List<CadShape> dst)
        {
            var work = new List<CadShape>() { src.Clone() };

            // CheckCross adds src to dst itself when there are no crossings, so both loops below
            // then do nothing.
            var ps = CheckCross(src, lineInt, dst);
            if (mClipping.IsChecked)
            {
                // Each crossing point is applied to every piece left from the previous point. With
                // points A and B, the pieces left after splitting at A are each split again at B.
                foreach (var p in ps)
                {
                    var newWork = new List<CadShape>();
                    foreach (var wk in work)
                    {
                        var (first, list) = EraseShape(wk, p, hs, true);
                        // In clipping mode only the Select pieces reach dst. Whatever is still in
                        // work after the last point is not added.
                        if (first != null)
                            dst.Add(first);
                        newWork.AddRange(list);
                    }

                    work = newWork;
                }
            }
            else
            {
                foreach (var p in ps)
                {
                    var newWork = new List<CadShape>();
                    foreach (var wk in work)
                    {
                        // Without clipping the Select pieces are discarded and the final remains
                        // are added once, after all points are processed.
                        var (_, list) = EraseShape(wk, p, hs, true);
                        newWork.AddRange(list);
                    }

                    work = newWork;
                }
                if (ps.Count > 0)
                    dst.AddRange(work);
            }
        }

        /// <summary>
        /// TrimHelper2 calls the callback with a candidate segment. The segment is loaded into one
        /// reused LineShape, and the callback returns its crossings with every other shape.
        /// </summary>
        private (CadShape?, List<CadShape>) EraseLine(LineShape l1, CadPoint hit, HitShape hs, bool exactly)
        {
            var tmp = new LineShape();
            var res = TrimHelper2.SplitLine(l1.GetLineParameter(), hit, exactly, (p0, p1) =>
            {
                tmp.P0.Set(p0);
                tmp.P1.Set(p1);
                return GetCrossPoints(tmp, hs);
            });

            CadShape? newShapeF = null;
            var newList = new List<CadShape>();
            if (res.Select is LineParameter lp)
            {
                // Cloning l1 before setting the new endpoints carries over its style and other
                // properties to each piece.
                var ss = (LineShape)l1.Clone();
                ss.SetLineParameter(lp);
                newShapeF = ss;
            }

            foreach (var fp in res.RemainList)
            {
                // RemainList entries that are not LineParameter are skipped.
                if (fp is LineParameter lp2)
                {
                    var sss = (LineShape)l1.Clone();
                    sss.SetLineParameter(lp2);
                    newList.Add(sss);
                }
            }

            return (newShapeF, newList);
        }

        /// <summary>
        /// Handles both full circles and arcs. Resulting parameters become a CircleShape for a full
        /// oval or an ArcShape for an arc.
        /// </summary>
        private (CadShape?, List<CadShape>) EraseCircle(CircleShape src, CadPoint hit, HitShape hs, bool exactly)
        {
            CadShape? CreateShapeFromParam(CircleShape src, IFigureParameter fp)
            {
                if (fp is OvalParameter op)
                {
                    var shape = new CircleShape();
                    CopyParam(shape, src);
                    shape.SetOvalParameter(op);
                    return shape;
                }
                else if (fp is OvalArcParameter oap)
                {
                    // An arc with zero sweep would be a point, so no shape is produced for it.
                    if (CadMath.FloatEQ(oap.SweepAngle, 0))
                        return null;

                    var shape = new ArcShape();
                    CopyParam(shape, src);
                    shape.SetOvalArcParameter(oap);
                    return shape;
                }

                return null;
            }


            CadShape? newShapeF;
            var newList = new List<CadShape>();
            TrimHelper2.SplitResult result;
            // Arcs are tested first because an ArcShape is also a CircleShape and must be split as
            // an arc, not as a full circle.
            if (src is ArcShape ac)
            {
                var tmp = new ArcShape();
                result = TrimHelper2.SplitArc(ac.GetOvalArcParameter(), hit, exactly, ap =>
                {
                    tmp.SetOvalArcParameter(ap);
                    return GetCrossPoints(tmp, hs);
                });
            }
            else
            {
                var tmp = new CircleShape();
                result = TrimHelper2.SplitCircle(src.GetOvalParameter(), hit, exactly, cp =>
                {
                    tmp.SetOvalParameter(cp);
                    return GetCrossPoints(tmp, hs);
                });
            }
            // Select may be null, in which case the first return value is null.
            newShapeF = CreateShapeFromParam(src, result.Select);

            foreach (var fp in result.RemainList)
            {
                var newShape = CreateShapeFromParam(src, fp);
                if (newShape != null)
                    newList.Add(newShape);
            }

            return (newShapeF, newList);
        }

        private (CadShape?, List<CadShape>) ErasePolyline(PolylineShape src, CadPoint hit, HitShape hs, bool exactly)
        {
            var tmp = new LineShape();
            // The callback checks the candidate segment against shapes from every snappable layer,
            // skipping the shape being erased so it does not cut itself.
            var res = TrimHelper2.SplitPolyline(src.GetPolylineParameter(), hit, exactly, (p0, p1) =>
            {
                var ret = new List<CadPoint>();
                tmp.P0.Set(p0);
                tmp.P1.Set(p1);
                ProcessShapes(shapes =>
                {
                    foreach (var ss in shapes)
                    {
                        if (ss != hs.Shape)
                        {
                            var target = GetCrossPoints(tmp, ss);
                            ret.AddRange(target);
                        }
                    }

                    return true;
                });
                return ret;
            });

            // A piece with two points becomes a LineShape and one with more becomes a
            // PolylineShape. Fewer than two points, or a shape that fails IsValid, yields null.
            // Only the line style is copied from src.
            CadShape? CreateShapeFromParam(IFigureParameter par)
            {
                if (par is PolylineParameter pp && pp.Points.Count >= 2)
                {
                    if (pp.Points.Count == 2)
                    {
                        var ss = new LineShape();
                        ss.LineStyle.Set(src.LineStyle);
                        ss.P0.Set(pp.Points[0]);
                        ss.P1.Set(pp.Points[1]);
                        if (!ss.IsValid(mTool!.DrawContext))
                            return null;
                        return ss;
                    }
                    else
                    {
                        var ss = new PolylineShape();
                        ss.LineStyle.Set(src.LineStyle);
                        ss.SetPolylineParameter(pp);
                        if (!ss.IsValid(mTool!.DrawContext))
                            return null;
                        return ss;
                    }
                }
                return null;
            }

            CadShape? newShapeF = CreateShapeFromParam(res.Select);

            var newList = new List<CadShape>();
            foreach (var fp in res.RemainList)
            {
                var newShape = CreateShapeFromParam(fp);
                if (newShape != null)
                    newList.Add(newShape);
            }

            return (newShapeF, newList);
        }

        private (CadShape?, List<CadShape>) EraseSpline(SplineShape target, CadPoint hit, HitShape hs, bool exactly)
        {
            // The spline is turned into a Bézier and trimmed as one, so the pieces come back as
            // BezierShape. If the conversion does not give a BezierShape, nothing is produced.
            var bezier = ShapeConverters.CurveToBezierShape(target);
            if (bezier is BezierShape b1)
                return EraseBezier(b1, hit, hs, exactly);
            return (null, new List<CadShape>());
        }

        private (CadShape?, List<CadShape>) EraseBezier(BezierShape src, CadPoint hit, HitShape hs, bool exactly)
        {
            var tmp = new BezierShape();
            // Each callback call rebuilds the reused BezierShape as a single cubic segment from p0
            // with controls p1, p2 and end p3, then collects its crossings.
            var res = TrimHelper2.SplitBezier(src.GetBezierParameter(), hit, exactly, (p0, p1, p2, p3) =>
            {
                var ret = new List<CadPoint>();
                tmp.ClearPoints();
                tmp.AddPoint(p0);
                tmp.AddCurve(p1, p2, p3);
                ProcessShapes(shapes =>
                {
                    foreach (var ss in shapes)
                    {
                        if (ss != hs.Shape)
                        {
                            var target = GetCrossPoints(tmp, ss);
                            ret.AddRange(target);
                        }
                    }

                    return true;
                });
                return ret;
            });

            CadShape? CreateShapeFromParam(IFigureParameter par)
            {
                // At least four points are needed: a start point plus one cubic segment.
                if (par is BezierParameter bp && bp.Points.Count >= 4)
                {
                    // Cloning src keeps its style. The points are cleared so SetBezierParameter
                    // starts from an empty point list.
                    var ss = (BezierShape)src.Clone();
                    ss.ClearPoints();
                    ss.SetBezierParameter(bp);
                    if (!ss.IsValid(mTool!.DrawContext))
                        return null;
                    return ss;
                }
                return null;
            }

            CadShape? newShapeF = CreateShapeFromParam(res.Select);

            var newList = new List<CadShape>();
            foreach (var fp in res.RemainList)
            {
                var newShape = CreateShapeFromParam(fp);
                if (newShape != null)
                    newList.Add(newShape);
            }
            return (newShapeF, newList);
        }

        private List<CadPoint> CheckCross(CadShape s, LineShape lineInt, List<CadShape> dst)
        {
            // Crossings with the intersection line only. A shape with none is placed in dst as is.
            var ret =ShapeCrossPointHelper.GetCrossPoint(s, lineInt, false);
            if (ret.Count == 0)
                dst.Add(s);
            return ret;
        }

        /// <summary>
        /// Collects the crossings of src with every shape in the snappable layers except the one
        /// being trimmed (ss.Shape).
        /// </summary>
        private List<CadPoint> GetCrossPoints(CadShape src, HitShape ss)
        {
            var pts = new List<CadPoint>();
            ProcessShapes(shapes =>
            {
                foreach (var cs in shapes)
                {
                    if (cs != ss.Shape)
                    {
                        var target = GetCrossPoints(src, cs);
                        pts.AddRange(target);
                    }
                }
                return true;
            });
            return pts;
        }

        private List<CadPoint> GetCrossPoints(CadShape src, CadShape other)
        {
            // Groups are intersected through their member shapes with the draw context. Other
            // shapes are intersected directly.
            if (other is GroupShape gs)
                return ShapeCrossPointHelper.GetCrossPointInComposedShape(gs, src, mTool!.DrawContext, false);
            else
                return ShapeCrossPointHelper.GetCrossPoint(src, other, false);
        }

        /// <summary>
        /// Feeds the shape list of each snappable layer to func in hit-test order. Nothing is
        /// enumerated when the current sheet is not snappable.
        /// </summary>
        private void ProcessShapes(Func<IReadOnlyList<CadShape>, bool> func)
        {
            if (!DocumentHelper.IsSnappable(mTool!.CurrentSheet))
                return;

            var order = mTool!.GetHitTestOrder();

            // 各レイヤで交点を探す
            mTool.EnumLayer(order, (layer, isCurrent) =>
            {
                if (DocumentHelper.IsSnappable(layer))
                {
                    // A false result from func is returned to EnumLayer to stop the layer walk.
                    // Every caller in this class returns true.
                    if (!func.Invoke(mTool!.GetShapes(layer)))
                        return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Copies center, angle, flatness, radius and line and fill style, so an arc or circle
        /// piece looks like its source before its own oval parameter is applied.
        /// </summary>
        private void CopyParam(CircleShape dst, CircleShape src)
        {
            dst.P0.Set(src.P0);
            dst.Angle = src.Angle;
            dst.Flatness = src.Flatness;
            dst.Radius = src.Radius;
            dst.LineStyle.Set(src.LineStyle);
            dst.FillStyle.Set(src.FillStyle);
        }
    }
}
