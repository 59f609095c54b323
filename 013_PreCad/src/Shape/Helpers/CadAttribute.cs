using PreCad.Shape.Style;

namespace PreCad.Shape.Helpers
{
    /// <summary>
    /// The attribute ids ShapeConverters carries over from a shape to the shape it converts it
    /// to: the line colour, and the line flags that hold the by-layer settings.
    /// </summary>
    internal static class CadAttribute
    {
        public const int Color = ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT;
        public const int Layer = ShapeAttribute.ATTR_LINE_STYLE_FLAG_INT;
    }
}
