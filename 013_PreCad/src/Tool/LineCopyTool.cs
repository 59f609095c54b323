using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.UI.ToolControl;

namespace PreCad.Tool
{
    /// <summary>
    /// Copies a selected line several times in parallel towards the clicked side. With a fixed
    /// spacing the copies are that far apart; otherwise the click marks where the last copy goes
    /// and the copies are spread evenly up to it. The copies go on the layer of the line.
    /// </summary>
    internal class LineCopyTool : DrawTool
    {
        private static readonly string[] numbers = ["1", "2", "3", "4", "5", "6", "7", "8", "9", "10"];

        private readonly OptionItemSelectableText mNum = new("Num", numbers, "1");
        private readonly OptionItemDouble mSpace = new("Space", false, 10, true);

        public override string StatusMessageSet => Resources.ToolStatusMessageSet_LineCopy;

        public override string StatusMessageSelect => Resources.ToolStatusMessageSel_LineCopy;

        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddOptionItem(mNum, Resources.ToolOption_Copies, 80, Resources.ToolTip_LineCopy_Num);
            DrawController.AddOptionItem(mSpace, Resources.ToolOption_Space, 80, Resources.ToolTip_LineCopy_Spacing);
        }

        public override void OnActivated()
        {
            IsSelectMode = true;
            base.OnActivated();
        }

        public override bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape;
        }

        protected override bool OnShapeSelected(CadPoint p)
        {
            if (SelectedShapes.Count == 1)
            {
                IsSelectMode = false;
            }
            return false;
        }

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            if (SelectedShapes.Count == 0 || SelectedShapes[0].Shape is not LineShape src)
            {
                return false;
            }
            // The copies are rebuilt on every call, so the preview follows the cursor.
            ModifyCommands.Clear();

            // A count that does not parse, or is below one, gives a single copy.
            if (!int.TryParse(mNum.Value, out var n) || n < 1)
            {
                n = 1;
            }

            // The side and the distance come from the perpendicular from the cursor to the line.
            var foot = CrossPointHelper.GetPerpPoint(src.P0, src.P1, p).P;
            var v = p - foot;
            var distance = v.Hypot();
            DrawController.SupportLine.SetLine(foot, p, true);
            if (CadMath.FloatEQ(distance, 0))
            {
                return false;
            }
            v.Unit();
            var step = mSpace.IsChecked ? DrawController.DocToPaper(mSpace, true) : distance / n;

            var layer = SelectedShapes[0].Hit.Layer;
            for (var i = 1; i <= n; i++)
            {
                var copy = src.Clone();
                copy.Offset(v * (step * i));
                ModifyCommands.Add(new NewShapeCommand(copy, layer));
            }

            if (buttonAction == ButtonAction.Up)
            {
                // Back to picking the next line once the copies are placed.
                DrawController.SupportLine.Visible = false;
                IsSelectMode = true;
                SelectedShapes.Clear();
                return true;
            }
            return false;
        }
    }
}
