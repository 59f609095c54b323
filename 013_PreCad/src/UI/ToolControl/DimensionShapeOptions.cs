/*
 * Holds the dimension tool's options, registers the chosen subset with the draw controller, and
 * copies their values onto a dimension shape when applied. The flags given at construction decide
 * which items appear: the center toggle, the text entry, the style-settings button and the
 * tolerance control. ApplyOptions later reads the same text option and tolerance control
 * instances, so InitOptions and ApplyOptions share state through these fields.
 */
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.UIControl;
using PreCad.Utility;
using PreCad.ViewModel;
using System;

namespace PreCad.UI.ToolControl
{
    public class DimensionShapeOptions : ShapeOptions
    {
        /// <summary>
        /// Flags combine. For example, Center | Tolerance (0x05) shows only the center toggle and
        /// the tolerance control.
        /// </summary>
        [Flags]
        public enum Options
        {
            None = 0x00,
            Center = 0x01,
            Text = 0x02,
            Tolerance = 0x04,
            Settings = 0x08
        }

        private readonly Options mUseOptions;
        /// <summary>
        /// This style ID is handed to the current tool's style dialog when the Settings button is
        /// pressed.
        /// </summary>
        private readonly int mFormShapeStyleID;
        private readonly DimensionToleranceControl mToleranceControl = new DimensionToleranceControl();
        private readonly OptionItemBoolean mEnableCenter = new OptionItemBoolean("Center", true);
        private readonly OptionItemEnableText mDimensionText = new OptionItemEnableText("DimensionText", false, "Text", false);
        private readonly OptionItemBoolean mEnableUnit = new OptionItemBoolean("EnableUnit", false);

        public bool IsCenterEnable { get => mEnableCenter.IsChecked; set => mEnableCenter.IsChecked = value; }

        public DimensionShapeOptions(int formShapeStyleID, Options useOptions)
        {
            mFormShapeStyleID = formShapeStyleID;
            mUseOptions = useOptions;
        }

        /// <summary>
        /// Items are added in the fixed order Center, Text, Settings, Tolerance, whatever order the
        /// flags were combined in.
        /// </summary>
        internal override void InitOptions(DrawController dc)
        {
            if (mUseOptions.HasFlag(Options.Center))
            {
                dc.AddOptionItem(mEnableCenter, Properties.Resources.ToolOption_Center);
            }

            if (mUseOptions.HasFlag(Options.Text))
            {
                dc.AddOptionItem(mDimensionText, Properties.Resources.ToolOption_Text);
            }

            if (mUseOptions.HasFlag(Options.Settings))
            {
                var btn = new OptionItemButton(
                    "ToolOption_Style", Properties.Resources.ToolOption_ButtonOpen, () =>
                    {
                        // dc.CurrentTool is read when the button is clicked, not when it is
                        // registered, so the dialog opens for whichever tool is active at that
                        // moment.
                        dc.CurrentTool.OpenStyleSettingDialog(mFormShapeStyleID);
                    }, () => { });

                dc.AddOptionItem(btn, Properties.Resources.ToolOption_Setting);
            }

            if (mUseOptions.HasFlag(Options.Tolerance))
            {
                var titem = new OptionItemControl("Toleaance", mToleranceControl, true);
                // The tolerance control is registered with an empty label.
                dc.AddOptionItem(titem, "");
            }
        }

        /// <summary>
        /// A shape not derived from DimensionShapeBase is only logged and is otherwise left
        /// unchanged.
        /// </summary>
        internal void ApplyOptions(DrawController dc, DrawTool tool, CadShape shape)
        {
            if (shape is DimensionShapeBase dimension)
            {
                DimensionToolHelper.PrepareDimension(dimension, tool, mDimensionText);
                // The shape stores the result of Copy() rather than the control's own tolerance
                // object. A null tolerance in the control leaves the shape's tolerance null.
                dimension.Tolerance = mToleranceControl.Tolerance?.Copy();
            }
            else
            {
                DebugLog.Log(this, "ApplyOptions::Shape is not DimensionShapeBase");
            }
        }
    }
}
