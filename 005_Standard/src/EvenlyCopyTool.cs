/*
 * Fills the gap between two picked shapes of one kind with evenly spaced in-between shapes, each
 * interpolated from the first pick toward the second. Picking is limited so the second shape is in
 * the same family as the first (line with line, circle with circle). Once two are picked,
 * OnShapeSelected reads the copy count and hands the pair to the line, angle-based line, circle or
 * arc routine. Each routine divides the difference by count plus one and adds shapes for steps 1
 * through count, so neither picked shape is modified; the selection is then cleared for the next
 * pair.
 */
using System;
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;

namespace Standard;

public class EvenlyCopyTool : IToolPlugin
{
    private IToolPluginHost mTool;

    public string Name => GetType().Name;

    public string DisplayName => Properties.Resources.ToolName_EvenlyCopy;

    public string ToolTip => Properties.Resources.ToolTip_EvenlyCopy;

    public ToolCategory ToolCategory => ToolCategory.COPY;

    public System.Drawing.Bitmap Icon => Properties.Resources.ic_tool_evenlycopy_16;

    /// <summary>
    /// Copy count offered as text choices from numbers, default two; it is parsed at use time, and
    /// a value that fails to parse or is below one counts as one.
    /// </summary>
    private readonly OptionItemSelectableText mNum = new OptionItemSelectableText("Num", numbers, "2");
    /// <summary>
    /// When checked, two non-parallel lines are interpolated by rotating around their crossing
    /// point instead of moving their endpoints in straight steps.
    /// </summary>
    private OptionItemBoolean mLineEvenAngle = new OptionItemBoolean("LineEvenAngle", false);

    public void Initialize(IToolPluginHost tool)
    {
        mTool = tool;
    }

    public void OnActivating()
    {
        mTool.AddOptionItem(mNum, Properties.Resources.ToolOption_Copies);
        mTool.AddOptionItem(mLineEvenAngle, Properties.Resources.ToolOption_LineEvenAngle, 0, Properties.Resources.ToolTip_LineEvenAngle);
    }

    public void OnActivated()
    {
        mTool.IsSelectMode = true;
        mTool.SetStatusMessage("", Properties.Resources.ToolStatusMessage_EvenlyCopy_Sel);
    }

    public bool IsShapeSelectable(CadShape shape)
    {
        // The first pick may be a line or a circle; every later pick must be in the same family as
        // the first, so the pair can always be interpolated.
        if (mTool.SelectedShapes.Count == 0) {
            return shape is LineShape || shape is CircleShape;
        }

        var firstShape = mTool.SelectedShapes[0].Shape;
        if (firstShape is LineShape && shape is LineShape) {
            return true;
        }
        if (firstShape is CircleShape && shape is CircleShape) {
            return true;
        }
        return false;
    }

    public bool OnShapeSelected(CadPoint p)
    {
        // Nothing is created until two shapes are picked.
        if (mTool.SelectedShapes.Count < 2) {
            return false;
        }

        // The option counts copies, so num + 1 divisions are passed below: with 2 copies the gap
        // is split in three and shapes appear at one and two thirds.
        if (!int.TryParse(mNum.Value, out var num) || num < 1) {
            num = 1;
        }

        var c0 = mTool.SelectedShapes[0].Shape;
        var c1 = mTool.SelectedShapes[1].Shape;

        // Shape情報の取得
        if (c0 is LineShape lineShape0 && c1 is LineShape lineShape1) {
            if (mLineEvenAngle.IsChecked) {
                CopyLineEvenAngle(lineShape0, mTool.SelectedShapes[0].P, lineShape1, mTool.SelectedShapes[1].P, num + 1);
            } else {
                CopyLine(lineShape0, mTool.SelectedShapes[0].P, lineShape1, mTool.SelectedShapes[1].P, num + 1);
            }
        } else if (c0 is CircleShape circleShape0 && c1 is CircleShape circleShape1) {
            CopyCircle(circleShape0, mTool.SelectedShapes[0].P, circleShape1, mTool.SelectedShapes[1].P, num + 1);
        }

        mTool.UpdateShape();
        // Clearing the selection lets the next pair be picked from scratch.
        mTool.SelectedShapes.Clear();
        return true;
    }

    /// <summary>
    /// Rotates copies around the crossing point of the two lines; angle, near-end distance and
    /// far-end distance are each stepped linearly from the first line to the second. Parallel lines
    /// have no center, so they fall back to CopyLine.
    /// </summary>
    private void CopyLineEvenAngle(LineShape l0, CadPoint hit0, LineShape l1, CadPoint hit1, int num)
    {
        var p0 = l0.P0;
        var p1 = l0.P1;
        var p2 = l1.P0;
        var p3 = l1.P1;
        var r = CrossPointHelper.GetCrossPoint(p0, p1, p2, p3);
        if (r.Flag == CrossPointHelper.CrossPointFlag.Parallel) { // 平行の場合
            CopyLine(l0, hit0, l1, hit1, num);
            return;
        }

        // 端点の調整
        if (CadPoint.Dot(hit0 - r.P, p0 - r.P) > CadPoint.Dot(hit0 - r.P, p1 - r.P)) {
            (p1, p0) = (p0, p1);
        }
        // As for the first line just above, endpoints are swapped so the end with the larger
        // projection on the direction from the crossing point to the click becomes the far end
        // (p1, p3).
        if (CadPoint.Dot(hit1 - r.P, p2 - r.P) > CadPoint.Dot(hit1 - r.P, p3 - r.P)) {
            (p3, p2) = (p2, p3);
        }

        // angT is the sweep from the first line's far-end direction to the second's, brought into
        // 0..2π so the copies always turn in the positive angle direction; a relative angle of
        // -π/2 becomes 3π/2.
        var ang0 = (p1 - r.P).GetAngle();
        var angT = ((p3 - r.P).RotatePoint(-ang0)).GetAngle();
        if (angT < 0) {
            angT += 2 * System.Math.PI;
        }

        var angs = angT / num;

        // k is the signed distance of the near end along the line's direction from the crossing
        // point and lh the distance of the far end; both are interpolated, so copies lengthen or
        // shorten between the two lines.
        var k0 = CadPoint.Dot((p1 - r.P).UnitPoint(), p0 - r.P);
        var l0h = (p1 - r.P).Hypot();

        var k1 = CadPoint.Dot((p3 - r.P).UnitPoint(), p2 - r.P);
        var l1h = (p3 - r.P).Hypot();

        var ks = (k1 - k0) / num;
        var lhs = (l1h - l0h) / num;

        for (int i = 1; i < num; ++i) {
            var line = new LineShape();
            var k = k0 + ks * i;
            var lh = l0h + lhs * i;
            // A near end that would fall behind the crossing point is clamped onto it, so no copy
            // runs through the center.
            if (k < 0) {
                k = 0;
            }

            var np0 = r.P + CadPoint.Pole(k, angs * i + ang0);
            var np1 = r.P + CadPoint.Pole(lh, angs * i + ang0);
            line.P0.Set(np0);
            line.P1.Set(np1);
            //Properties属性の引き継ぎ
            mTool.ApplyAttributes(line, 100);

            //図形の配置
            PluginHelper.AddNewShape(mTool.ModifyCommands, line);
        }
    }

    /// <summary>
    /// Moves each endpoint in equal straight steps toward the matching endpoint of the second line;
    /// e.g. P0 going from (0,0) to (0,30) with num 3 gives ds0 (0,10) and copies starting at y 10
    /// and 20.
    /// </summary>
    private void CopyLine(LineShape l0, CadPoint hit0, LineShape l1, CadPoint hit1, int num)
    {
        var p0 = l0.P0;
        var p1 = l0.P1;
        var p2 = l1.P0;
        var p3 = l1.P1;
        var r = CrossPointHelper.GetCrossPoint(p0, p1, p2, p3);
        if (r.Flag == CrossPointHelper.CrossPointFlag.Parallel) { // 平行の場合
            // Parallel lines are paired by direction: if they point opposite ways the second is
            // reversed, so the copies don't cross each other.
            if (CadPoint.Dot(p1 - p0, p3 - p2) < 0) {
                (p3, p2) = (p2, p3);
            }
        } else {
            // 端点の調整
            if (CadPoint.Dot(hit0 - r.P, p0 - r.P) > CadPoint.Dot(hit0 - r.P, p1 - r.P)) {
                (p1, p0) = (p0, p1);
            }
            // Crossing lines are paired by the click points, the same way as in CopyLineEvenAngle.
            if (CadPoint.Dot(hit1 - r.P, p2 - r.P) > CadPoint.Dot(hit1 - r.P, p3 - r.P)) {
                (p3, p2) = (p2, p3);
            }
        }

        var ds0 = (p2 - p0) / num;
        var ds1 = (p3 - p1) / num;

        for (int i = 1; i < num; ++i) {
            var l = new LineShape();
            l.P0 = p0 + ds0 * i;
            l.P1 = p1 + ds1 * i;
            //Properties属性の引き継ぎ
            mTool.ApplyAttributes(l, 100);

            //図形の配置
            PluginHelper.AddNewShape(mTool.ModifyCommands, l);
        }
    }

    /// <summary>
    /// Plain circles interpolate center, radius, flatness and angle; if either pick is an arc, the
    /// plain circle becomes a full arc and both go through CopyArc. When only the second pick is an
    /// arc, that arc is the starting shape.
    /// </summary>
    private void CopyCircle(CircleShape c0, CadPoint hit0, CircleShape c1, CadPoint hit1, int num)
    {
        if (c0 is ArcShape arc0) {
            if (c1 is ArcShape arc1) {
                CopyArc(arc0, hit0, arc1, hit1, num);
            } else {
                CopyArc(arc0, hit0, ConvertCircleToArc(c1, hit1), hit1, num);
            }
        } else if (c1 is ArcShape arc1) {
            CopyArc(arc1, hit0, ConvertCircleToArc(c0, hit0), hit1, num);
        } else {
            var ds0 = (c1.P0 - c0.P0) / num;
            var dr = (c1.Radius - c0.Radius) / num;
            var df = (c1.Flatness - c0.Flatness) / num;
            var da = (c1.Angle - c0.Angle) / num;
            var p0 = c0.P0;
            var m_radius = c0.Radius;
            var m_flatness = c0.Flatness;
            var m_angle = c0.Angle;

            for (int i = 1; i < num; ++i) {
                var c = new CircleShape();
                c.P0 = p0 + ds0 * i;
                c.Radius = m_radius + dr * i;
                c.Flatness = m_flatness + df * i;
                c.Angle = m_angle + da * i;

                mTool.ApplyAttributes(c, 100, 2000);
                PluginHelper.AddNewShape(mTool.ModifyCommands, c);
            }
        }
    }

    /// <summary>
    /// Builds a 360° arc on the circle's ellipse that starts opposite the reference point, giving
    /// it a start angle to interpolate against the other arc's.
    /// </summary>
    private ArcShape ConvertCircleToArc(CircleShape srcCircle, CadPoint referencePoint)
    {
        var oval = srcCircle.GetOvalParameter();
        var arc = new ArcShape();
        arc.SetOvalParameter(oval);
        arc.SweepAngle = 360;

        arc.StartAngle = CadMath.NormalizeAngle360((referencePoint - oval.P0).GetAngle360() + 180);
        return arc;
    }

    private void CopyArc(ArcShape c0, CadPoint hit0, ArcShape c1, CadPoint hit1, int num)
    {
        var o0 = c0.GetOvalArcParameter();
        o0.Normalize();
        var o1 = c1.GetOvalArcParameter();
        o1.Normalize();

        var ds0 = (o1.P0 - o0.P0) / num;
        var dr = (o1.Radius - o0.Radius) / num;
        var df = (o1.Flatness - o0.Flatness) / num;
        var da = (o1.Angle - o0.Angle) / num;
        var dsa = (o1.SweepAngle - o0.SweepAngle) / num;

        double dts;
        // The start angle moves the shorter way round, in degrees: from 350 to 10, dtsT is -340,
        // whose magnitude exceeds |20|, so the step is 20 / num.
        var dtsT = o1.StartAngle - o0.StartAngle;
        if (dtsT < 0) {
            dts = Math.Abs(dtsT) < Math.Abs(dtsT + 360) ? dtsT / num : (dtsT + 360) / num;
        } else {
            dts = Math.Abs(dtsT) < Math.Abs(dtsT - 360) ? dtsT / num : (dtsT - 360) / num;
        }

        var p0 = o0.P0;
        var m_radius = o0.Radius;
        var m_flatness = o0.Flatness;
        var m_angle = o0.Angle;
        var m_sweep = o0.SweepAngle;
        var m_sa = o0.StartAngle;

        for (int i = 1; i < num; ++i) {
            var c = new ArcShape();
            c.P0 = p0 + ds0 * i;
            c.Radius = m_radius + dr * i;
            c.Flatness = m_flatness + df * i;
            c.Angle = m_angle + da * i;
            c.SweepAngle = m_sweep + dsa * i;
            c.StartAngle = m_sa + dts * i;

            mTool.ApplyAttributes(c, 100, 2000);
            PluginHelper.AddNewShape(mTool.ModifyCommands, c);
        }
    }

    /// <summary>
    /// Choices for the copy count option.
    /// </summary>
    private static readonly string[] numbers = { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
}
