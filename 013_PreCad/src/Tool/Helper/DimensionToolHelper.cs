/*
 * Helpers for the dimension drawing tools. The concrete type of a shape picks a style ID.
 * PrepareDimension passes that ID with other attribute IDs to the tool, so a new dimension gets
 * the tool's current styles. It then forces the text style to horizontal and regular, and sets
 * either automatic or entered text. GetTextAttribute and SetTextAttribute reach the text style
 * nested inside a dimension style held by the tool, and act only when the attribute ID belongs to
 * the text style.
 */
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.UI.ToolControl;
using PreCad.ViewModel;

namespace PreCad.Tool.Helper
{
    static class DimensionToolHelper
    {
        /// <summary>
        /// The checks run in order on the runtime type, and a shape that matches none of the listed
        /// types gets 0. If one listed type derives from another, the earlier check wins.
        /// </summary>
        public static int GetStyleId(DimensionShapeBase s)
        {
            if (s is DimensionShape) { return 700; }
            else if (s is RadiusShape) { return 900; }
            else if (s is DiameterShape) { return 800; }
            else if (s is AngleShape) { return 1000; }
            else if (s is ArcDimensionShape) { return 1300; }
            return 0;
        }

        public static void PrepareDimension(DimensionShapeBase s, DrawTool tool, OptionItemEnableText dimensionText)
        {
            s.Invalidate();
            var styleId = DimensionToolHelper.GetStyleId(s);
            // The ID from GetStyleId comes first in the list of attribute IDs the tool applies to
            // the shape. The text style ID is also in the list, and the text style read back below
            // is then adjusted.
            tool.ApplyAttributes(s, new int[] { styleId, 100, 2000, StyleFactory.TextStyleID });
            // This runs only when the attribute read back is a TextStyle. Alignment and the
            // vertical flag are then forced, whatever the tool applied.
            if (s.GetAttribute(StyleFactory.TextStyleID) is TextStyle text)
            {
                text.TextAlign = TextAlign.Regular;
                text.IsTextVertical = false;
            }
            // A checked text option turns auto dimension off and uses the entered value as the
            // text. An unchecked option leaves auto dimension on and Text untouched.
            s.EnableAutoDimension = !dimensionText.IsChecked;
            if (dimensionText.IsChecked) { s.Text = dimensionText.Value; }
        }

        public static object? GetTextAttribute(DrawTool tool, int dimensionStyleID, int id)
        {
            // Only attribute IDs whose style ID is the text style are handled. Any other ID gives
            // null, and so does a dimension style ID that the tool does not resolve to a
            // DimensionStyleBase.
            if (ShapeAttribute.GetStyleID(id) == StyleFactory.TextStyleID)
            {
                if (tool.GetShapeAttribute(dimensionStyleID) is DimensionStyleBase style)
                {
                    return ShapeAttribute.GetAttribute(style.TextStyle, id);
                }
            }
            return null;
        }

        public static object? SetTextAttribute(DrawTool tool, int dimensionStyleID, int id, object? attrValue)
        {
            if (ShapeAttribute.GetStyleID(id) == StyleFactory.TextStyleID)
            {
                if (tool.GetShapeAttribute(dimensionStyleID) is DimensionStyleBase style)
                {
                    ShapeAttribute.SetAttribute(style.TextStyle, id, attrValue);
                    // Returns the dimension style that owns the changed text style, not the value.
                    // Null means nothing was set.
                    return style;
                }
            }
            return null;
        }
    }
}
