/*
 * Reads records of a line-oriented text drawing format and turns each one into a PreCad shape.
 * ReadShape reads a record name line and looks up the parser registered for it in the constructor.
 * Each parser pulls whitespace-separated token lines through ReadTokens and converts points with
 * the shared scale and origin fields, colors with ConvertColor, and style groups with helpers that
 * take a token index and return the index after the tokens they consumed. Groups call ReadShape
 * again for each child, and bitmaps decode Base64 blocks, some of them DEFLATE-compressed. A
 * parser expects the reader to sit just after the name line, and it reads the record's lines in a
 * fixed order.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;
using static PreCad.Shape.Style.Gradient;
using PreCad.Utility;
using System.IO.Compression;
using System.Text;

namespace ExchangeLilliCad;
/// <summary>
/// The protected origin and scale fields start at zero and 1.0, so coordinates pass through
/// unchanged unless they are set before a parse.
/// </summary>
public class LcdReaderBase
{
    /// <summary>
    /// A color value that ConvertColor maps straight to 0xffffff instead of splitting it into
    /// channels.
    /// </summary>
    const int LILLICAD_NULL_COLOR = 0x1000000;

    /// <summary>
    /// Added after scaling in ConvertPoint, never in ConvertLength. For example, x = 10 with scale
    /// 2 and origin 5 gives 25.
    /// </summary>
    protected double mOriginX;
    protected double mOriginY;
    protected IPluginHost? mHost;
    /// <summary>
    /// Multiplies both point coordinates and lengths, so a circle's center and radius scale
    /// together.
    /// </summary>
    protected double mScale = 1.0;

    /// <summary>
    /// Keys must match the whole name line exactly, case included. A name with no entry makes
    /// ReadShape return null.
    /// </summary>
    private readonly Dictionary<string, Func<StreamReader, CadShape?>> mShapeParseerMap;

    public LcdReaderBase(IPluginHost host)
    {
        mHost = host;
        mShapeParseerMap = new()
        {
            { "LINE", ParseLine },
            { "POLYGON", ParsePolygon },
            { "SPLINE",  ParseSpline },
            { "SPLINELOOP",  ParseSplineLoop },
            { "TEXT",  ParseText },
            { "RECT", ParseRect },
            { "CIRCLE",  ParseCircle },
            { "ELLIPSE",  ParseEllipse },
            { "ARC",  ParseArc },
            { "MARK", ParseMark },
            { "SIZE", ParseSize },
            { "RADIUS", ParseRadius },
            { "DIAMETER", ParseDiameter },
            { "ANGLE", ParseAngle },
            { "LABEL", ParseLabel },
            { "BALLOON", ParseBalloon },
            { "GROUP", ParseGroup },
            { "BITMAP", ParseBitmap },
        };
    }



    /// <summary>
    /// Only the very next character is checked. A '#' after leading whitespace does not count, and
    /// one call skips at most one line.
    /// </summary>
    public void RemoveComment(StreamReader sr)
    {
        if (sr.Peek() == '#')
        {
            sr.ReadLine();
        }
    }

    /// <summary>
    /// ReadLine already skips blank lines and throws at end of stream. RemoveEmptyEntries means
    /// runs of spaces or tabs never produce empty tokens, so every token has at least one
    /// character.
    /// </summary>
    public string[] ReadTokens(StreamReader sr)
    {
        var line = ReadLine(sr);
        var tokens = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        return tokens;
    }

    /// <summary>
    /// The file stores red in the low byte, green in the next and blue in the third. For example,
    /// 0x0000FF gives r = 255, g = 0, b = 0. Any bits above the third byte are masked away.
    /// </summary>
    public int ConvertColor(int c)
    {
        if (c == LILLICAD_NULL_COLOR)
        {
            return 0xffffff;
        }
        var r = (c >> 0) & 0xff;
        var g = (c >> 8) & 0xff;
        var b = (c >> 16) & 0xff;
        return ColorHelper.Rgb(r, g, b);
    }

    public CadMath2D.CadPoint ConvertPoint(double x, double y)
    {
        var xx = x * mScale + mOriginX;
        var yy = y * mScale + mOriginY;
        return new CadMath2D.CadPoint(xx, yy);
    }

    public double ConvertLength(double x)
    {
        return x * mScale;
    }

    /// <summary>
    /// Bit 0x80 of the style marks a construction line. The whole value, bit included, also goes to
    /// GetLineType, so a style such as 0x81 falls outside the pattern table and resolves to the
    /// solid line type.
    /// </summary>
    public void SetLineAttribute(CadShape shape, int ls, int lc, float lw)
    {
        int c = ConvertColor(lc);
        int flag = 0;
        if ((ls & 0x80) != 0)
        {
            flag = ShapeStyle.STYLE_LINETYPE_CONSTRUCTION;
        }
        shape.SetLineColor(c);
        shape.SetLineWidth(lw);
        shape.SetLineType(GetLineType(ls).Name);
        shape.SetLineFlag(flag);
    }

    /// <summary>
    /// Any nonzero arrow type becomes 1 and zero stays 0. Sizes are stored as read, without
    /// ConvertLength.
    /// </summary>
    void SetArrows(CadShape shape, int startArrowType, float startArrowSize, int endArrowType, float endArrowSize)
    {
        shape.SetAttribute(ShapeAttribute.ATTR_STARTARROW_STYLE_TYPE_INT, startArrowType == 0 ? 0 : 1);
        shape.SetAttribute(ShapeAttribute.ATTR_STARTARROW_STYLE_SIZE_FLOAT, startArrowSize);
        shape.SetAttribute(ShapeAttribute.ATTR_ENDARROW_STYLE_TYPE_INT, endArrowType == 0 ? 0 : 1);
        shape.SetAttribute(ShapeAttribute.ATTR_ENDARROW_STYLE_SIZE_FLOAT, endArrowSize);
    }

    /// <summary>
    /// Sets only the start arrow. Dimension, leader and balloon records use it because they carry a
    /// single arrow pair.
    /// </summary>
    void SetStartArrow(CadShape shape, int startArrowType, float startArrowSize)
    {
        shape.SetAttribute(ShapeAttribute.ATTR_STARTARROW_STYLE_TYPE_INT, startArrowType == 0 ? 0 : 1);
        shape.SetAttribute(ShapeAttribute.ATTR_STARTARROW_STYLE_SIZE_FLOAT, startArrowSize);
    }

    int ConvertColor(string[] tokens, int pos)
    {
        int c = ConvertInt(tokens, pos);
        return ConvertColor(c);
    }

    /// <summary>
    /// int.Parse throws on a missing or non-numeric token instead of returning a default, so a
    /// malformed record aborts the whole read.
    /// </summary>
    protected int ConvertInt(string[] tokens, int pos)
    {
        return int.Parse(tokens[pos]);
    }
    /// <summary>
    /// double.Parse uses the current culture, so which decimal separator it accepts depends on the
    /// system settings.
    /// </summary>
    protected double ConvertDouble(string[] tokens, int pos)
    {
        return double.Parse(tokens[pos]);
    }

    /// <summary>
    /// Applies scale only, with no origin, as suits radii, widths and offsets.
    /// </summary>
    double ConvertLength(string[] tokens, int pos)
    {
        double x = double.Parse(tokens[pos]);
        return ConvertLength(x);
    }

    /// <summary>
    /// The token holds radians. It is converted to degrees and then passed through
    /// NormalizeAngle360.
    /// </summary>
    double ConvertAngle(string[] tokens, int pos)
    {
        double rad = double.Parse(tokens[pos]);
        double deg = CadMath.RadToDeg(rad);
        return CadMath.NormalizeAngle360(deg);
    }

    float ConvertFloat(string[] tokens, int pos)
    {
        return float.Parse(tokens[pos]);
    }

    /// <summary>
    /// Takes x from tokens[pos] and y from tokens[pos + 1], so a point occupies two token slots.
    /// </summary>
    CadPoint ConvertPoint(string[] tokens, int pos)
    {
        double x = ConvertDouble(tokens, pos);
        double y = ConvertDouble(tokens, pos + 1);
        return ConvertPoint(x, y);
    }

    /// <summary>
    /// The four spacing values of a dimension record, in file order. The parsers copy them into
    /// style properties with different names; for example, Linedrop becomes ExtensionLineOvershoot.
    /// </summary>
    class SizeStyle
    {
        public float Linegap;
        public float Linejut;
        public float Linedrop;
        public float Textgap;
    }

    (SizeStyle, int) ConvertSizeStyle(string[] tokens, int pos)
    {
        // Reads four floats in a fixed order and returns the index after them. For example, pos 1
        // gives back 5.
        var size_style = new SizeStyle();
        size_style.Linegap = ConvertFloat(tokens, pos++);
        size_style.Linejut = ConvertFloat(tokens, pos++);
        size_style.Linedrop = ConvertFloat(tokens, pos++);
        size_style.Textgap = ConvertFloat(tokens, pos++);

        return (size_style, pos);
    }

    /// <summary>
    /// Reads style, color and width from three consecutive tokens and returns pos + 3, so the
    /// caller can continue with the fill field.
    /// </summary>
    int SetLineStyle(CadShape shape, string[] tokens, int pos)
    {
        var lt = ConvertInt(tokens, pos++);
        var lc = ConvertInt(tokens, pos++);
        var lw = ConvertFloat(tokens, pos++);

        SetLineAttribute(shape, lt, lc, lw);
        return pos;
    }

    /// <summary>
    /// The fill field is either a single integer color or a token starting with G or g whose second
    /// character selects a gradient kind. Kind 1 takes an angle, kind 2 an angle and two radial
    /// values, and kind 3 two radial values. A color-count token follows, then the colors. The
    /// return value is the index after all consumed tokens.
    /// </summary>
    int SetFaceColor(CadShape shape, string[] tokens, int pos)
    {
        if (tokens[pos][0] == 'G' || tokens[pos][0] == 'g')
        {
            double angle = 0.0;
            double radialX = 0.5;
            double radialY = 0.5;

            // The post-increment moves past the G token itself before the kind-specific numbers
            // are read.
            var cc = tokens[pos++][1];
            switch (cc)
            {
                case '1':
                    angle = ConvertDouble(tokens, pos++);
                    break;
                case '2':
                    angle = ConvertDouble(tokens, pos++);
                    radialX = ConvertDouble(tokens, pos++);
                    radialY = ConvertDouble(tokens, pos++);
                    break;
                case '3':
                    radialX = ConvertDouble(tokens, pos++);
                    radialY = ConvertDouble(tokens, pos++);
                    break;
                default:
                    // Any kind other than 1, 2 or 3 stops the whole read with FileFormatException.
                    throw new FileFormatException("Gradient color format error");
            };

            int clr1 = 0;
            int clr2 = 0;
            // Only a count of exactly 2 takes the short form of two colors.
            if (ConvertInt(tokens, pos++) == 2)
            {
                clr1 = ConvertInt(tokens, pos++);
                clr2 = ConvertInt(tokens, pos++);
            }
            else
            {
                // The other form reads two more values after the colors so that pos ends past
                // them.
                clr1 = ConvertInt(tokens, pos++);
                clr2 = ConvertInt(tokens, pos++);
                var z = ConvertInt(tokens, pos++);
                var collage = ConvertFloat(tokens, pos++);
            }

            // Kind 1 becomes a two-stop linear gradient whose angle is converted from radians to
            // degrees. Kind 3 becomes a two-stop radial gradient at radialX, radialY.
            switch (cc)
            {
                case '1':
                    {
                        LinearGradient linearf = new LinearGradient(
                            new List<GradientStop>() { new GradientStop(0.0f, clr1), new GradientStop(1.0f, clr2) },
                            (float)CadMath.RadToDeg(angle));
                        shape.SetAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, linearf);
                        break;
                    }
                case '3':
                    {
                        var cntr = new RadialGradient(new List<GradientStop>() { new GradientStop(0.0f, clr1), new GradientStop(1.0f, clr2) },
                            (float)radialX, (float)radialY);
                        shape.SetAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, cntr);
                        break;
                    }
            }
            return pos;
        }

        // A plain fill is one integer, converted through ConvertColor and wrapped in FillSolid.
        var clr = ConvertInt(tokens, pos++);
        FillSolid solid = new FillSolid(ConvertColor(clr));
        shape.SetAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, solid);
        return pos;
    }

    /// <summary>
    /// Reads four tokens in the order start type, start size, end type, end size, and returns pos +
    /// 4.
    /// </summary>
    int SetArrowStyle(CadShape shape, string[] tokens, int pos)
    {
        int startArrowType = ConvertInt(tokens, pos++);
        float startArrowSize = ConvertFloat(tokens, pos++);
        int endArrowType = ConvertInt(tokens, pos++);
        float endArrowSize = ConvertFloat(tokens, pos++);

        SetArrows(shape, startArrowType, startArrowSize, endArrowType, endArrowSize);
        return pos;
    }

    int SetStartArrowStyle(CadShape shape, string[] tokens, int pos)
    {
        int startArrowType = ConvertInt(tokens, pos++);
        float startArrowSize = ConvertFloat(tokens, pos++);
        SetStartArrow(shape, startArrowType, startArrowSize);
        return pos;
    }

    private static readonly float[][] mDotPattern = new float[][] {
        new float[] { 0.0f },
        new float[] { 1.25f, 1.25f },
        new float[] { 2.5f, 2.5f },
        new float[] { 3.75f, 1.25f },
        new float[] { 3.75f, 1.25f, 1.25f, 1.25f },
        new float[] { 6.25f, 2.5f, 2.5f, 2.5f },
        new float[] { 3.25f, 1.25f, 1.25f, 1.25f, 1.25f, 1.25f },
        new float[] { 8.0f, 2.5f, 1.25f, 2.5f, 1.25f, 2.5f },
        new float[] { 0.625f, 1.875f },
        new float[] { 0.0f },
    };

    /// <summary>
    /// A style number below the table length selects a pattern that is handed to GetNearLineType.
    /// Any larger value returns LineTypeSolid; for example, 0x81 with the construction bit set is
    /// 129.
    /// </summary>
    public LineType GetLineType(int t)
    {
        if (t < mDotPattern.Length)
        {
            return LineTypeManager.GetNearLineType(mDotPattern[t]);
        }
        else
        {
            return LineTypeManager.LineTypeSolid;
        }
    }

    /// <summary>
    /// Trims each line and skips empty ones, so callers never see null or blank text. Running out
    /// of lines throws FileFormatException.
    /// </summary>
    protected string ReadLine(StreamReader sr)
    {
        while (!sr.EndOfStream)
        {
            string? line = sr.ReadLine();
            line = line?.Trim();
            if (!string.IsNullOrEmpty(line))
            {
                return line;
            }
        }
        throw new FileFormatException("Unexpectedly reached the end of the file");
    }

    /// <summary>
    /// Reads one character and discards it, then returns the rest of the line untrimmed. Unlike
    /// ReadLine, it does not skip blank lines.
    /// </summary>
    protected string ReadSingleString(StreamReader sr)
    {
        int c = sr.Read();
        if (c >= 0)
        {
            string? line = sr.ReadLine();
            if (line != null)
            {
                return line;
            }
        }
        throw new FileFormatException("Unexpectedly reached the end of the file");
    }

    /// <summary>
    /// A count line comes first, then that many lines, each read through ReadSingleString and
    /// joined with "\n" with no trailing newline. For example, a count of 2 with lines "xAB" and
    /// "xCD" gives "AB\nCD". A count of 0 or less reads no further lines and returns "".
    /// </summary>
    protected string ReadString(StreamReader sr)
    {
        string s = "";

        var tokens = ReadTokens(sr);
        var lines = ConvertInt(tokens, 0);
        if (lines <= 0)
        {
            return "";
        }
        for (int i = 0; i < lines - 1; i++)
        {
            s += ReadSingleString(sr) + "\n";
        }
        s += ReadSingleString(sr);
        return s;
    }

    /// <summary>
    /// The name line is not trimmed, so surrounding spaces prevent a match. On an unknown name or
    /// at end of stream it returns null, and the record's following lines are left for the caller
    /// to read.
    /// </summary>
    public CadShape? ReadShape(StreamReader sr)
    {
        var name = sr.ReadLine();
        if (name != null && mShapeParseerMap.ContainsKey(name))
        {
            return mShapeParseerMap[name].Invoke(sr);
        }
        return null;
    }



    /// <summary>
    /// A single token line: x0 y0 x1 y1 at 0 to 3, line style at 4 to 6, and arrows at 7 to 10.
    /// </summary>
    private CadShape? ParseLine(StreamReader sr)
    {
        var shape = new PreCad.Shape.LineShape();
        var tokens = ReadTokens(sr);
        shape.P0 = ConvertPoint(tokens, 0);
        shape.P1 = ConvertPoint(tokens, 2);
        SetLineStyle(shape, tokens, 4);
        SetArrowStyle(shape, tokens, 7);
        return shape;
    }

    /// <summary>
    /// The length token is used as read, without ConvertLength. For example, l = 1 gives a marker
    /// size of about 2.83. Every marker is flagged as construction.
    /// </summary>
    private CadShape ParseMark(StreamReader sr)
    {
        var shape = new MarkerShape();
        var tokens = ReadTokens(sr);
        shape.P0 = ConvertPoint(tokens, 0);
        float l = ConvertFloat(tokens, 2);
        shape.MarkerStyle.Size = l * 2.0f * (float)Math.Sqrt(2);
        shape.LineStyle.IsConstruction = true;
        return shape;
    }

    /// <summary>
    /// The header line holds the line style at 0 to 2 and a variable-length fill from 3, followed
    /// by a flags token. Then come a point-count line and one line per point.
    /// </summary>
    private CadShape? ParsePolygon(StreamReader sr)
    {
        var shape = new PolylineShape();
        var tokens = ReadTokens(sr);
        SetLineStyle(shape, tokens, 0);

        int pos = SetFaceColor(shape, tokens, 3);
        if (pos < 0)
        {
            return null;
        }
        var lt = ConvertInt(tokens, pos);
        // Only bit 0 of the flags decides closure; for example, 3 gives a closed polyline and 2 an
        // open one.
        shape.IsClosed = (lt & 0x01) != 0;
        SetArrowStyle(shape, tokens, pos);

        tokens = ReadTokens(sr);
        // A count of zero or less adds no points and reads no further lines.
        var n = ConvertInt(tokens, 0);
        for (int i = 0; i < n; i++)
        {
            tokens = ReadTokens(sr);
            shape.AddPoint(ConvertPoint(tokens, 0));
        }
        return shape;
    }

    /// <summary>
    /// The header holds the line style at 0 to 2 and arrows at 3 to 6, with no fill. A point count
    /// line and one line per point follow.
    /// </summary>
    private CadShape? ParseSpline(StreamReader sr)
    {
        var shape = new PreCad.Shape.SplineShape();
        var tokens = ReadTokens(sr);
        SetLineStyle(shape, tokens, 0);
        SetArrowStyle(shape, tokens, 3);

        tokens = ReadTokens(sr);
        var n = ConvertInt(tokens, 0);
        for (int i = 0; i < n; i++)
        {
            tokens = ReadTokens(sr);
            shape.AddPoint(ConvertPoint(tokens, 0));
        }
        return shape;
    }

    /* 例
        1 SPLINELOOP 1 4 0.50
        1 00ff00ff
        7
        -10.15  88.56
        -89.44  13.12
        -63.07  -56.07
        32.66  -34.28
        95.56  47.05
        73.16  32.29
        20.22  1.23
    */
    private CadShape? ParseSplineLoop(StreamReader sr)
    {
        // A closed spline with a fill and no arrows. The point list follows the same
        // count-then-lines layout as an open spline.
        var shape = new PreCad.Shape.SplineShape() { IsClosed = true };
        var tokens = ReadTokens(sr);
        SetLineStyle(shape, tokens, 0);
        if (SetFaceColor(shape, tokens, 3) < 0)
        {
            return null;
        }

        tokens = ReadTokens(sr);
        var n = ConvertInt(tokens, 0);
        for (int i = 0; i < n; i++)
        {
            tokens = ReadTokens(sr);
            shape.AddPoint(ConvertPoint(tokens, 0));
        }
        return shape;
    }

    /* 例
        RECT 1 2 0.50
        FFFFA0 2
        80 -80 110 110
    */
    private CadShape ParseRect(StreamReader sr)
    {
        // One token line holds x y w h, the line style at 4 to 6 and the fill from 7. The corner
        // goes through origin and scale, while w and h are only scaled. With scale 1 and origin 0,
        // the values 80 -80 110 110 give corners (80,-80), (190,-80), (190,30) and (80,30).
        var shape = new PreCad.Shape.PolylineShape();
        var tokens = ReadTokens(sr);
        double x = ConvertPoint(tokens, 0).X;
        double y = ConvertPoint(tokens, 0).Y;
        double w = ConvertLength(tokens, 2);
        double h = ConvertLength(tokens, 3);
        shape.IsClosed = true;
        shape.AddPoint(new CadPoint(x, y));
        shape.AddPoint(new CadPoint(x + w, y));
        shape.AddPoint(new CadPoint(x + w, y + h));
        shape.AddPoint(new CadPoint(x, y + h));
        SetLineStyle(shape, tokens, 4);
        SetFaceColor(shape, tokens, 7);

        return shape;
    }

    //CIRCLE 1 2 0.50
    //FF0080FF 2 1
    //270 -10 32
    private CadShape ParseCircle(StreamReader sr)
    {
        // The center is at 0 and 1 and the radius at 2, which is scaled only. The line style is at
        // 3 to 5 and the fill at 6.
        var shape = new PreCad.Shape.CircleShape();
        var tokens = ReadTokens(sr);
        shape.P0 = ConvertPoint(tokens, 0);
        shape.Radius = ConvertLength(tokens, 2);
        SetLineStyle(shape, tokens, 3);
        SetFaceColor(shape, tokens, 6);
        return shape;
    }

    //ELLIPSE 1 2 0.5
    //FF5959ff 0 1
    //-84.1661 81.1359 4.38933 0
    private CadShape ParseEllipse(StreamReader sr)
    {
        // a goes to Radius and b / a to Flatness; for example, a = 4 and b = 2 give Radius 4 and
        // Flatness 0.5. When a is about 0, dividing is avoided and a line is built instead.
        CadShape shape;
        var tokens = ReadTokens(sr);
        var p = ConvertPoint(tokens, 0);
        var a = ConvertLength(tokens, 2);
        var b = ConvertLength(tokens, 3);
        if (CadMath.FloatEQ(a, 0))
        {
            var line = new PreCad.Shape.LineShape();
            // The line runs from (x, y - b) to (x, y + b), so its length is 2b.
            line.P0.Set(p.X, p.Y - b);
            line.P1.Set(p.X, p.Y + b);
            shape = line;
        }
        else
        {
            shape = new PreCad.Shape.CircleShape()
            {
                P0 = p,
                Flatness = b / a,
                Radius = a,
            };
        }
        SetLineStyle(shape, tokens, 4);
        SetFaceColor(shape, tokens, 7);
        return shape;
    }

    //ARC 1 4 0.5
    //8b0000ff 2 0
    //-95 -69 12 -115 -90
    private CadShape ParseArc(StreamReader sr)
    {
        // The two angles are read in radians and converted to degrees. The sweep is the end minus
        // the start, wrapped to a positive value: a start of 350 and an end of 10 give -340 + 360
        // = 20.
        var shape = new PreCad.Shape.ArcShape();
        var tokens = ReadTokens(sr);
        ((PreCad.Shape.CircleShape)shape).P0 = ConvertPoint(tokens, 0);
        ((PreCad.Shape.CircleShape)shape).Radius = ConvertLength(tokens, 2);
        double t0 = ConvertAngle(tokens, 3);
        double t1 = ConvertAngle(tokens, 4);
        double t = t1 - t0;
        if (t < 0)
        {
            t += 360;
        }
        shape.StartAngle = t0;
        shape.SweepAngle = t;
        SetLineStyle(shape, tokens, 5);
        // The fill has a variable length, so the arrows start at whatever index SetFaceColor
        // returns.
        var pos = SetFaceColor(shape, tokens, 8);
        SetArrowStyle(shape, tokens, pos);
        return shape;
    }

    /// <summary>
    /// Tokens 0 to 9 hold the point, the absolute box width and height, the font height and width,
    /// the angle, the bold and italic values, and the text color. Only when there are more than 10
    /// tokens are a line style and, if tokens remain, a fill read.
    /// </summary>
    private CadShape ParseText(StreamReader sr)
    {
        var shape = new PreCad.Shape.TextShape();
        var tokens = ReadTokens(sr);
        shape.P0 = ConvertPoint(tokens, 0);
        shape.Width = Math.Abs(ConvertLength(tokens, 2));
        shape.Height = Math.Abs(ConvertLength(tokens, 3));
        float hgt = (float)ConvertLength(tokens, 4);
        float w = (float)ConvertLength(tokens, 5);
        // A nonzero width gives a scale of width over height; for example, height 4 and width 2
        // give 0.5. A width of zero keeps the default scale.
        if (!CadMath.FloatEQ(w, 0))
        {
            shape.TextStyle.FontWidthScale = (float)(w / hgt);
        }
        shape.TextStyle.FontHeight = (float)hgt;
        shape.Angle = ConvertAngle(tokens, 6);
        int bld = ConvertInt(tokens, 7);
        int ital = ConvertInt(tokens, 8);
        shape.TextStyle.Color = ConvertColor(tokens, 9);
        if (tokens.Length > 10)
        {
            var pos = SetLineStyle(shape, tokens, 10);
            if (tokens.Length > pos)
            {
                SetFaceColor(shape, tokens, pos);
            }
        }
        // The font name line comes before the text block, and the order cannot change because both
        // are read from the stream in sequence.
        string fname = ReadSingleString(sr);
        shape.TextStyle.FontName = fname;
        shape.Text = ReadString(sr);
        return shape;
    }

    private CadShape ParseSize(StreamReader sr)
    {
        // Tokens 0 to 9 hold five points. The dimension line runs from pts[2] to pts[3], pts[0]
        // and pts[1] are the far ends of the extension lines, and pts[4] positions the text.
        var shape = new PreCad.Shape.DimensionShape();
        var tokens = ReadTokens(sr);
        var pts = new CadPoint[5];
        for (int i = 0; i < 5; i++)
        {
            pts[i] = ConvertPoint(tokens, i * 2);
        }

        shape.P0 = pts[2];
        shape.P1 = pts[3];
        // Direction is the unit vector of P1 - P0, turned by Rotate90.
        var n = shape.P1 - shape.P0;
        n.Unit();
        n.Rotate90();
        shape.Direction = n;
        var ext_len = new double[2];
        for (int i = 0; i < 2; i++)
        {
            // Each extension length is the distance from pts[i] to pts[i + 2], signed by which
            // side of Direction it lies on. For example, a point 5 units away on the opposite side
            // gives -5.
            var p = pts[i] - pts[i + 2];
            ext_len[i] = Math.Sign(CadPoint.Dot(p, n)) * p.Hypot();
        }
        shape.ExtensionLine0 = ext_len[0];
        shape.ExtensionLine1 = ext_len[1];

        // TextPosition is the projection of pts[4] onto P0 to P1 as a fraction of its length. P0 =
        // (0,0), P1 = (10,0) and pts[4] = (4,3) give 40 / 100 = 0.4. A zero-length line leaves the
        // default.
        var p01 = pts[3] - pts[2];
        var p02 = pts[4] - pts[2];
        var r = p01.Hypot();
        if (!CadMath.FloatEQ(r, 0))
        {
            var t = CadPoint.Dot(p01, p02) / (r * r);
            shape.TextPosition = (float)t;
        }
        // After the line style come a flag token, the text color and then the fill.
        var pos = SetLineStyle(shape, tokens, 10);
        var flag = ConvertInt(tokens, pos++);
        int clr = ConvertColor(tokens, pos++);
        shape.TextStyle.Color = clr;
        SetFaceColor(shape, tokens, pos);

        // The next lines are the font name, then the font height, four spacing values and the
        // start arrow, then the text block. The height is read with ConvertFloat, so it is not
        // scaled.
        var fname = ReadSingleString(sr);
        shape.TextStyle.FontName = fname;
        tokens = ReadTokens(sr);
        float hgt = ConvertFloat(tokens, 0);
        shape.TextStyle.FontHeight = hgt;
        var (size_style, pos1) = ConvertSizeStyle(tokens, 1);
        var dimstyle = shape.GetDimensionStyle();
        dimstyle.ExtensionLineOffset = size_style.Linegap;
        dimstyle.ExtensionLineOvershoot = size_style.Linedrop;
        dimstyle.DimensionLineExtension = size_style.Linejut;
        dimstyle.TextOffset = size_style.Textgap;
        SetStartArrowStyle(shape, tokens, pos1);
        var text = ReadString(sr);
        shape.Text = text;
        // Bit 0 set turns automatic dimension text off; for example, a flag of 1 gives false and 0
        // gives true.
        shape.EnableAutoDimension = (flag & 0x01) == 0;

        return shape;
    }

    private CadShape ParseRadius(StreamReader sr)
    {
        // The angle token is passed to Pole as read, without ConvertAngle, to place P1 at distance
        // r from the center.
        var shape = new PreCad.Shape.RadiusShape();
        var tokens = ReadTokens(sr);
        shape.P0 = ConvertPoint(tokens, 0);
        double r = ConvertLength(tokens, 2);
        double t = ConvertDouble(tokens, 3);
        shape.P1 = CadPoint.Pole(shape.P0, r, 1, t);

        double tp = ConvertLength(tokens, 4);
        // The text offset is stored as a fraction of the radius; for example, r = 10 and tp = 5
        // give 0.5.
        shape.TextPosition = (float)(tp / r);
        var pos = SetLineStyle(shape, tokens, 5);
        var flag = ConvertInt(tokens, pos++);
        int clr = ConvertColor(tokens, pos++);
        shape.TextStyle.Color = clr;
        SetFaceColor(shape, tokens, pos);
        var fname = ReadSingleString(sr);
        shape.TextStyle.FontName = fname;
        tokens = ReadTokens(sr);
        float hgt = ConvertFloat(tokens, 0);
        shape.TextStyle.FontHeight = hgt;
        var (size_style, pos1) = ConvertSizeStyle(tokens, 1);
        var radstyle = shape.GetRadiusStyle();
        radstyle.DimensionLineExtension = size_style.Linejut;
        radstyle.TextOffset = size_style.Textgap;
        SetStartArrowStyle(shape, tokens, pos1);
        var text = ReadString(sr);
        shape.Text = text;
        shape.EnableAutoDimension = (flag & 0x01) == 0;

        return shape;
    }

    private CadShape ParseDiameter(StreamReader sr)
    {
        var shape = new PreCad.Shape.DiameterShape();
        var tokens = ReadTokens(sr);
        var p = ConvertPoint(tokens, 0);
        double r = ConvertLength(tokens, 2);
        double t0 = ConvertDouble(tokens, 3);
        // The two ends lie on opposite sides of the center at t0 and t0 + π, so P0 to P1 spans the
        // diameter.
        shape.P0 = CadPoint.Pole(p, r, 1, t0);
        shape.P1 = CadPoint.Pole(p, r, 1, t0 + Math.PI);

        double d = ConvertLength(tokens, 4);
        // For example, with r = 10, d = 0 gives 0.5, d = 10 gives 0 and d = -10 gives 1.
        shape.TextPosition = (float)((r - d) / (2.0 * r));
        var pos = SetLineStyle(shape, tokens, 5);
        int flag = ConvertInt(tokens, pos++);
        int clr = ConvertColor(tokens, pos++);
        shape.TextStyle.Color = clr;
        SetFaceColor(shape, tokens, pos);
        var fname = ReadSingleString(sr);
        shape.TextStyle.FontName = fname;
        tokens = ReadTokens(sr);
        float hgt = ConvertFloat(tokens, 0);
        shape.TextStyle.FontHeight = hgt;
        var (size_style, pos1) = ConvertSizeStyle(tokens, 1);
        var dimstyle = shape.GetDiameterStyle();
        dimstyle.DimensionLineExtension = size_style.Linejut;
        dimstyle.TextOffset = size_style.Textgap;
        SetStartArrowStyle(shape, tokens, pos1);
        var text = ReadString(sr);
        shape.Text = text;
        shape.EnableAutoDimension = (flag & 0x01) == 0;

        return shape;
    }

    private CadShape ParseAngle(StreamReader sr)
    {
        // The start and end angles and the sweep follow the same rule as arcs. Token 5 is the text
        // angle, and the line style starts at 6.
        var shape = new PreCad.Shape.AngleShape();
        var tokens = ReadTokens(sr);
        shape.P0 = ConvertPoint(tokens, 0);
        shape.Radius = ConvertLength(tokens, 2);
        double t0 = ConvertAngle(tokens, 3);
        double t1 = ConvertAngle(tokens, 4);
        double t = t1 - t0;
        if (t < 0)
        {
            t += 360;
        }
        shape.StartAngle = t0;
        shape.SweepAngle = t;
        double tt = ConvertAngle(tokens, 5);
        // The text angle becomes a fraction of the sweep. For example, t0 = 300 and t1 = 30 give a
        // sweep of 90, and tt = 15 is first raised to 375, giving 75 / 90 ≈ 0.83. A zero sweep
        // leaves TextPosition unchanged.
        if (!CadMath.FloatEQ(t, 0))
        {
            if (t0 > tt)
            {
                tt += 360;
            }
            shape.TextPosition = (float)((tt - t0) / t);
        }
        var pos = SetLineStyle(shape, tokens, 6);
        var flag = ConvertInt(tokens, pos++);
        int clr = ConvertColor(tokens, pos++);
        shape.TextStyle.Color = clr;
        SetFaceColor(shape, tokens, pos);
        var fname = ReadSingleString(sr);
        shape.TextStyle.FontName = fname;
        tokens = ReadTokens(sr);
        float hgt = ConvertFloat(tokens, 0);
        shape.TextStyle.FontHeight = hgt;
        var (size_style, pos1) = ConvertSizeStyle(tokens, 1);
        var anglstyle = shape.GetAngleStyle();
        anglstyle.DimensionLineExtension = size_style.Linejut;
        anglstyle.TextOffset = size_style.Textgap;
        SetStartArrowStyle(shape, tokens, pos1);
        var text = ReadString(sr);
        shape.Text = text;
        shape.EnableAutoDimension = (flag & 0x01) == 0;

        return shape;
    }

    /* 例
        LABEL 1 1 0.5
        80FF0000 0
        2 2.5 4.30 80FF0000
        -19.7244 95.1055 0.669239
        -18.7352 81.3718
    */
    private CadShape ParseLabel(StreamReader sr)
    {
        // The first line holds the line style, start arrow and fill, which are read in sequence
        // through the returned indexes. Then come the text block, a font-name block, a line of
        // height, style, offset and color, and the point list.
        var shape = new PreCad.Shape.LeaderShape();
        var tokens = ReadTokens(sr);
        var pos = SetLineStyle(shape, tokens, 0);
        pos = SetStartArrowStyle(shape, tokens, pos);
        SetFaceColor(shape, tokens, pos);

        //次の行は、テキストが２行あれば
        // Line text
        // Moji text

        shape.Text = ReadString(sr);

        //	fname:テキストのフォント名
        var fname = ReadString(sr);
        shape.TextStyle.FontName = fname;

        //	chh:文字高さ
        //-	fg :フォントの幅スケール、タテ：ヨコ係数(通常 1.0)
        //-	st:文字スタイル。2;背景付き３；下線、４：取消し線
        //-	alng:文字列と帯線との間隔
        //-	cr:文字色
        tokens = ReadTokens(sr);
        shape.TextStyle.FontHeight = (float)ConvertLength(tokens, 0);
        var st = ConvertInt(tokens, 1);
        shape.LeaderStyle.TextOffset = (float)ConvertLength(tokens, 2);
        shape.TextStyle.Color = ConvertColor(tokens, 3);
        tokens = ReadTokens(sr);
        var n = ConvertInt(tokens, 0);
        for (int i = 0; i < n; i++)
        {
            tokens = ReadTokens(sr);
            // Points are appended in file order to the Points list of the shape.
            shape.Points.Add(ConvertPoint(tokens, 0));
        }
        return shape;
    }

    /* 例
        1 BALLOON 1 0 0.50
        FFC04000 0 360.00
        0 0 0 18
        100.58 -86.95
        101.52 -86.95
    */
    //1nbr	: 点群の数
    //1	arrowstyle	: 矢印の種類
    //1	arrowsize	: 矢印の大きさ
    //1	3:line_color: 線、矢印の色
    //1	2 fillcolor: 図形の塗りつぶしの色(G1234変更したかどうか)
    //1	ymin	: 指定されたとき、バルーンの半径がこす値を許さない。
    //1	ymax	: バルーンの半径がこす値を許さない。
    //a	: autosize on/off = on
    //1	直下の文字列の行数
    //1	流れ方向
    //2	風船のパラメーター
    //1	fname : フォント名
    //1	chh:文字高さ
    //1	fg:フォントの幅スケール、タテ：ヨコ係数(通常 1.0)
    //1	st:文字スタイル。2;背景付き３；
    //1	cr:文字色
    CadShape ParseBalloon(StreamReader sr)
    {
        // The layout is like a leader's, with an extra line holding a minimum and a maximum radius
        // after the style line. The radius is then computed from the measured text size.
        var shape = new PreCad.Shape.BalloonShape();
        var tokens = ReadTokens(sr);
        var pos = SetLineStyle(shape, tokens, 0);
        pos = SetStartArrowStyle(shape, tokens, pos);
        SetFaceColor(shape, tokens, pos);
        //	ymin, ymax : 円の半径の最小、最大値
        tokens = ReadTokens(sr);
        float ymin = (float)ConvertLength(tokens, 0);
        float ymax = (float)ConvertLength(tokens, 1);
        // The text block and the font-name block are both count-prefixed and read with ReadString.
        shape.Text = ReadString(sr);
        //	fname:テキストのフォント名
        var fname = ReadString(sr);
        shape.TextStyle.FontName = fname;

        //	chh:文字高さ
        //-	fg :フォントの幅スケール、タテ：ヨコ係数(通常 1.0)
        //-	st:文字スタイル。2;背景付き３；下線、４：取消し線
        //-	cr:文字色
        tokens = ReadTokens(sr);
        shape.TextStyle.FontHeight = (float)ConvertLength(tokens, 0);
        var st = ConvertInt(tokens, 1);
        shape.TextStyle.Color = ConvertColor(tokens, 2);
        tokens = ReadTokens(sr);
        var n = ConvertInt(tokens, 0);
        for (int i = 0; i < n; i++)
        {
            tokens = ReadTokens(sr);
            shape.Points.Add(ConvertPoint(tokens, 0));
        }
        // The temporary text shape is only measured to size the balloon and is not part of the
        // result. Measuring needs the host's DrawContext.
        var tt = new TextShape();
        tt.TextStyle.Set(shape.TextStyle);
        tt.Text = shape.Text;
        tt.InitSize(mHost.DrawContext);
        // The radius is 1 plus half the text box diagonal, limited by any nonzero minimum or
        // maximum. For example, a 6 by 8 text gives 1 + 10 / 2 = 6, and a maximum of 5 lowers that
        // to 5.
        float r = 1.0f + (float)Math.Sqrt((tt.Width * tt.Width) + (tt.Height * tt.Height)) / 2.0f;
        if (ymin != 0 && r < ymin) r = ymin;
        if (ymax != 0 && r > ymax) r = ymax;
        shape.BalloonStyle.Radius = r;
        return shape;
    }


    /// <summary>
    /// The first token is the child count. Each child is a full record read through ReadShape, so
    /// groups can nest.
    /// </summary>
    CadShape? ParseGroup(StreamReader sr)
    {
        var shape = new PreCad.Shape.GroupShape();
        var tokens = ReadTokens(sr);
        int n = ConvertInt(tokens, 0);
        // An indented line after the count is consumed as the group attribute line. At end of
        // stream, Peek returns -1, which casts to a non-whitespace character, so no attribute line
        // is read.
        if (Char.IsWhiteSpace((char)sr.Peek()))
        {
            tokens = ReadTokens(sr);
            //@ グループ全体の属性 @ 4
            //	GN	: グループ名
            //	PF	: 他の図形との固定
            //	IL	: グループ名を消さないベah
            var gflg = ConvertInt(tokens, 0);
            //	Hullsize : バウンディングボックスの大きさ
            var hullsize = ConvertPoint(tokens, 1);
        }
        for (int i = 0; i < n; i++)
        {
            // A child with an unknown name yields null and is skipped, but it still counts toward
            // n.
            var shp = ReadShape(sr);
            if (shp != null)
            {
                shape.Add(shp);
            }
        }
        return shape;
    }

    /// <summary>
    /// The header line holds the decoded byte count, an encoding token and an optional flag. The
    /// method returns null when the count is zero or less, the encoding is absent, or it is not
    /// BASE64. In those cases the data lines that follow are left unread.
    /// </summary>
    byte[]? ReadBytes(StreamReader sr)
    {
        var tokens = ReadTokens(sr);
        int bl = ConvertInt(tokens, 0);
        if (bl <= 0)
        {
            return null;
        }
        if (tokens.Length == 1)
        {
            return null; // skip
        }
        if (tokens[1] != "BASE64")
        {
            return null; // skip
        }
        bool isZipped = false;
        if (tokens.Length >= 3)
        {
            isZipped = ConvertInt(tokens, 2) != 0;
        }

        int cur = 0;
        if (isZipped)
        {
            var sb = new StringBuilder();
            // Indentation marks continuation lines. Only the first token of each is kept, and all
            // the text is decoded in one piece. End of stream also stops the loop because Peek's
            // -1 is not whitespace.
            while (Char.IsWhiteSpace((char)sr.Peek()) && !sr.EndOfStream)
            {
                tokens = ReadTokens(sr);
                sb.Append(tokens[0]);
            }
            var dec = System.Convert.FromBase64String(sb.ToString());
            using (var ms = new MemoryStream(dec))
            {
                ms.Position = 2; // skip defler options
                using (var ds = new DeflateStream(ms, CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    var buffer = new byte[4096];
                    int total = 0;
                    // Inflates at most bl bytes. If the compressed data ends sooner, the shorter
                    // output is returned as is.
                    while (total < bl)
                    {
                        int read = ds.Read(buffer, 0, Math.Min(buffer.Length, bl - total));
                        if (read <= 0)
                        {
                            break;
                        }
                        output.Write(buffer, 0, read);
                        total += read;
                    }
                    return output.ToArray();
                }
            }
        }
        else
        {
            var bl1 = new List<byte>();
            // Each line is decoded on its own, so each must be valid Base64 by itself. Reading
            // stops once the decoded total reaches bl, which can overshoot: with bl = 300 and two
            // 256-character lines of 192 bytes each, 384 bytes are returned.
            while (cur < bl)
            {
                tokens = ReadTokens(sr);
                var dec = System.Convert.FromBase64String(tokens[0]); // should be 256 chars max
                cur += dec.Length;
                bl1.AddRange(dec);
            }
            return bl1.ToArray();
        }
    }

    /*
        The bitmap line holds the base point, width and height, followed by three data blocks.
        Each block starts with: size of decoded bytes, "BASE64", and an optional flag.
        If the flag is 0 or missing, Base64 lines follow until the decoded size is reached.
        If the flag is 1, indented Base64 lines follow that hold DEFLATE data after a two-byte header.
    */
    CadShape? ParseBitmap(StreamReader sr)
    {
        // All three blocks are read before any null check, so the stream stays aligned even when
        // the image is dropped. The blocks are joined in order. P0 is the center of the rectangle:
        // a base point (0,0) with w = 100 and h = 50 gives P0 = (50,25).
        var img = new PreCad.Shape.ImageShape();
        var tokens = ReadTokens(sr);
        var bp = ConvertPoint(tokens, 0);
        double w = ConvertLength(tokens, 2);
        double h = ConvertLength(tokens, 3);
        var bytes1 = ReadBytes(sr);
        var bytes2 = ReadBytes(sr);
        var bytes3 = ReadBytes(sr);
        if (bytes1 != null && bytes2 != null && bytes3 != null)
        {
            var ms = new MemoryStream();
            ms.Write(bytes1);
            ms.Write(bytes2);
            ms.Write(bytes3);
            img.Bytes = ms.GetBuffer();
            img.P0.Set(bp.X + w * 0.5, bp.Y + h * 0.5);
            img.Width = w;
            img.Height = h;
            return img;
        }
        return null;
    }

}
