/*
 * Rotates the selected shapes, or copies of them, about a chosen center. Shapes are picked with
 * the left button in select mode, and a right-button release fixes a reference point and switches
 * to point input. One click then sets the center, and the cursor sets the angle measured from the
 * reference point around that center. Each cursor move clears and refills the host's pending
 * commands with rotated clones.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace Standard
{
    /// <summary>
    /// 図形を回転させるツール.
    /// </summary>
    public class RotateTool : IToolPlugin
    {
        private IToolPluginHost? mTool;

        private readonly CadPoint[] mP = new CadPoint[2];
        /// <summary>
        /// The reference point set by the right-button release; its direction from the center
        /// counts as zero rotation.
        /// </summary>
        private CadPoint mBasis = new CadPoint();
        private readonly OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 45, false);
        private readonly OptionItemBoolean mCopy = new OptionItemBoolean("Copy", false);

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_Rotate;
        public string ToolTip => Resources.ToolTip_RotateTool;
        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;
        public Bitmap Icon => Resources.ic_tool_rotate;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool!.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
            mTool!.AddOptionItem(mCopy, Resources.ToolOption_Copy, 80);
        }

        public void OnActivated()
        {
            mTool!.IsSelectMode = true;
            mTool!.SetStatusMessage(Resources.ToolStatusMessage_Rotate_Set, Resources.ToolStatusMessage_Rotate_Sel);
            mTool!.SelectType = SelectType.OnPoint | SelectType.LeftButton;
        }

        public bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            // With nothing selected, the right button does nothing and the tool stays in select
            // mode.
            if (mTool!.SelectedShapes.Count == 0)
            {
                return false;
            }

            mBasis = p.Copy();
            mTool!.IsSelectMode = false;
            mTool!.SetAnchorPoint(mBasis);
            return true;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            for (var i = mTool!.ProcessCount; i < 2; i++)
            {
                mP[i] = p.Copy();
            }

            // Until the center is clicked, a support line runs from the reference point to the
            // cursor.
            if (mTool!.ProcessCount == 0)
            {
                mTool!.SetSupportLine(mBasis, p);
                return false;
            }

            if (mTool!.ProcessCount == 1)
            {
                mTool!.ModifyCommands.Clear();
                // The angle is the turn from the center-to-reference vector to the
                // center-to-cursor vector, in radians like the converted option. Example: center
                // (0,0), reference (10,0) and cursor (0,10) give a 90 degree turn.
                var v01 = mBasis - mP[0];
                var v02 = mP[1] - mP[0];

                double angle;
                if (mAngle.IsChecked)
                {
                    angle = CadMath.DegToRad(mAngle.Value);
                }
                else
                {
                    // A cursor on the center has no direction, so the angle falls back to zero.
                    if (CadMath.FloatEQ(v02.Hypot(), 0))
                    {
                        angle = 0;
                    }
                    else
                    {
                        angle = v02.GetAngle() - v01.GetAngle();
                    }
                }

                foreach (var ss in mTool!.SelectedShapes)
                {
                    // The rotated clone is either added on the original's layer when Copy is
                    // checked or replaces the original.
                    var s = ss.Shape.Clone();
                    s.Rotate(mP[0], angle);

                    if (mCopy.IsChecked)
                    {
                        mTool!.ModifyCommands.Add(new NewShapeCommand(s, ss.Hit.Layer));
                    }
                    else
                    {
                        mTool!.ModifyCommands.Add(new ModifyShapeCommand(ss.Hit, s));
                    }
                }

                // The support line shows where the reference point lands after the rotation.
                var p2 = mBasis.RotatePoint(mP[0], angle);
                mTool!.SetSupportLine(mP[0], p2);

                if (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.Cancel)
                {
                    mTool!.SelectedShapes.Clear();
                    mTool!.IsSelectMode = true;
                    return true;
                }
            }

            return false;
        }

        public bool OnProcessCountChanged(int oldValue, int newValue)
        {
            // In select mode there is no center or reference point yet, so the anchor is left
            // unchanged.
            if (mTool!.IsSelectMode)
            {
                return false;
            }

            if (newValue == 0)
            {
                mTool!.SetAnchorPoint(mBasis);
            }

            // Once the center is set, it becomes the anchor.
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
