/*
 * Base class for shape styles. It also holds the style flag bits and the static rules that turn a
 * stored color or width into the one actually drawn. By-layer bits make GetColor and GetLineWidth
 * take the value from the draw context's layer, falling back to the stored value when there is no
 * layer. The GetDraw*Color helpers start from that resolved color and then adapt it to the
 * context's draw mode (Gray, Bone, HitTest or the default conversion). Subclasses implement
 * copying through Set and serialization through Write and Read.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Properties;
using PreCad.Shape.Helpers;
using PreCad.Utility;

namespace PreCad.Shape.Style;
public abstract class ShapeStyle
{
    // STYLE_COLOR_BYLAYER:0x0001

    // STYLE_LINETYPE_CONSTRUCTION:0x1000 
    // STYLE_LINETYPE_BYLAYER:0x2000
    // STYLE_LINETYPE_MASK:0x3000
    public const int STYLE_COLOR_BYLAYER = 1;
    /// <summary>
    /// Bits 12 and 13 together form the line-type field that STYLE_LINETYPE_MASK selects.
    /// </summary>
    public const int STYLE_LINETYPE_CONSTRUCTION = 1 << 12;
    public const int STYLE_LINETYPE_BYLAYER = 2 << 12;
    public const int STYLE_LINETYPE_MASK = (3 << 12);

    // STYLE_LINEWIDTH_BYLAYER:0x8000 
    public const int STYLE_LINEWIDTH_BYLAYER = 1 << 15;
    /// <summary>
    /// The mask equals the single by-layer bit, so the comparison in GetLineWidth is effectively a
    /// test of bit 15.
    /// </summary>
    public const int STYLE_LINEWIDTH_MASK = (1 << 15);

    // STYLE_TEXT_VERTICAL:0x20000
    // STYLE_TEXT_FONT_ITALIC:0x40000
    // STYLE_TEXT_FONT_BOLD:0x80000
    // STYLE_TEXT_FONT_UNDERLINE:0x100000
    // STYLE_TEXT_FONT_STRIKEOUT:0x200000
    // STYLE_TEXT_SLANT_ONLY_CHARACTER:0x1000000
    // STYLE_TEXT_BORDER:0x2000000

    public const int STYLE_TEXT_VERTICAL = (1 << 17);
    public const int STYLE_TEXT_FONT_ITALIC = (1 << 18);
    public const int STYLE_TEXT_FONT_BOLD = (1 << 19);
    public const int STYLE_TEXT_FONT_UNDERLINE = (1 << 20);
    public const int STYLE_TEXT_FONT_STRIKEOUT = (1 << 21);
    public const int STYLE_TEXT_SLANT_ONLY_CHARACTER = (1 << 24);
    public const int STYLE_TEXT_BORDER = (1 << 25);

    /// <summary>
    /// Only bit 0 of flag is consulted. For example, flag 0x2001 with a layer of color C returns C,
    /// and with d.Layer null it returns color.
    /// </summary>
    public static int GetColor(DrawContext d, int color, int flag)
    {
        return (flag & STYLE_COLOR_BYLAYER) == 0
            ? color
            : d.Layer?.Color ?? color;
    }

    public static float GetLineWidth(DrawContext d, float width, int flag)
    {
        return (flag & STYLE_LINEWIDTH_MASK) != STYLE_LINEWIDTH_BYLAYER
            ? width
            : d.Layer?.LineWidth ?? width;
    }

    /// <summary>
    /// The construction-line bit is handled first. When construction lines are hidden or the mode
    /// is Print, 0x00FFFFFF is returned at once and the mode switch is skipped. Otherwise the
    /// configured construction color replaces the layer or own color before mode handling.
    /// </summary>
    internal static int GetDrawLineColor(DrawContext d, int color, int flag)
    {
        var drawColor = GetColor(d, color, flag);
        if ((flag & STYLE_LINETYPE_CONSTRUCTION) != 0)
        {
            if (d.HideConstruction || d.Mode == DrawContext.DrawMode.Print)
            {
                return 0x00FFFFFF;
            }

            drawColor = Settings.Default.ConstructionColor;
        }

        switch (d.Mode)
        {
            default:
                return ColorHelper.IsTransparent(drawColor) ? drawColor : ColorHelper.ColorConvert(drawColor, d);

            case DrawContext.DrawMode.Gray:
                return ShapeHelper.GrayColor;

            case DrawContext.DrawMode.Bone:
                // Keeps BoneColor's alpha and XORs each RGB channel with BoneColor's; for example,
                // a red channel of 0x30 against 0xF0 gives 0xC0.
                return ColorHelper.Argb(ColorHelper.A(ShapeHelper.BoneColor),
                    ColorHelper.R(drawColor) ^ ColorHelper.R(ShapeHelper.BoneColor),
                    ColorHelper.G(drawColor) ^ ColorHelper.G(ShapeHelper.BoneColor),
                    ColorHelper.B(drawColor) ^ ColorHelper.B(ShapeHelper.BoneColor));

            case DrawContext.DrawMode.HitTest:
                // unchecked is required because 0xFF000000 is a uint constant outside int range;
                // the result is the negative int with the same bits.
                return ColorHelper.IsTransparent(drawColor) ? drawColor : unchecked((int)0xFF000000);
        }
    }

    /// <summary>
    /// The transparency test runs before the mode switch, so a transparent fill is returned
    /// unchanged in every mode, including HitTest. Construction flags play no part for solids.
    /// </summary>
    internal static int GetDrawSolidColor(DrawContext d, int color, int flag)
    {
        var drawColor = GetColor(d, color, flag);
        if (ColorHelper.IsTransparent(drawColor))
        {
            return drawColor;
        }

        switch (d.Mode)
        {
            default:
                return ColorHelper.ColorConvertSolid(drawColor, d);

            case DrawContext.DrawMode.Gray:
                return 0x00FFFFFF;

            case DrawContext.DrawMode.Bone:
                return 0x00FFFFFF;

            case DrawContext.DrawMode.HitTest:
                return unchecked((int)0xFF000000);
        }
    }

    /// <summary>
    /// Takes no flag, so no by-layer resolution happens. Otherwise it follows GetDrawSolidColor but
    /// converts with ColorConvertGradient.
    /// </summary>
    internal static int GetDrawGradientStopColor(DrawContext d, int color)
    {
        if (ColorHelper.IsTransparent(color))
        {
            return color;
        }

        switch (d.Mode)
        {
            default:
                return ColorHelper.ColorConvertGradient(color, d);

            case DrawContext.DrawMode.Gray:
                return 0x00FFFFFF;

            case DrawContext.DrawMode.Bone:
                return 0x00FFFFFF;

            case DrawContext.DrawMode.HitTest:
                return unchecked((int)0xFF000000);
        }
    }

    /// <summary>
    /// Same mode handling as GetDrawLineColor, without the construction-line step.
    /// </summary>
    internal static int GetDrawTextColor(DrawContext d, int color, int flag)
    {
        var drawColor = GetColor(d, color, flag);
        switch (d.Mode)
        {
            default:
                return ColorHelper.IsTransparent(drawColor) ? drawColor : ColorHelper.ColorConvert(drawColor, d);

            case DrawContext.DrawMode.Gray:
                return ShapeHelper.GrayColor;

            case DrawContext.DrawMode.Bone:
                return ColorHelper.Argb(ColorHelper.A(ShapeHelper.BoneColor),
                    ColorHelper.R(drawColor) ^ ColorHelper.R(ShapeHelper.BoneColor),
                    ColorHelper.G(drawColor) ^ ColorHelper.G(ShapeHelper.BoneColor),
                    ColorHelper.B(drawColor) ^ ColorHelper.B(ShapeHelper.BoneColor));
            case DrawContext.DrawMode.HitTest:
                return ColorHelper.IsTransparent(drawColor) ? drawColor : unchecked((int)0xFF000000);
        }
    }

    public abstract void Set(ShapeStyle src);

    internal abstract void Write(ParSerializeWriter w, string tag);
    internal abstract void Read(ParSerializeReader r);
}
