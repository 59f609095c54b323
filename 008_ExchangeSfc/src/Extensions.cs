/*
 * Extension setters and getters that store line, fill and text styling on a CadShape as attributes
 * under fixed numeric keys. The getters read the same keys back.
 */
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeSfc;
internal static class Extensions
{
    public static void SetLineColor(this CadShape s, int color)
    {
        s.SetAttribute(101, color);
    }

    public static void SetLineWidth(this CadShape s, float width)
    {
        s.SetAttribute(102, width);
    }

    public static void SetLineType(this CadShape s, string name)
    {
        s.SetAttribute(103, name);
    }

    public static void SetFillColor(this CadShape s, int color)
    {
        var fill = new FillSolid(color);
        // The fill is stored as a FillSolid object rather than as a plain int like the other
        // colors.
        s.SetAttribute(2001, fill);
    }

    public static void SetTextColor(this CadShape s, int color)
    {
        s.SetAttribute(301, color);
    }

    public static int? GetLineColor(this CadShape s)
    {
        var attr = s.GetAttribute(101);
        // Returns null when the attribute is absent and also when it holds anything other than a
        // boxed int.
        if (attr != null && attr is int)
        {
            int color = (int)attr;
            return color;
        }

        return null;
    }

    public static int? GetTextColor(this CadShape s)
    {
        var attr = s.GetAttribute(301);
        if (attr != null && attr is int)
        {
            int color = (int)attr;
            return color;
        }

        return null;
    }
}
