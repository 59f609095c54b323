using PreCad.Shape.Style;

namespace PreCad.Shape
{
    /// <summary>
    /// Colour setters for any shape, through the shape attributes, so each shape changes only the
    /// styles it has (a text ignores a line colour, a line ignores a text colour).
    /// </summary>
    public static class CadShapeExtensions
    {
        public static void SetLineColor(this CadShape s, int color)
        {
            s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, color);
        }

        public static void SetTextColor(this CadShape s, int color)
        {
            s.SetAttribute(ShapeAttribute.ATTR_TEXT_STYLE_COLOR_INT, color);
        }

        /// <summary>
        /// The fill is set as a solid fill colour object, the value type the fill attribute takes.
        /// </summary>
        public static void SetFillColor(this CadShape s, int color)
        {
            s.SetAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, new FillSolid(color));
        }
    }
}
