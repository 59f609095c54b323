/*
 * Copies or moves the selected shapes to evenly spaced positions on a circle. A right click after
 * selecting fixes the base point, and the first point then sets the circle center. The next point
 * sets the radius and start direction, unless the Radius and Angle options fix them. Each call
 * clears and rebuilds the modify commands and shows the circle as the UI shape.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using Standard.Properties;
using System;
using System.Drawing;

namespace Standard
{
    public class CircleCopyTool : IToolPlugin
    {
        private static readonly string[] numbers = new string[] { "3", "4", "5", "6", "7", "8", "9", "10" };
        private readonly OptionItemSelectableText mNum = new OptionItemSelectableText("Num", numbers, "5");
        private readonly OptionItemDouble mRadius = new OptionItemDouble("Radius", false, 50, true);
        private readonly OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0, false);
        private readonly OptionItemBoolean mRotate = new OptionItemBoolean("Rotate");
        private readonly OptionItemBoolean mCopy = new OptionItemBoolean("Copy");

        private IToolPluginHost mTool;

        private CadPoint mP0 = new CadPoint();
        /// <summary>
        /// Base point of the selection, set by OnRButtonUp; each copy is offset so this point lands
        /// on the circle.
        /// </summary>
        private CadPoint mBasis;

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_CircleCopy;

        public string ToolTip => Resources.ToolTip_CircleCopy;

        public ToolCategory ToolCategory => ToolCategory.COPY;

        public Bitmap Icon => Resources.ic_tool_circlecopy_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mRadius, Resources.ToolOption_Radius, 80);
            mTool.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
            mTool.AddOptionItem(mRotate, Resources.ToolOption_Rotate, 80);
            mTool.AddOptionItem(mNum, Resources.ToolOption_Copies, 0, Resources.ToolTip_CircleCopy_Num);
            mTool.AddOptionItem(mCopy, Resources.ToolOption_Copy, 80, Resources.ToolTip_CopyTool_Copy);
        }

        public void OnActivated()
        {
            mTool.UIShape = null;
            mTool.IsSelectMode = true;
            mTool.SelectType = PreCad.Tool.SelectType.ShapeMask | PreCad.Tool.SelectType.Text;
            mTool.SetStatusMessage(Resources.ToolStatusMessage_CircleCopy_Set, Resources.ToolStatusMessage_CircleCopy_Sel);
        }

        public bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            if (mTool.SelectedShapes.Count == 0)
            {
                return false;
            }

            // Leaving select mode here routes later clicks to OnSetPoint, with the base point as
            // anchor.
            mBasis = p.Copy();
            mTool.IsSelectMode = false;
            mTool.SetAnchorPoint(mBasis);

            return true;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            if (int.TryParse(mNum.Value, out int num) == false)
            {
                num = 1;
            }

            mTool.ModifyCommands.Clear();

            // While no point is fixed yet, each call moves the center to the cursor.
            if (mTool.ProcessCount == 0)
            {
                mP0.Set(p);
                mTool.SetSupportLine(mBasis, p);
            }
            else
            {
                mTool.SetAnchorPoint(mP0);
                mTool.SetSupportLine(mP0, p);
            }

            CadPoint sub = p - mP0;
            // A fixed radius is converted through the host; otherwise the cursor's distance from
            // the center is used.
            double rad = mRadius.IsChecked ? mTool.DocToPaper(mRadius, true) : sub.Hypot();
            CadPoint ps = CadPoint.Pole(mAngle.IsChecked ? CadMath.DegToRad(mAngle.Value) : sub.GetAngle());

            for (int i = 0; i < num; i++)
            {
                // Copies are spaced by 2π/num; with num = 5 the angles are 0, 72, 144, 216 and 288
                // degrees.
                double rang = i * 2 * Math.PI / num;
                // Offset that moves mBasis to the center plus rad along the rotated start
                // direction.
                CadPoint subq = -mBasis + ps.RotatePoint(rang) * rad + mP0;
                foreach (PreCad.Tool.Helper.HitShape hs in mTool.SelectedShapes)
                {
                    CadShape tmp = hs.Shape.Clone();
                    // Rotation about the base point happens before the offset, so each copy turns
                    // along with its position on the circle.
                    if (mRotate.IsChecked == true)
                    {
                        tmp.Rotate(mBasis, rang);
                    }
                    tmp.Offset(subq);

                    ToolHelper.AddForCopyTool(mTool, tmp, hs.Hit, mCopy.IsChecked == true);
                }
            }

            CircleShape circle = new CircleShape();
            mTool.UIShape = circle;
            circle.Radius = rad;
            circle.P0.Set(mP0);
            // A right release finishes after the second point. It also finishes at the first point
            // when both radius and angle are fixed, since nothing is left to pick.
            if ((mTool.ProcessCount == 0 && mRadius.IsChecked == true && mAngle.IsChecked == true)
                || mTool.ProcessCount == 1)
            {
                if (buttonAction == ButtonAction.RButtonUp)
                {
                    mTool.IsSelectMode = true;
                    mTool.SelectedShapes.Clear();
                    mTool.UIShape = null;

                    return true;
                }
            }

            return false;
        }
    }
}
