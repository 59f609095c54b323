using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeDxf
{
    /// <summary>
    /// Colour setters through the shape attributes, so each shape changes only the styles it has
    /// (a text ignores a line colour, a line ignores a text colour).
    /// </summary>
    internal static class Extensions
    {
        public static void SetLineColor(this CadShape s, int color)
        {
            s.SetAttribute(101, color);
        }

        public static void SetTextColor(this CadShape s, int color)
        {
            s.SetAttribute(301, color);
        }

        public static void SetFillColor(this CadShape s, int color)
        {
            // Fill is stored as a FillSolid object under its own key, unlike the bare int line and
            // text colours.
            s.SetAttribute(2001, new FillSolid(color));
        }
    }
}
