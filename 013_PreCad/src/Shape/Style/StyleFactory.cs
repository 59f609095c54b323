namespace PreCad.Shape.Style
{
    /// <summary>
    /// Attribute IDs of the styles, for code that names a style rather than a ShapeAttribute
    /// constant.
    /// </summary>
    public static class StyleFactory
    {
        /// <summary>
        /// The ID of the whole text style, the block that ShapeAttribute.GetStyleID maps every text
        /// attribute to.
        /// </summary>
        public static int TextStyleID => ShapeAttribute.ATTR_TEXT_STYLE;
    }
}
