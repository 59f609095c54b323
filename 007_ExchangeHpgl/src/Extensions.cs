/*
 * Adds typed shortcuts over the CadShape attribute store. The setters write line color, width,
 * type, text color and a solid fill under their attribute keys. The getters return a color only
 * when the stored value is a boxed int, and return null when the value is missing or of another
 * type.
 */
using PreCad;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeHpgl;
internal static class Extensions
{
    public static void SetLineColor(this CadShape s, int color) { s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, color); }
    public static void SetLineWidth(this CadShape s, float width) { s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT, width); }
    public static void SetLineType(this CadShape s, string name) { s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING, name); }
    public static void SetFillColor(this CadShape s, int color) { 
        // The fill color is stored wrapped in a FillSolid rather than as the bare int.
        var c = new FillSolid(color); 
        s.SetAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, c); 
    }
    public static void SetTextColor(this CadShape s, int color) { s.SetAttribute(ShapeAttribute.ATTR_TEXT_STYLE_COLOR_INT, color); }


    public static int? GetLineColor(this CadShape s)
    {
        var att = s.GetAttribute(ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT);
        if (att != null && att is int v)
        {
            return v;
        }
        return null;
    }
    public static int? GetTextColor(this CadShape s)
    {
        var att = s.GetAttribute(ShapeAttribute.ATTR_TEXT_STYLE_COLOR_INT);
        if (att != null && att is int v)
        {
            return v;
        }
        return null;
    }
}
