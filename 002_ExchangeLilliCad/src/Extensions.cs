/*
 * Extension methods that write line, fill and text styling onto a CadShape as numeric attribute
 * keys, and read two of them back. GetLineColor and GetTextColor read the same keys that
 * SetLineColor and SetTextColor write.
 */
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeLilliCad
{
    internal static class Extensions
    {
        public static void SetLineColor(this PreCad.Shape.CadShape s, int color)
        {
            s.SetAttribute(101, color);
        }
        public static void SetLineWidth(this PreCad.Shape.CadShape s, float width)
        {
            s.SetAttribute(102, width);
        }
        public static void SetLineType(this PreCad.Shape.CadShape s, string name)
        {
            s.SetAttribute(103, name);
        }
        public static void SetLineFlag(this PreCad.Shape.CadShape s, int flag)
        {
            s.SetAttribute(106, flag);
        }
        public static void SetFillColor(this PreCad.Shape.CadShape s, int color)
        {
            // Fill color is wrapped in a FillSolid object rather than stored as a bare int like
            // the line and text colors.
            FillSolid attr = new FillSolid(color);
            s.SetAttribute(2001, attr);
        }
        public static void SetTextColor(this PreCad.Shape.CadShape s, int color)
        {
            s.SetAttribute(301, color);
        }

        public static int? GetLineColor(this PreCad.Shape.CadShape s)
        {
            var a = s.GetAttribute(101);
            // Returns null both when the attribute is absent and when it holds a non-int value, so
            // callers cannot tell those cases apart.
            if (a != null && a is int as_int)
            {
                return as_int;
            }
            return null;
        }
        public static int? GetTextColor(this PreCad.Shape.CadShape s)
        {
            var a = s.GetAttribute(301);
            if (a != null && a is int as_int)
            {
                return as_int;
            }
            return null;
        }

    }
}
