/*
 * Extends lines, arcs and open polylines until they meet a boundary shape picked first. Either the
 * second pick is extended at the clicked point, or, when a tracking rectangle was used or more
 * shapes are taken, each target crossing the line from ToolHelper.CreateIntersectionLine is
 * extended at those crossings. Each extension edits a clone, is recorded as a ModifyShapeCommand
 * replacing the original, and finds the boundary through a callback into GetCrossPoint with
 * extension enabled. The boundary stays selected afterwards, so more targets can be extended
 * against it.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Tool;

namespace Standard;

public class ExtendLineTool : IToolPlugin
{
    private IToolPluginHost mTool;

    /// <summary>
    /// The kinds that IsShapeSelectable takes (an arc passes as a circle), construction lines
    /// included.
    /// </summary>
    private const SelectType Kinds = SelectType.Line | SelectType.Polyline | SelectType.Circle | SelectType.Bezier | SelectType.Hatching | SelectType.Constructing;

    public string Name => GetType().Name;

    public string DisplayName => Properties.Resources.ToolName_ExtendLine;

    public string ToolTip => Properties.Resources.ToolTip_ExtendLine;

    public ToolCategory ToolCategory => ToolCategory.TRANSFORM;

    public System.Drawing.Bitmap Icon => Properties.Resources.ic_tool_extendline_16;

    public void Initialize(IToolPluginHost tool)
    {
        mTool = tool;
    }

    public void OnActivating()
    {
    }

    public void OnActivated()
    {
        mTool.SetStatusMessage("", Properties.Resources.ToolStatusMessage_ExtendLine_Sel);
        mTool.IsSelectMode = true;
        mTool.SelectType = Kinds;
    }

    public bool IsShapeSelectable(CadShape shape)
    {
        return shape is PolylineShape || shape is SplineShape || shape is CircleShape || shape is LineShape || shape is ArcShape || shape is BezierShape || shape is PathShape || shape is GroupShape;
    }

    /// <summary>
    /// After a button release with a boundary already chosen, groups become selectable as well; the
    /// first pick is limited to Kinds.
    /// </summary>
    public bool OnPreSelectShape(CadPoint p, ButtonAction buttonAction, ModifierKey key)
    {
        if (buttonAction == ButtonAction.Up) {
            if (mTool.SelectedShapes.Count > 0) {
                mTool.SelectType = SelectType.Group | Kinds;
            } else {
                mTool.SelectType = Kinds;
            }
        }

        return false;
    }

    public bool OnShapeSelected(CadPoint p)
    {
        if (mTool.SelectedShapes.Count < 2) {
            return false;
        }

        // Two picks with no tracking rectangle mean the target was clicked directly, so the click
        // point decides which end to extend.
        if (mTool.SelectedShapes.Count == 2 && mTool.GetTrackingRectangle().IsEmpty()) {
            // 囲い込み選択を使わずに、直接 線図形 → 図形 を選択した場合
            var dst = mTool.SelectedShapes[1];
            mTool.SelectedShapes.RemoveAt(1);
            // The clone is edited and the original left in place, so nothing changes unless the
            // command is added.
            var newShape = dst.Shape.Clone();
            // Only lines, arcs and polylines can be extended; any other target reports an error.
            if (!ExtendShape(newShape, dst.P)) {
                mTool.SetErrorMessage(Properties.Resources.ToolError_CouldNotCalculate);
                return false;
            }

            mTool.ModifyCommands.Add(new ModifyShapeCommand(dst.Hit, newShape));
        } else {
            var line = ToolHelper.CreateIntersectionLine(mTool);
            for (int i = 1; i < mTool.SelectedShapes.Count; ++i) {
                var dst = mTool.SelectedShapes[i];
                // Closed polylines are skipped, as they have no free end.
                if (CheckTarget(dst.Shape)) {
                    var ss = ShapeCrossPointHelper.GetCrossPoint(dst.Shape, line, false);
                    if (ss.Count > 0) {
                        var newShape = dst.Shape.Clone();
                        // A target may cross the intersection line several times; it is replaced
                        // if at least one crossing led to an extension.
                        var b = false;
                        foreach (var cp in ss) {
                            if (ExtendShape(newShape, cp)) {
                                b = true;
                            }
                        }

                        if (b) {
                            mTool.ModifyCommands.Add(new ModifyShapeCommand(dst.Hit, newShape));
                        }
                    }
                }
            }
            // Removing from the end keeps the remaining indices valid, and index 0, the boundary,
            // stays selected.
            for (int i = mTool.SelectedShapes.Count - 1; i >= 1; --i) {
                mTool.SelectedShapes.RemoveAt(i);
            }
        }

        mTool.UpdateShape();
        return true;
    }

    private bool CheckTarget(CadShape s)
    {
        if (s is LineShape || s is ArcShape) {
            return true;
        }

        if (s is PolylineShape polyline && !polyline.IsClosed) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Groups need the composed-shape search with the draw context; other shapes are intersected
    /// directly.
    /// </summary>
    private System.Collections.Generic.List<CadPoint> GetCrossPoint(CadShape target, CadShape src, bool extend)
    {
        if (target is GroupShape group) {
            return ShapeCrossPointHelper.GetCrossPointInComposedShape(group, src, mTool.DrawContext, extend);
        } else {
            return ShapeCrossPointHelper.GetCrossPoint(target, src, extend);
        }
    }

    private bool ExtendShape(CadShape dst, CadPoint hp)
    {
        switch (dst) {
            case LineShape line:
                ExtendLine(line, hp);
                return true;
            case ArcShape arc:
                ExtendArc(arc, hp);
                return true;
            case PolylineShape poly:
                ExtendPolyline(poly, hp);
                return true;
        }

        return false;
    }

    private void ExtendLine(LineShape line, CadPoint hit)
    {
        // TrimHelper3 supplies the candidate extension as two points, and the callback returns
        // where that segment meets the boundary shape. A null result leaves the line as it was.
        var r = TrimHelper3.ExtendLine(line.GetLineParameter(), hit, (p0, p1) => {
            var l = new LineShape();
            l.P0.Set(p0);
            l.P1.Set(p1);
            var s = mTool.SelectedShapes[0].Shape;
            return GetCrossPoint(s, l, true);
        });
        if (r != null) {
            line.SetLineParameter(r.Item1);
        }
    }

    private void ExtendPolyline(PolylineShape poly, CadPoint hit)
    {
        var r = TrimHelper3.ExtendPolyline(poly.GetPolylineParameter(), hit, (p0, p1) => {
            var l = new LineShape();
            l.P0.Set(p0);
            l.P1.Set(p1);
            var s = mTool.SelectedShapes[0].Shape;
            return GetCrossPoint(s, l, true);
        });
        if (r != null) {
            poly.SetPolylineParameter(r.Item1);
        }
    }

    private void ExtendArc(ArcShape arc, CadPoint hit)
    {
        // For arcs the callback gets the arc's full ellipse, so the boundary can be met anywhere
        // along its extension.
        var r = TrimHelper3.ExtendArc(arc.GetOvalArcParameter(), hit, (oap) => {
            var c = new CircleShape();
            c.P0.Set(oap.P0);
            c.Radius = oap.Radius;
            c.Flatness = oap.Flatness;
            c.Angle = oap.Angle;
            var s = mTool.SelectedShapes[0].Shape;
            return GetCrossPoint(s, c, true);
        });
        if (r != null) {
            arc.SetOvalArcParameter(r.Item1);
        }
    }
}
