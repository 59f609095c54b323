using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using System.Collections.Generic;

namespace PreCad.Tool
{
    /// <summary>
    /// Draws an arc from its centre, start point and end point, counter-clockwise from start to
    /// end. A fixed radius, start angle or sweep angle replaces what the clicks would give, and
    /// steps that have nothing left to set are skipped. The fan option adds the two radii.
    /// </summary>
    internal class ArcTool : DrawTool
    {
        private readonly OptionItemDouble mRadius = new("Radius", false, 100, true);
        private readonly OptionItemDouble mStartAngle = new("StartAngle", false, 0, false);
        private readonly OptionItemDouble mSweepAngle = new("SweepAngle", false, 90, false);
        private readonly OptionItemBoolean mFan = new("Fan", false);

        /// <summary>
        /// Centre, start point and end point.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[3];

        public override string StatusMessageSet => Resources.ToolStatusMessageSet_ArcTool;

        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddOptionItem(mRadius, Resources.ToolOption_Radius, 80);
            DrawController.AddOptionItem(mStartAngle, Resources.ToolOption_StartAngle, 80);
            DrawController.AddOptionItem(mSweepAngle, Resources.ToolOption_SweepAngle, 80);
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

            for (var i = System.Math.Min(ProcessCount, 2); i < 3; i++)
            {
                mP[i] = p.Copy();
            }

            // With radius and start angle both fixed the start point has nothing to set, so one
            // click at the centre moves on to the end point.
            if (buttonAction == ButtonAction.Up && ProcessCount == 0 && mRadius.IsChecked && mStartAngle.IsChecked)
            {
                ProcessCount++;
            }

            var center = mP[0];
            var radius = mRadius.IsChecked ? DrawController.DocToPaper(mRadius, true) : (mP[1] - center).Hypot();
            // A typed start angle is measured from the grid direction.
            var startAngle = mStartAngle.IsChecked ? CadMath.NormalizeAngle360(mStartAngle.Value + GridAngle) : (mP[1] - center).GetAngle360();
            var sweepAngle = mSweepAngle.IsChecked ? mSweepAngle.Value : CadMath.SubtractAngleDeg((mP[2] - center).GetAngle360(), startAngle);

            shape.P0.Set(center);
            shape.Radius = ProcessCount == 0 && !mRadius.IsChecked ? 0 : radius;
            shape.StartAngle = startAngle;
            // Until the end step the sweep stays zero unless it is typed.
            shape.SweepAngle = ProcessCount < 2 && !mSweepAngle.IsChecked ? 0 : sweepAngle;

            if (ProcessCount >= 1)
            {
                DrawController.SetAnchorPoint(center);
                DrawController.SupportLine.SetLine(center, p, true);
            }

            SetFanLines(this, shape, mFan.IsChecked);

            if (CadMath.FloatEQ(shape.Radius, 0) || CadMath.FloatEQ(shape.SweepAngle, 0))
            {
                return false;
            }
            // The arc is complete once every value is either typed or clicked.
            return ProcessCount >= 2
                || (ProcessCount >= 1 && mSweepAngle.IsChecked)
                || (mRadius.IsChecked && mStartAngle.IsChecked && mSweepAngle.IsChecked);
        }

        public override void OnProcessCountChanged(int oldValue, int newValue)
        {
            if (newValue == 0)
            {
                DrawController.HideAnchorPoint();
                DrawController.SupportLine.Visible = false;
            }
        }

        /// <summary>
        /// The radii from the centre to both ends follow the arc as separate lines while the fan
        /// option is on. They are the commands after the arc's own (the first one) and are rebuilt
        /// with the arc on every call.
        /// </summary>
        internal static void SetFanLines(DrawTool tool, ArcShape arc, bool isFan)
        {
            var commands = tool.ModifyCommands;
            if (commands.Count > 1)
            {
                commands.RemoveRange(1, commands.Count - 1);
            }
            if (!isFan || CadMath.FloatEQ(arc.Radius, 0) || CadMath.FloatEQ(arc.SweepAngle, 0))
            {
                return;
            }
            foreach (var end in new[] { arc.GetStartPoint(), arc.GetEndPoint() })
            {
                var line = new LineShape();
                tool.ApplyAttributes(line, 100);
                line.P0.Set(arc.P0);
                line.P1.Set(end);
                commands.Add(new NewShapeCommand(line));
            }
        }

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);
            AddFanMenu(menus, mFan);
        }

        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            return OnFanCommand(mFan, cmd, checkOnly) || base.OnCommand(cmd, checkOnly);
        }

        /// <summary>
        /// The option submenu with the fan check.
        /// </summary>
        internal static void AddFanMenu(IList<ContextMenuItem> menus, OptionItemBoolean fan)
        {
            menus.Add(new ContextSubMenuItem(Resources.ToolOption_Option, new ContextMenuItem[]
            {
                new ContextCheckableMenuItem("Option::Fan", Resources.ToolOption_Fan, () => fan.IsChecked),
            }));
        }

        /// <summary>
        /// The fan check's command: true when cmd is it, and the check is toggled unless checkOnly.
        /// </summary>
        internal static bool OnFanCommand(OptionItemBoolean fan, string cmd, bool checkOnly)
        {
            if (cmd != "Option::Fan")
            {
                return false;
            }
            if (!checkOnly)
            {
                fan.IsChecked = !fan.IsChecked;
            }
            return true;
        }
    }
}
