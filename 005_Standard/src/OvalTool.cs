/*
 * Draws an oval as a CircleShape in up to four steps: center, radius, flatness, then rotation
 * angle. A step whose value is fixed by a checked option is skipped. OnSetPoint runs on each
 * cursor event. It works out the current step from the host's ProcessCount, records the cursor in
 * mP for that step and every later one, and rebuilds that step's value; checked options then
 * override the result. OnProcessCountChanged shows the center as an anchor once it is placed.
 */
using System;
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    /// <summary>
    /// 扁平円(開始角度あり)
    /// </summary>
    public class OvalTool : IToolPlugin
    {
        private IToolPluginHost? mTool;

        private readonly OptionItemDouble mRadius = new("Radius", false, 50, true);
        private readonly OptionItemDouble mFlatness = new("Flatness", false, 0.5, true);
        private readonly OptionItemDouble mAngle = new("Angle", true, 0, false);

        /// <summary>
        /// One point per step (center, radius point, flatness point, angle point), indexed by the
        /// ProcessCount values 0 to 3.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[4];

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_Oval;
        public ToolCategory ToolCategory => ToolCategory.CIRCLE;
        public System.Drawing.Bitmap Icon => Resources.ic_tool_oval_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool!.AddOptionItem(mRadius, Resources.ToolOption_Radius, 80);
            mTool!.AddOptionItem(mFlatness, Resources.ToolOption_Flatness, 80);
            mTool!.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
        }

        public void OnActivated()
        {
            mTool!.SetStatusMessage(Resources.ToolStatusMessage_Oval);
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var shape = ToolHelper.GetNewShape<CircleShape>(mTool!, buttonAction == ButtonAction.Up);
            if (shape == null)
            {
                return false;
            }

            shape.Invalidate();
            mTool!.ApplyAttributes(shape, 100, 2000);

            // 無効な項目をスキップ
            if (mTool!.ProcessCount == 3 && mAngle.IsChecked)
            {
                mTool!.ProcessCount--;
            }

            if (mTool!.ProcessCount == 2 && mFlatness.IsChecked)
            {
                mTool!.ProcessCount--;
            }

            if (mTool!.ProcessCount == 1 && mRadius.IsChecked)
            {
                mTool!.ProcessCount--;
            }

            // Steps not yet clicked copy the cursor, so they follow it as a live preview.
            for (var i = mTool!.ProcessCount; i < 4; i++)
            {
                mP[i] = p.Copy();
            }

            if (buttonAction == ButtonAction.Cancel)
            {
                // 入力済みの項目はスキップ
                if (mTool!.ProcessCount == 0 && mRadius.IsChecked)
                {
                    mTool!.ProcessCount++;
                }

                if (mTool!.ProcessCount == 1 && mFlatness.IsChecked)
                {
                    mTool!.ProcessCount++;
                }

                if (mTool!.ProcessCount == 2 && mAngle.IsChecked)
                {
                    mTool!.ProcessCount++;
                }
            }

            switch (mTool!.ProcessCount)
            {
                case 0:
                    shape.P0.Set(mP[0]);
                    shape.Radius = 0;
                    shape.Flatness = 1;
                    shape.Angle = mTool!.GridAngle;
                    break;

                case 1:
                    shape.Flatness = 1;
                    shape.Angle = mTool!.GridAngle;
                    // Radius is the distance from the center to the cursor; a zero distance keeps
                    // the previous radius.
                    var r = (shape.P0 - mP[1]).Hypot();
                    if (!CadMath.FloatEQ(r, 0))
                    {
                        shape.Radius = r;
                    }

                    break;

                case 2:
                    shape.Angle = mTool!.GridAngle;
                    var rad = CadMath.DegToRad(shape.Angle);
                    // Rotating the cursor offset by minus the oval's angle expresses it in the
                    // oval's own axes, and its Y size over the radius is the flatness. Example:
                    // radius 50, angle 0, offset (10, 25) gives 0.5. A zero result is ignored.
                    var flat = Math.Abs((mP[2] - shape.P0).RotatePoint(-rad).Y) / shape.Radius;
                    if (!CadMath.FloatEQ(flat, 0))
                    {
                        shape.Flatness = flat;
                    }

                    break;

                case 3:
                    shape.Angle = (mP[3] - shape.P0).GetAngle360();
                    break;
            }

            // Checked options override whatever the step computed; the fixed angle is measured
            // from the grid angle and normalized to 0–360.
            if (mRadius.IsChecked)
            {
                shape.Radius = mTool!.DocToPaper(mRadius);
            }

            if (mFlatness.IsChecked)
            {
                shape.Flatness = mFlatness.Value;
            }

            if (mAngle.IsChecked)
            {
                shape.Angle = CadMath.NormalizeAngle360(mAngle.Value + mTool!.GridAngle);
            }

            if (mTool!.ProcessCount >= 3)
            {
                mTool!.SetSupportLine(shape.P0, mP[3]);
            }

            return mTool!.ProcessCount == 3;
        }

        public bool OnProcessCountChanged(int oldValue, int newValue)
        {
            if (newValue >= 1)
            {
                mTool!.SetAnchorPoint(mP[0]);
            }
            else
            {
                mTool!.HideAnchorPoint();
            }

            mTool!.HideSupportLine();

            return true;
        }
    }
}
