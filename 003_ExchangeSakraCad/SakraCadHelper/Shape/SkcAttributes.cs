namespace SakraCadHelper.Shape;

/// <summary>
/// Colours are 0x00BBGGRR (red in the low byte); 0x1000000 is "no colour" and, as a line colour,
/// 0x2000000 an invisible (construction) line.
/// </summary>
public static class SkcLineStyle
{
    /// <summary>
    /// Dash patterns (paper mm, dash and gap alternately) of the line style numbers; 0 is solid.
    /// </summary>
    public static readonly double[][] LineStyleArray = new double[][]
    {
        new double[] { 0.0 },
        new double[] { 1.25, 1.25 },
        new double[] { 2.5, 2.5 },
        new double[] { 3.75, 1.25 },
        new double[] { 3.75, 1.25, 1.25, 1.25 },
        new double[] { 6.25, 2.5, 2.5, 2.5 },
        new double[] { 3.25, 1.25, 1.25, 1.25, 1.25, 1.25 },
        new double[] { 8.0, 2.5, 1.25, 2.5, 1.25, 2.5 },
        new double[] { 0.625, 1.875 },
    };
}

/// <summary>
/// An arrow end: its kind (0 none, 1..7 arrow kinds) and size.
/// </summary>
public class SkcArrowAttribute
{
    public SkcArrowAttribute(int id, double size)
    {
        ID = id;
        Size = size;
    }

    public int ID { get; }
    public double Size { get; }

    internal static SkcArrowAttribute? Read(SkcTokens t)
    {
        if (t.NextIs("-"))
        {
            t.Double();
            return null;
        }
        return new SkcArrowAttribute(t.Int(), t.Double());
    }

    /// <summary>
    /// An arrow is "id size"; a missing one "- 0".
    /// </summary>
    internal static void Write(SkcFileWriter w, SkcArrowAttribute? a)
    {
        if (a == null)
        {
            w.Add("-").Add(0);
        }
        else
        {
            w.Add(a.ID).Add(a.Size);
        }
    }
}

/// <summary>
/// How a closed shape is filled: SkcSolidColor or SkcGradationColor; no fill is null.
/// </summary>
public abstract class SkcFaceColor
{
    /// <summary>
    /// "-" (none), "S color" or "G id angle x y start end [mid pos]".
    /// </summary>
    internal static SkcFaceColor? Read(SkcTokens t)
    {
        var kind = t.Next();
        switch (kind)
        {
            case "-":
                return null;
            case "S":
                return new SkcSolidColor(t.Color());
            case "G":
                {
                    var g = new SkcGradationColor();
                    g.ID = t.Int();
                    g.Angle = t.Double();
                    g.P0.X = t.Double();
                    g.P0.Y = t.Double();
                    g.SC = t.Color();
                    g.EC = t.Color();
                    if (t.HasMore)
                    {
                        g.Mid = new SkcGradationColor.MidColor() { Color = t.Color(), Pos = t.Double() };
                    }
                    return g;
                }
            default:
                throw new InvalidDataException($"Unknown fill \"{kind}\"");
        }
    }

    internal static void Write(SkcFileWriter w, SkcFaceColor? fc)
    {
        switch (fc)
        {
            case SkcSolidColor s:
                w.Add("S").AddColor(s.Color);
                break;
            case SkcGradationColor g:
                w.Add("G").Add(g.ID).Add(g.Angle).Add(g.P0).AddColor(g.SC).AddColor(g.EC);
                if (g.Mid != null)
                {
                    w.AddColor(g.Mid.Color).Add(g.Mid.Pos);
                }
                break;
            default:
                w.Add("-");
                break;
        }
    }
}

public class SkcSolidColor : SkcFaceColor
{
    public SkcSolidColor(int color)
    {
        Color = color;
    }

    public int Color { get; }
}

/// <summary>
/// A gradation from SC to EC, optionally through Mid. ID 0 is linear (at Angle, degrees), 1 a
/// kind the importer does not take, 2 radial around P0 (0..1 of the shape's box, Y from the top).
/// </summary>
public class SkcGradationColor : SkcFaceColor
{
    public class MidColor
    {
        public int Color { get; set; }
        public double Pos { get; set; }
    }

    public int ID { get; set; }
    public double Angle { get; set; }
    public SkcPoint P0 { get; } = new SkcPoint(0.5, 0.5);
    public int SC { get; set; }
    public int EC { get; set; }
    public MidColor? Mid { get; set; }
}

/// <summary>
/// Font and text settings. FontHeight is in millimetres of the drawing (before the sheet scale);
/// a FontWidthScale of 0 keeps the font's own width.
/// </summary>
public class SkcTextAttribute
{
    [Flags]
    public enum TextFlag
    {
        Bold = 0x0001,
        Italic = 0x0002,
        UnderLine = 0x0004,
        Strike = 0x0008,
        Vertical = 0x0010,
        AlignLeft = 0x0020,
        AlignCenter = 0x0040,
        AlignRight = 0x0080,
        TopAlign = 0x0100,
        BaseLine = 0x0200,
        /// <summary>
        /// The text box has its own size instead of following the text.
        /// </summary>
        PhyFrame = 0x0400,
        Border = 0x0800,
    }

    public int Color { get; set; }
    public double FontHeight { get; set; }
    public double FontWidthScale { get; set; }
    public string FontName { get; set; } = "";
    /// <summary>
    /// Degrees, counter-clockwise.
    /// </summary>
    public double Angle { get; set; }
    public TextFlag Flag { get; set; }

    /// <summary>
    /// "color height widthscale angle flag", then the font name.
    /// </summary>
    internal static SkcTextAttribute Read(SkcFileReader r)
    {
        var t = r.ReadTokens();
        var ta = new SkcTextAttribute()
        {
            Color = t.Color(),
            FontHeight = t.Double(),
            FontWidthScale = t.Double(),
            Angle = t.Double(),
            Flag = (TextFlag)t.Int(),
        };
        ta.FontName = r.ReadString();
        return ta;
    }

    internal void Write(SkcFileWriter w)
    {
        w.AddColor(Color).Add(FontHeight).Add(FontWidthScale).Add(Angle).Add((int)Flag).EndLine();
        w.WriteString(FontName);
    }
}

/// <summary>
/// The settings of a dimension, label or balloon: font, gaps (TextGap text to line, LineGap
/// extension line to the measured point, LineJut dimension line past the extension line, LineDrop
/// extension line past the dimension line) and arrows (StartArrow/EndArrow of a dimension line,
/// Arrow of a leader).
/// </summary>
public class SkcDimensionStyle
{
    public string FontName { get; set; } = "";
    public double FontHeight { get; set; }
    public double TextGap { get; set; }
    public double LineGap { get; set; }
    public double LineJut { get; set; }
    public double LineDrop { get; set; }
    public SkcArrowAttribute StartArrow { get; set; } = new SkcArrowAttribute(0, 3);
    public SkcArrowAttribute EndArrow { get; set; } = new SkcArrowAttribute(0, 3);
    public SkcArrowAttribute Arrow { get; set; } = new SkcArrowAttribute(0, 3);

    /// <summary>
    /// "height textgap linegap linejut linedrop", "start end arrow" (each "id size"), then the
    /// font name.
    /// </summary>
    internal static SkcDimensionStyle Read(SkcFileReader r)
    {
        var t = r.ReadTokens();
        var s = new SkcDimensionStyle()
        {
            FontHeight = t.Double(),
            TextGap = t.Double(),
            LineGap = t.Double(),
            LineJut = t.Double(),
            LineDrop = t.Double(),
        };
        t = r.ReadTokens();
        s.StartArrow = SkcArrowAttribute.Read(t) ?? s.StartArrow;
        s.EndArrow = SkcArrowAttribute.Read(t) ?? s.EndArrow;
        s.Arrow = SkcArrowAttribute.Read(t) ?? s.Arrow;
        s.FontName = r.ReadString();
        return s;
    }

    internal void Write(SkcFileWriter w)
    {
        w.Add(FontHeight).Add(TextGap).Add(LineGap).Add(LineJut).Add(LineDrop).EndLine();
        SkcArrowAttribute.Write(w, StartArrow);
        SkcArrowAttribute.Write(w, EndArrow);
        SkcArrowAttribute.Write(w, Arrow);
        w.EndLine();
        w.WriteString(FontName);
    }
}

/// <summary>
/// A marker's figure and size (Radius, paper mm).
/// </summary>
public class SkcMarkStyle
{
    public enum MarkerCode
    {
        Dot = 0,
        Circle = 1,
        X = 2,
        Square = 3,
        Asterisk = 4,
        Plus = 5,
        Triangle = 6,
    }

    public double Radius { get; set; }
    public MarkerCode Code { get; set; }
}
