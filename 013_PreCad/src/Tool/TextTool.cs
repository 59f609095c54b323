/*
 * Places text. Each SetPoint call builds or reuses a text shape from the text, basis and angle
 * options, and anchors it at the first point. The angle comes from the direction from the first
 * point to the second, or, when the angle option is checked, from the option value plus the grid
 * angle. Points live in a two-slot array indexed by ProcessCount, and SetPoint returns true only
 * when ProcessCount is 1.
 */
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.UI.ToolControl;
using CadMath2D;

namespace PreCad.Tool
{
    class TextTool : DrawTool
    {
        private readonly OptionItemText mText = new OptionItemText("text", "text", false, false, true);
        /// <summary>
        /// The constructor fills this with entries named "0" to "8", each labelled by
        /// CadShape.BasisNames at that index. The selector's default "4" picks index 4.
        /// </summary>
        private static readonly OptionItemSelector.SelectorItem[] basises = new OptionItemSelector.SelectorItem[9];
        private readonly OptionItemSelector mBasis = new OptionItemSelector("basis", basises, "4");
        private readonly OptionItemDouble mAngle = new OptionItemDouble("angle", true, 0.0, false);

        /// <summary>
        /// Slot 0 is the anchor and slot 1 the direction point.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[2];

        public TextTool()
        {
            for(var i=0; i<basises.Length; i++)
            {
                basises[i] = new OptionItemSelector.SelectorItem( i.ToString(), CadShape.BasisNames[i] );
            }
        }

        public override String StatusMessageSet => Resources.ToolStatusMessageSet_Line;

        override protected void OnActivating()
        {
            base.OnActivating();
            DrawController.AddOptionItem(mText, Resources.ToolOption_InputText);
            DrawController.AddOptionItem(mBasis, Resources.ToolOption_TextBasis, 80);
            DrawController.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
        }

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var s = GetNewShape<TextShape>(buttonAction == ButtonAction.Down);

            if (s == null)
            {
                return false;
            }

            s.Text = mText.Value;
            // The selected name is mapped back to its index, which is cast to ShapeBasis. An
            // unknown name falls back to index 0.
            var basisIndex = Array.FindIndex(basises, x => x.Name == mBasis.Value);
            if(basisIndex < 0)
            {
                basisIndex = 0;
            }
            s.Basis = (ShapeBasis)basisIndex;

            ApplyAttributes(s, new int[] { StyleFactory.TextStyleID, 2000 });

            // Slots from ProcessCount onward follow the current point. With ProcessCount 0 both
            // slots get p, so the direction has zero length. With ProcessCount 1 only slot 1 moves
            // and the anchor stays fixed.
            for (var i = ProcessCount; i < 2; i++)
            {
                mP[i] = p.Copy();
            }
            s.P0.Set(mP[0]);
            // With a fixed angle no direction point is needed, so releasing the button on the
            // first point advances ProcessCount and one click finishes the shape.
            if(ProcessCount == 0 && buttonAction == ButtonAction.Up && mAngle.IsChecked) { ProcessCount++; }
            var angle = (mP[1] - mP[0]).GetAngle360();
            // The option replaces the measured angle, offset by GridAngle. For example, option 30
            // with grid angle 15 gives 45, which then goes through NormalizeAngle360.
            if (mAngle.IsChecked) { angle = mAngle.Value + this.GridAngle; }
            s.Angle = CadMath.NormalizeAngle360(angle);
            s.Invalidate();

            s.InitSize(DrawController.DrawContext);

            if (ProcessCount == 1)
            {
                DrawController.SupportLine.SetLine(mP[0], mP[1], true);

                // Empty text still returns true but leaves no modify commands behind.
                if (String.IsNullOrEmpty(mText.Value))
                {
                    ModifyCommands.Clear();
                }

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
