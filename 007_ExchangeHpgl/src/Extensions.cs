using PreCad;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeHpgl;
internal static class Extensions
{
    public static void SetLineColor(this CadShape s, int color) { s.SetAttribute(ShapeAttributeType.LineColor, color); }
    public static void SetLineWidth(this CadShape s, float width) { s.SetAttribute(ShapeAttributeType.LineWidth, width); }
    public static void SetLineType(this CadShape s, string name) { s.SetAttribute(ShapeAttributeType.LineType, name); }
    /// <summary>
    /// Fill colour is stored wrapped in a FillSolid, not as a bare int like the other colour
    /// attributes.
    /// </summary>
    public static void SetFillColor(this CadShape s, int color) { 
        var c = new FillSolid(color); 
        s.SetAttribute(ShapeAttributeType.FillColor, c); 
    }
    public static void SetTextColor(this CadShape s, int color) { s.SetAttribute(ShapeAttributeType.TextColor, color); }


    /// <summary>
    /// Returns null when the attribute is missing or is not an int, so callers can tell "unset"
    /// from a real colour value.
    /// </summary>
    public static int? GetLineColor(this CadShape s)
    {
        var att = s.GetAttribute(ShapeAttributeType.LineColor);
        if (att != null && att is int v)
        {
            return v;
        }
        return null;
    }
    public static int? GetTextColor(this CadShape s)
    {
        var att = s.GetAttribute(ShapeAttributeType.TextColor);
        if (att != null && att is int v)
        {
            return v;
        }
        return null;
    }
}
