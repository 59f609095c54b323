using System;
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.ViewModel;

namespace PreCad.Snap;

/// <summary>
/// Holds the snap settings (which kinds are on, the snap angle, the search radius ...) and finds
/// the point the cursor snaps to. The search looks at the shapes of the current sheet near the
/// cursor (current layer, or every snappable layer with SnapAllLayer), at the points of the shapes
/// the current tool is building, and at the anchor (the last clicked point) for the angle,
/// perpendicular and tangent snaps. Points on or of shapes win over constraints along lines from
/// the anchor and points on a shape's surface, which win over the grid; within each group the
/// nearest one wins.
/// </summary>
public class SnapFlagManager
{
    /// <summary>
    /// Grid lines closer than this many screen pixels are not drawn.
    /// </summary>
    public static double MinVisibleGridSpaceOnScreen { get; } = 4.0;

    public SnapFlag SnapFlag { get; set; } = SnapFlag.Vertex | SnapFlag.Center | SnapFlag.Mid | SnapFlag.Cross;

    /// <summary>
    /// Snap to the shapes of every snappable layer, not only the current layer.
    /// </summary>
    public bool SnapAllLayer { get; set; } = false;

    /// <summary>
    /// The angles (degrees) offered for the angle snap.
    /// </summary>
    public double[] SnapAngleList { get; } = { 5.0, 10.0, 15.0, 22.5, 30.0, 45.0, 60.0, 90.0 };

    /// <summary>
    /// Step of the angle snap in degrees, counted from the grid angle.
    /// </summary>
    public double SnapAngle { get; set; } = 15.0;

    /// <summary>
    /// With the grid snap on, a point that snaps to nothing else goes to the nearest grid point
    /// however far it is.
    /// </summary>
    public bool ForceSnapToGrid { get; set; } = false;

    /// <summary>
    /// Search radius in screen pixels.
    /// </summary>
    public double EffectiveSnapRadius { get; set; } = 10.0;

    /// <summary>
    /// While paused nothing snaps.
    /// </summary>
    public bool PauseSnap { get; set; } = false;

    /// <summary>
    /// A candidate point: group 0 = points of or on shapes, 1 = surface and constraints along a
    /// line from the anchor, 2 = grid.
    /// </summary>
    private sealed class Candidate
    {
        public int Group;
        public double Distance;
        public CadPoint Point = new();
        public SnapFlag Flag;
        public CadShape? Shape;
    }

    /// <summary>
    /// Finds the snap point for the cursor at p0 (paper coordinates). radius is in screen pixels.
    /// When nothing snaps, the result is p0 itself with SnapFlag.None.
    /// </summary>
    internal ShapeSnapPoint GetSnapPoint(DrawController dc, CadPoint p0, double radius, bool forceSnapToGrid)
    {
        if (PauseSnap)
        {
            return new ShapeSnapPoint(p0, SnapFlag.None);
        }
        var tool = dc.CurrentTool;
        if (tool != null && !tool.IsSnapEnable)
        {
            return new ShapeSnapPoint(p0, SnapFlag.None);
        }

        double r = dc.ScreenToPaper(radius);
        var d = dc.DrawContext;
        var savedSheet = d.Sheet;
        var savedLayer = d.Layer;
        var dvm = dc.DocumentViewModel;
        var sheet = dvm.CurrentSheet;
        CadPoint? anchor = dc.AnchorPointer.Visible ? dc.AnchorPointer.Point : null;
        CadShape? anchorShape = dc.AnchorPointer.ShapeSnapPoint?.Shape;
        Candidate? best = null;

        try
        {
            var shapes = CollectShapes(dvm, d, sheet, p0, r);

            // 図形の点（端点・中心・中点など）
            foreach (var (shape, layer) in shapes)
            {
                d.Sheet = sheet;
                d.Layer = layer;
                foreach (var sp in shape.GetCachedSnapPoints(d))
                {
                    Consider(ref best, 0, p0, r, sp.Point, sp.Flag & SnapFlag, shape);
                }
            }

            // 作図中の図形の点
            if (tool != null && tool.IsNewShapeSnappable)
            {
                d.Sheet = sheet;
                d.Layer = dvm.CurrentLayer;
                foreach (var cmd in tool.ModifyCommands)
                {
                    var sa = new List<SnapPoint>();
                    cmd.AddTemporarySnapPoints(sa, d);
                    foreach (var sp in sa)
                    {
                        Consider(ref best, 0, p0, r, sp.Point, sp.Flag & SnapFlag, cmd.GetNewShape());
                    }
                }
            }

            // 交点
            if (SnapFlag.HasFlag(SnapFlag.Cross))
            {
                for (int i = 0; i < shapes.Count; i++)
                {
                    for (int j = i + 1; j < shapes.Count; j++)
                    {
                        d.Sheet = sheet;
                        d.Layer = shapes[i].Layer;
                        foreach (var cp in GetCrossPoints(d, shapes[i].Shape, shapes[j].Shape))
                        {
                            Consider(ref best, 0, p0, r, cp, SnapFlag.Cross, shapes[i].Shape);
                        }
                    }
                }
            }

            // 基準点からの垂線・接線、図形上の点
            foreach (var (shape, layer) in shapes)
            {
                d.Sheet = sheet;
                d.Layer = layer;
                if (anchor != null && SnapFlag.HasFlag(SnapFlag.Ortho))
                {
                    Consider(ref best, 0, p0, r, shape.GetOrthogonalPoint(d, p0, anchor, false), SnapFlag.Ortho, shape);
                }
                if (anchor != null && SnapFlag.HasFlag(SnapFlag.Tangent))
                {
                    Consider(ref best, 0, p0, r, shape.GetTangentPoint(d, p0, anchor, false), SnapFlag.Tangent, shape);
                }
                if (SnapFlag.HasFlag(SnapFlag.Surface))
                {
                    Consider(ref best, 1, p0, r, shape.GetSurfacePoint(d, p0, r), SnapFlag.Surface, shape);
                }
            }

            // 基準点を通る線への拘束（基準点の図形の法線・接線、角度）
            if (anchor != null)
            {
                d.Sheet = sheet;
                d.Layer = dvm.CurrentLayer;
                if (anchorShape != null && SnapFlag.HasFlag(SnapFlag.OrthoFrom))
                {
                    var v = anchorShape.GetOrthogonalVector(d, anchor);
                    if (v != null)
                    {
                        Consider(ref best, 1, p0, r, ProjectOnLine(anchor, v, p0), SnapFlag.OrthoFrom, null);
                    }
                }
                if (anchorShape != null && SnapFlag.HasFlag(SnapFlag.TangentFrom))
                {
                    var v = anchorShape.GetTangentVector(d, anchor);
                    if (v != null)
                    {
                        Consider(ref best, 1, p0, r, ProjectOnLine(anchor, v, p0), SnapFlag.TangentFrom, null);
                    }
                }
                if (SnapFlag.HasFlag(SnapFlag.Angle) && SnapAngle > 0 && !CadPoint.PointEQ(anchor, p0))
                {
                    double gridAngle = dvm.Document.Grid.Angle;
                    double deg = CadMath.RadToDeg((p0 - anchor).GetAngle());
                    double snapped = Math.Round((deg - gridAngle) / SnapAngle) * SnapAngle + gridAngle;
                    var v = CadPoint.Pole(CadMath.DegToRad(snapped));
                    Consider(ref best, 1, p0, r, ProjectOnLine(anchor, v, p0), SnapFlag.Angle, null);
                }
            }

            // グリッド
            if (best == null && SnapFlag.HasFlag(SnapFlag.Grid))
            {
                var gp = GetNearestGridPoint(dvm.Document.Grid, p0);
                Consider(ref best, 2, p0, forceSnapToGrid ? double.PositiveInfinity : r, gp, SnapFlag.Grid, null);
            }
        }
        finally
        {
            d.Sheet = savedSheet;
            d.Layer = savedLayer;
        }

        if (best == null)
        {
            return new ShapeSnapPoint(p0, SnapFlag.None);
        }
        return new ShapeSnapPoint(best.Point, best.Flag, best.Shape);
    }

    /// <summary>
    /// The shapes of the current sheet whose snap extent comes within r of p, with their layers.
    /// </summary>
    private List<(CadShape Shape, CadLayer Layer)> CollectShapes(DocumentViewModel dvm, DrawContext d, Sheet? sheet, CadPoint p, double r)
    {
        var list = new List<(CadShape, CadLayer)>();
        if (sheet == null || !DocumentHelper.IsSnappable(sheet))
        {
            return list;
        }
        var layers = new List<CadLayer>();
        if (SnapAllLayer)
        {
            if (dvm.Layers != null)
            {
                layers.AddRange(dvm.Layers);
            }
        }
        else if (dvm.CurrentLayer != null)
        {
            layers.Add(dvm.CurrentLayer);
        }

        foreach (var layer in layers)
        {
            if (!DocumentHelper.IsSnappable(layer))
            {
                continue;
            }
            d.Sheet = sheet;
            d.Layer = layer;
            foreach (var shape in sheet.GetShapes(layer))
            {
                if (shape.GetCachedExtentForSnap(d).IsIntersect(p, r))
                {
                    list.Add((shape, layer));
                }
            }
        }
        return list;
    }

    private static List<CadPoint> GetCrossPoints(DrawContext d, CadShape a, CadShape b)
    {
        if (a is GroupShape ga)
        {
            return ShapeCrossPointHelper.GetCrossPointInComposedShape(ga, b, d, false);
        }
        if (b is GroupShape gb)
        {
            return ShapeCrossPointHelper.GetCrossPointInComposedShape(gb, a, d, false);
        }
        return ShapeCrossPointHelper.GetCrossPoint(a, b, false);
    }

    /// <summary>
    /// The foot of the perpendicular from p on the line through p0 in direction v.
    /// </summary>
    private static CadPoint? ProjectOnLine(CadPoint p0, CadPoint v, CadPoint p)
    {
        var u = v.UnitPoint();
        if (u.IsZero())
        {
            return null;
        }
        return p0 + u * CadPoint.Dot(p - p0, u);
    }

    /// <summary>
    /// The sub grid point (spacing GridSizeOnPaper / GridDiv, turned by the grid angle about the
    /// grid origin) nearest to p.
    /// </summary>
    internal static CadPoint? GetNearestGridPoint(Grid grid, CadPoint p)
    {
        double spacing = grid.GridSizeOnPaper / Math.Max(grid.GridDiv, 1);
        if (!(spacing > 0))
        {
            return null;
        }
        double rad = CadMath.DegToRad(grid.Angle);
        // グリッド座標系で丸めてから元の座標系に戻す
        var q = (p - grid.Origin).RotatePoint(-rad);
        q.Set(Math.Round(q.X / spacing) * spacing, Math.Round(q.Y / spacing) * spacing);
        q.Rotate(rad);
        return q + grid.Origin;
    }

    /// <summary>
    /// Keeps q as the best candidate when it lies within r of p and beats the current best: a
    /// lower group, or the same group and nearer. A candidate at the same point as the best in
    /// the same group adds its flag to it.
    /// </summary>
    private static void Consider(ref Candidate? best, int group, CadPoint p, double r, CadPoint? q, SnapFlag flag, CadShape? shape)
    {
        if (q == null || flag == SnapFlag.None || !q.IsFinite())
        {
            return;
        }
        double dist = (q - p).Hypot();
        if (dist > r)
        {
            return;
        }
        if (best != null)
        {
            if (best.Group == group && CadPoint.PointEQ(best.Point, q))
            {
                best.Flag |= flag;
                return;
            }
            if (best.Group < group || (best.Group == group && best.Distance <= dist))
            {
                return;
            }
        }
        best = new Candidate { Group = group, Distance = dist, Point = q.Copy(), Flag = flag, Shape = shape };
    }
}
