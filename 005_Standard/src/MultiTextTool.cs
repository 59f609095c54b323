/*
 * Places text shapes with the point tool. A right-button release with no shape in progress opens
 * the property dialog for a new text built from the option values. On OK the shape is added at the
 * cursor, and its text, basis and frame mode are written back to the options. Otherwise the first
 * point sets the text position and the second its angle, unless a fixed angle is checked.
 */
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using CadMath2D;
using PreCad.Utility;

namespace Standard
{
    public class MultiTextTool : IToolPlugin
    {
        #region Property

        public string Name => GetType().Name;
        public string DisplayName => Properties.Resources.ToolName_MultiText;
        public string? ToolTip => Properties.Resources.ToolTip_MultiText;
        public ToolCategory ToolCategory => PreCad.Tool.ToolCategory.TEXT;
        public System.Drawing.Bitmap? Icon => Properties.Resources.ic_tool_multitext;

        #endregion

        #region IToolPlugin member

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mText);
            mTool.AddOptionItem(mBasis);
            mTool.AddOptionItem(mFrameMode);
            mTool.AddOptionItem(mAngle, Properties.Resources.ToolOption_Angle, 80);
        }

        public void OnActivated()
        {
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            TextShape? shape = ToolHelper.GetNewShape<TextShape>(mTool);
            if (shape == null && buttonAction == ButtonAction.RButtonUp)
            {
                // 編集ダイアログを開く
                shape = new TextShape();
                shape.Text = mText.Value;
                // The stored doubles are cast to int and turned into enums, with BottomLeft and
                // None passed as the fallback values.
                shape.Basis = General.IntToEnum((int)mBasis.Value, ShapeBasis.BottomLeft);
                shape.FrameMode = General.IntToEnum((int)mFrameMode.Value, TextShape.TextFrameMode.None);
                if (mTool.OpenShapePropertyDialog(shape))
                {
                    mTool.ModifyCommands.Add(new NewShapeCommand(shape));
                    shape.P0.Set(p);
                    // Writing the dialog results back makes the next dialog start from the last
                    // values used.
                    mText.Value = shape.Text;
                    mBasis.Value = (int)shape.Basis;
                    mFrameMode.Value = (int)shape.FrameMode;
                    return true;
                }
            }

            // With no shape in progress and no dialog path taken, the call returns true without
            // creating anything.
            if (shape == null)
                return true;

            mTool.ApplyAttributes(shape, new[] { 300, 2000 });

            // 未入力部分を現在の位置で埋める
            for (int i = mTool.ProcessCount; i < 2; ++i)
                mP[i] = p.Copy();
            shape.P0.Set(mP[0]);
            // Zero width and height leave the size to the text itself rather than a fixed box.
            shape.Width = 0;
            shape.Height = 0;

            // With a fixed angle, no second point is needed for direction, so the first release
            // advances ProcessCount here.
            if (mTool.ProcessCount == 0 && buttonAction == ButtonAction.Up && mAngle.IsChecked)
                ++mTool.ProcessCount;

            double rad = (mP[1] - mP[0]).GetAngle();
            double deg = CadMath.RadToDeg(rad);
            // A fixed angle replaces the two-point direction. For example, 30 with a grid angle of
            // 15 gives 45, which NormalizeAngle360 then normalizes.
            if (mAngle.IsChecked)
                deg = mAngle.Value + mTool.GridAngle;
            shape.Angle = CadMath.NormalizeAngle360(deg);

            shape.Invalidate();

            // 1点目入力状態
            if (mTool.ProcessCount == 1)
            {
                // While only the position is set, a support line from the first point to the
                // cursor shows the direction the angle will take.
                mTool.SetSupportLine(mP[0], mP[1]);
                return true;
            }

            return false;
        }

        #endregion

        #region private member

        private IToolPluginHost mTool;
        /// <summary>
        /// Text, basis and frame mode are kept as option items, so the dialog path can both read
        /// and update them.
        /// </summary>
        private readonly OptionItemText mText = new OptionItemText("text", "text", true, false, true, 5);
        private readonly OptionItemDouble mBasis = new OptionItemDouble("basis", 0, false);
        private readonly OptionItemDouble mFrameMode = new OptionItemDouble("frameMode", 0, false);
        private readonly OptionItemDouble mAngle = new OptionItemDouble("angle", true, 0, false);
        private readonly CadPoint[] mP = new CadPoint[2];

        #endregion
    }
}
