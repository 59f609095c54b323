/*
 * Totals the length and area of all selected shapes and shows them as text in an option item. The
 * tool runs in selection mode and recomputes on activation, on each selection, and when the length
 * unit changes.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using PreCad.UI.PropertyEditor;

namespace Standard
{
    public class MeasureShapeTool : IToolPlugin
    {
        #region Property

        public string Name => GetType().Name;
        public string DisplayName => Properties.Resources.ToolName_MeasureShape;
        public string? ToolTip => Properties.Resources.ToolTip_MeasureShape;
        public ToolCategory ToolCategory => PreCad.Tool.ToolCategory.MEASURE;
        public System.Drawing.Bitmap? Icon => Properties.Resources.ic_tool_measureshape;

        #endregion

        #region IToolPlugin member

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mInfo, Properties.Resources.ToolOption_Result);
        }

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            mTool.SetStatusMessage("", Properties.Resources.ToolStatusMessage_MeasureShapeTool_Sel);
            UpdateValue();
        }

        public bool OnShapeSelected(CadPoint p)
        {
            UpdateValue();
            return false;
        }

        public void OnNotifyChanged(NotifyMessage message, NotifyArgs args)
        {
            if (message == NotifyMessage.UnitOfLength)
                UpdateValue();
        }

        #endregion

        #region private member

        private IToolPluginHost mTool;
        readonly OptionItemText mInfo = new OptionItemText("Info", "0.0", true, true, true, 2);
        private void UpdateValue()
        {
            // This scale value is not used by the calculation below.
            SheetScale scale = mTool.CurrentSheet.GetScale();

            double length = 0 ;
            double area = 0;
            // Conversion factor from paper to document units. Lengths are scaled by it once and
            // areas by its square: with a factor of 100, an area of 2 on paper reports as 20000.
            double factor = mTool.PaperToDoc(1);
            foreach (var shape in mTool.SelectedShapes)
            {
                length += shape.Shape.Measure(MeasureType.Length) * factor;
                area += shape.Shape.Measure(MeasureType.Area) * factor * factor;
            }
            // Both totals start at 0, so an empty selection shows zero for each.
            mInfo.Value = $"Length : {length}\nArea : {area}";
        }

        #endregion
    }
}
