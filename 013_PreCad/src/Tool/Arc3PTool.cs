using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using System.Collections.Generic;

namespace PreCad.Tool
{
    /// <summary>
    /// Draws the arc through three clicked points: start point, a point on the arc, end point.
    /// Before the end point is fixed the preview is the half circle from the start point to the
    /// cursor. The fan option adds the two radii.
    /// </summary>
    internal class Arc3PTool : DrawTool
    {
        private readonly OptionItemBoolean mFan = new("Fan", false);

        /// <summary>
        /// Start point, point on the arc, end point.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[3];

        public override string StatusMessageSet => Resources.ToolStatusMessageSet_Circle3PTool;

        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddOptionItem(mFan, Resources.ToolOption_Fan, 80);
        }

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var shape = GetNewShape<ArcShape>(buttonAction == ButtonAction.Down);
            if (shape == null)
            {
                return false;
            }
            shape.Invalidate();
            ApplyAttributes(shape, 100, 400, 500, 2000);

            // The end point keeps following the cursor while the three points give no arc, so the
            // last step can be retried.
            for (var i = System.Math.Min(ProcessCount, 2); i < 3; i++)
            {
                mP[i] = p.Copy();
            }

            var ret = false;
            if (ProcessCount < 2)
            {
                // Half circle counter-clockwise from the start point to the cursor.
                var center = (mP[0] + mP[1]) * 0.5;
                shape.P0.Set(center);
                shape.Radius = (mP[1] - mP[0]).Hypot() * 0.5;
                shape.StartAngle = (mP[0] - center).GetAngle360();
                shape.SweepAngle = CadMath.FloatEQ(shape.Radius, 0) ? 0 : 180;
            }
            else
            {
                var center = Circle3PTool.GetCircumcenter(mP[0], mP[1], mP[2]);
                if (center != null)
                {
                    var a0 = (mP[0] - center).GetAngle360();
                    var a1 = (mP[1] - center).GetAngle360();
                    var a2 = (mP[2] - center).GetAngle360();
                    var sweep = CadMath.SubtractAngleDeg(a2, a0);
                    shape.P0.Set(center);
                    shape.Radius = (mP[0] - center).Hypot();
                    shape.StartAngle = a0;
                    // The arc runs counter-clockwise when the middle point comes before the end
                    // point that way round; otherwise it runs clockwise (negative sweep), so it
                    // always passes through the middle point.
                    shape.SweepAngle = CadMath.SubtractAngleDeg(a1, a0) <= sweep ? sweep : sweep - 360;
                    ret = !CadMath.FloatEQ(shape.SweepAngle, 0);
                }
            }

            ArcTool.SetFanLines(this, shape, mFan.IsChecked);
            return ret;
        }

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);
            ArcTool.AddFanMenu(menus, mFan);
        }

        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            return ArcTool.OnFanCommand(mFan, cmd, checkOnly) || base.OnCommand(cmd, checkOnly);
        }
    }
}
