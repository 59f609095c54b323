namespace SakraCadHelper.Shape;

/// <summary>
/// A SakraCad shape. Lengths and points are millimetres before the sheet scale, angles degrees
/// counter-clockwise. In the file a shape is its keyword (LINE, CIRCLE ...), a line with the common
/// attributes "linecolor linewidth linestyle fill" (see SkcFaceColor for the fill) and the lines
/// of its kind.
/// </summary>
public abstract class SkcShape
{
    public int LineColor { get; set; }
    public double LineWidth { get; set; }
    /// <summary>
    /// Index into SkcLineStyle.LineStyleArray.
    /// </summary>
    public int LineStyle { get; set; }
    public SkcFaceColor? FaceColor { get; set; }

    internal abstract string Keyword { get; }
    internal abstract void ReadBody(SkcFileReader r);
    internal abstract void WriteBody(SkcFileWriter w);

    private static SkcShape Create(string keyword) => keyword switch
    {
        "LINE" => new SkcLineShape(),
        "CIRCLE" => new SkcCircleShape(),
        "ARC" => new SkcArcShape(),
        "POLYGON" => new SkcPolygonShape(),
        "SPLINE" => new SkcSplineShape(),
        "TEXT" => new SkcTextShape(),
        "MTEXT" => new SkcMultiTextShape(),
        "GROUP" => new SkcGroupShape(),
        "SIZE" => new SkcSizeShape(),
        "RADIUS" => new SkcRadiusShape(),
        "DIAMETER" => new SkcDiameterShape(),
        "ANGLE" => new SkcAngleShape(),
        "LABEL" => new SkcLabelShape(),
        "BALLOON" => new SkcBalloonShape(),
        "MARK" => new SkcMarkShape(),
        "BITMAP" => new SkcBitmapShape(),
        _ => throw new InvalidDataException($"Unknown shape \"{keyword}\""),
    };

    internal static SkcShape Read(SkcFileReader r)
    {
        var shape = Create(r.ReadLine());
        var t = r.ReadTokens();
        shape.LineColor = t.Color();
        shape.LineWidth = t.Double();
        shape.LineStyle = t.Int();
        shape.FaceColor = SkcFaceColor.Read(t);
        shape.ReadBody(r);
        return shape;
    }

    internal void Write(SkcFileWriter w)
    {
        w.WriteLine(Keyword);
        w.AddColor(LineColor).Add(LineWidth).Add(LineStyle);
        SkcFaceColor.Write(w, FaceColor);
        w.EndLine();
        WriteBody(w);
    }

    /// <summary>
    /// "count", then one "x y" line per point.
    /// </summary>
    internal static void ReadPoints(SkcFileReader r, List<SkcPoint> points, int n)
    {
        for (int i = 0; i < n; i++)
        {
            points.Add(r.ReadTokens().Point());
        }
    }

    internal static void WritePoints(SkcFileWriter w, List<SkcPoint> points)
    {
        foreach (var p in points)
        {
            w.Add(p).EndLine();
        }
    }
}

/// <summary>
/// "x0 y0 x1 y1", "startarrow endarrow".
/// </summary>
public class SkcLineShape : SkcShape
{
    public SkcPoint P0 { get; set; } = new();
    public SkcPoint P1 { get; set; } = new();
    public SkcArrowAttribute? StartArrow { get; set; }
    public SkcArrowAttribute? EndArrow { get; set; }

    internal override string Keyword => "LINE";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        P1 = t.Point();
        t = r.ReadTokens();
        StartArrow = SkcArrowAttribute.Read(t);
        EndArrow = SkcArrowAttribute.Read(t);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(P1).EndLine();
        SkcArrowAttribute.Write(w, StartArrow);
        SkcArrowAttribute.Write(w, EndArrow);
        w.EndLine();
    }
}

/// <summary>
/// A circle or ellipse: "x y radius flat angle" (Flat = minor / major radius, Angle the turn of
/// the major axis).
/// </summary>
public class SkcCircleShape : SkcShape
{
    public SkcPoint P0 { get; set; } = new();
    public double Radius { get; set; }
    public double Flat { get; set; } = 1.0;
    public double Angle { get; set; }

    internal override string Keyword => "CIRCLE";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Radius = t.Double();
        Flat = t.Double();
        Angle = t.Double();
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Radius).Add(Flat).Add(Angle).EndLine();
    }
}

/// <summary>
/// An arc of a circle or ellipse from Start to End counter-clockwise (degrees of the ellipse
/// parameter): "x y radius flat angle start end flag", "startarrow endarrow".
/// </summary>
public class SkcArcShape : SkcShape
{
    [Flags]
    public enum ArcFlag
    {
        /// <summary>
        /// A pie: the arc closed through the centre.
        /// </summary>
        BodyShape = 0x01,
    }

    public SkcPoint P0 { get; set; } = new();
    public double Radius { get; set; }
    public double Flat { get; set; } = 1.0;
    public double Angle { get; set; }
    public double Start { get; set; }
    public double End { get; set; }
    public ArcFlag Flag { get; set; }
    public SkcArrowAttribute? StartArrow { get; set; }
    public SkcArrowAttribute? EndArrow { get; set; }

    internal override string Keyword => "ARC";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Radius = t.Double();
        Flat = t.Double();
        Angle = t.Double();
        Start = t.Double();
        End = t.Double();
        Flag = (ArcFlag)t.Int();
        t = r.ReadTokens();
        StartArrow = SkcArrowAttribute.Read(t);
        EndArrow = SkcArrowAttribute.Read(t);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Radius).Add(Flat).Add(Angle).Add(Start).Add(End).Add((int)Flag).EndLine();
        SkcArrowAttribute.Write(w, StartArrow);
        SkcArrowAttribute.Write(w, EndArrow);
        w.EndLine();
    }
}

/// <summary>
/// Polygon and spline: "loop count", "startarrow endarrow", then the vertices.
/// </summary>
public abstract class SkcVertexShape : SkcShape
{
    public List<SkcPoint> Vertex { get; } = new();
    public bool Loop { get; set; }
    public SkcArrowAttribute? StartArrow { get; set; }
    public SkcArrowAttribute? EndArrow { get; set; }

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        Loop = t.Bool();
        int n = t.Int();
        t = r.ReadTokens();
        StartArrow = SkcArrowAttribute.Read(t);
        EndArrow = SkcArrowAttribute.Read(t);
        ReadPoints(r, Vertex, n);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(Loop).Add(Vertex.Count).EndLine();
        SkcArrowAttribute.Write(w, StartArrow);
        SkcArrowAttribute.Write(w, EndArrow);
        w.EndLine();
        WritePoints(w, Vertex);
    }
}

public class SkcPolygonShape : SkcVertexShape
{
    internal override string Keyword => "POLYGON";
}

/// <summary>
/// A curve through the vertices.
/// </summary>
public class SkcSplineShape : SkcVertexShape
{
    internal override string Keyword => "SPLINE";
}

/// <summary>
/// One line of text at its reference point: "x y", the text attribute, the text.
/// </summary>
public class SkcTextShape : SkcShape
{
    public SkcPoint P0 { get; set; } = new();
    public SkcTextAttribute TextAttribute { get; set; } = new();
    public string Text { get; set; } = "";

    internal override string Keyword => "TEXT";

    internal override void ReadBody(SkcFileReader r)
    {
        P0 = r.ReadTokens().Point();
        TextAttribute = SkcTextAttribute.Read(r);
        Text = r.ReadString();
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).EndLine();
        TextAttribute.Write(w);
        w.WriteString(Text);
    }
}

/// <summary>
/// Text in a box whose top left corner is P0: "x y width height", the text attribute, the text.
/// </summary>
public class SkcMultiTextShape : SkcShape
{
    public SkcPoint P0 { get; set; } = new();
    public double Width { get; set; }
    public double Height { get; set; }
    public SkcTextAttribute TextAttribute { get; set; } = new();
    public string Text { get; set; } = "";

    internal override string Keyword => "MTEXT";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Width = t.Double();
        Height = t.Double();
        TextAttribute = SkcTextAttribute.Read(r);
        Text = r.ReadString();
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Width).Add(Height).EndLine();
        TextAttribute.Write(w);
        w.WriteString(Text);
    }
}

/// <summary>
/// Shapes placed relative to P0: "x y count", then the member shapes.
/// </summary>
public class SkcGroupShape : SkcShape
{
    public SkcPoint P0 { get; set; } = new();
    public List<SkcShape> Shapes { get; } = new();

    internal override string Keyword => "GROUP";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        int n = t.Int();
        for (int i = 0; i < n; i++)
        {
            Shapes.Add(Read(r));
        }
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Shapes.Count).EndLine();
        foreach (var s in Shapes)
        {
            s.Write(w);
        }
    }
}

/// <summary>
/// Common part of the dimensions, labels and balloons: text, its colour and the style.
/// </summary>
public abstract class SkcAnnotationShape : SkcShape
{
    public string Text { get; set; } = "";
    public int TextColor { get; set; }
    private protected SkcDimensionStyle Style { get; set; } = new();

    /// <summary>
    /// The style, then the text.
    /// </summary>
    private protected void ReadStyleAndText(SkcFileReader r)
    {
        Style = SkcDimensionStyle.Read(r);
        Text = r.ReadString();
    }

    private protected void WriteStyleAndText(SkcFileWriter w)
    {
        Style.Write(w);
        w.WriteString(Text);
    }
}

/// <summary>
/// A linear dimension between P0 and P1, its line offset along V0 (unit vector): "x0 y0 x1 y1 vx
/// vy leg0 leg1 flag textpos textcolor", the style, the text. TextPos runs 0..1 from P0 to P1.
/// </summary>
public class SkcSizeShape : SkcAnnotationShape
{
    public enum SizeFlag
    {
        /// <summary>
        /// The text shows the measured length.
        /// </summary>
        AutoText = 0,
        /// <summary>
        /// The text is fixed.
        /// </summary>
        PhyText = 1,
    }

    public SkcPoint P0 { get; set; } = new();
    public SkcPoint P1 { get; set; } = new();
    public SkcPoint V0 { get; set; } = new(0, 1);
    public double Leg0 { get; set; }
    public double Leg1 { get; set; }
    public SizeFlag Flag { get; set; }
    public double TextPos { get; set; } = 0.5;
    public SkcDimensionStyle SizeStyle => Style;

    internal override string Keyword => "SIZE";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        P1 = t.Point();
        V0 = t.Point();
        Leg0 = t.Double();
        Leg1 = t.Double();
        Flag = (SizeFlag)t.Int();
        TextPos = t.Double();
        TextColor = t.Color();
        ReadStyleAndText(r);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(P1).Add(V0).Add(Leg0).Add(Leg1).Add((int)Flag).Add(TextPos).AddColor(TextColor).EndLine();
        WriteStyleAndText(w);
    }
}

/// <summary>
/// A radius dimension from the centre P0 along Angle: "x y radius angle flag textpos textcolor",
/// the style, the text.
/// </summary>
public class SkcRadiusShape : SkcAnnotationShape
{
    public enum RadiusFlag
    {
        AutoText = 0,
        PhyText = 1,
    }

    public SkcPoint P0 { get; set; } = new();
    public double Radius { get; set; }
    public double Angle { get; set; }
    public RadiusFlag Flag { get; set; }
    public double TextPos { get; set; } = 0.5;
    public SkcDimensionStyle RadiusStyle => Style;

    internal override string Keyword => "RADIUS";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Radius = t.Double();
        Angle = t.Double();
        Flag = (RadiusFlag)t.Int();
        TextPos = t.Double();
        TextColor = t.Color();
        ReadStyleAndText(r);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Radius).Add(Angle).Add((int)Flag).Add(TextPos).AddColor(TextColor).EndLine();
        WriteStyleAndText(w);
    }
}

/// <summary>
/// A diameter dimension through the centre P0 along Angle: "x y radius angle flag textpos
/// textcolor", the style, the text. TextPos runs -1..1 across the diameter.
/// </summary>
public class SkcDiameterShape : SkcAnnotationShape
{
    public enum DiameterFlag
    {
        AutoText = 0,
        PhyText = 1,
    }

    public SkcPoint P0 { get; set; } = new();
    public double Radius { get; set; }
    public double Angle { get; set; }
    public DiameterFlag Flag { get; set; }
    public double TextPos { get; set; }
    public SkcDimensionStyle DiameterStyle => Style;

    internal override string Keyword => "DIAMETER";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Radius = t.Double();
        Angle = t.Double();
        Flag = (DiameterFlag)t.Int();
        TextPos = t.Double();
        TextColor = t.Color();
        ReadStyleAndText(r);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Radius).Add(Angle).Add((int)Flag).Add(TextPos).AddColor(TextColor).EndLine();
        WriteStyleAndText(w);
    }
}

/// <summary>
/// An angle dimension around P0 from StartAngle to EndAngle counter-clockwise: "x y radius leg0
/// leg1 start end flag textpos textcolor", the style, the text.
/// </summary>
public class SkcAngleShape : SkcAnnotationShape
{
    public enum AngleFlag
    {
        AutoText = 0,
        PhyText = 1,
    }

    public SkcPoint P0 { get; set; } = new();
    public double Radius { get; set; }
    public double Leg0 { get; set; }
    public double Leg1 { get; set; }
    public double StartAngle { get; set; }
    public double EndAngle { get; set; }
    public AngleFlag Flag { get; set; }
    public double TextPos { get; set; } = 0.5;
    public SkcDimensionStyle AngleStyle => Style;

    internal override string Keyword => "ANGLE";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Radius = t.Double();
        Leg0 = t.Double();
        Leg1 = t.Double();
        StartAngle = t.Double();
        EndAngle = t.Double();
        Flag = (AngleFlag)t.Int();
        TextPos = t.Double();
        TextColor = t.Color();
        ReadStyleAndText(r);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Radius).Add(Leg0).Add(Leg1).Add(StartAngle).Add(EndAngle).Add((int)Flag).Add(TextPos).AddColor(TextColor).EndLine();
        WriteStyleAndText(w);
    }
}

/// <summary>
/// A leader with its text, from the first vertex (the arrow) on: "flag textcolor count", the
/// style, the text, the vertices.
/// </summary>
public class SkcLabelShape : SkcAnnotationShape
{
    [Flags]
    public enum LabelFlag
    {
        /// <summary>
        /// The text follows the last vertex.
        /// </summary>
        Drag = 0x01,
    }

    public List<SkcPoint> Vertex { get; } = new();
    public LabelFlag Flag { get; set; }
    public SkcDimensionStyle LabelStyle => Style;

    internal override string Keyword => "LABEL";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        Flag = (LabelFlag)t.Int();
        TextColor = t.Color();
        int n = t.Int();
        ReadStyleAndText(r);
        ReadPoints(r, Vertex, n);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add((int)Flag).AddColor(TextColor).Add(Vertex.Count).EndLine();
        WriteStyleAndText(w);
        WritePoints(w, Vertex);
    }
}

/// <summary>
/// A leader ending in a circle around the text, whose radius is kept between MinRadius and
/// MaxRadius (0 = no limit): "minradius maxradius textcolor count", the style, the text, the
/// vertices.
/// </summary>
public class SkcBalloonShape : SkcAnnotationShape
{
    public List<SkcPoint> Vertex { get; } = new();
    public double MinRadius { get; set; }
    public double MaxRadius { get; set; }
    public SkcDimensionStyle BalloonStyle => Style;

    internal override string Keyword => "BALLOON";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        MinRadius = t.Double();
        MaxRadius = t.Double();
        TextColor = t.Color();
        int n = t.Int();
        ReadStyleAndText(r);
        ReadPoints(r, Vertex, n);
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(MinRadius).Add(MaxRadius).AddColor(TextColor).Add(Vertex.Count).EndLine();
        WriteStyleAndText(w);
        WritePoints(w, Vertex);
    }
}

/// <summary>
/// A marker: "x y angle code radius".
/// </summary>
public class SkcMarkShape : SkcShape
{
    public SkcPoint P0 { get; set; } = new();
    public double Angle { get; set; }
    public SkcMarkStyle MarkStyle { get; } = new();

    internal override string Keyword => "MARK";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Angle = t.Double();
        MarkStyle.Code = (SkcMarkStyle.MarkerCode)t.Int();
        MarkStyle.Radius = t.Double();
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Angle).Add((int)MarkStyle.Code).Add(MarkStyle.Radius).EndLine();
    }
}

/// <summary>
/// A bitmap with its lower left corner at P0: "x y width height", "bytes", then the .bmp file in
/// Base64 lines.
/// </summary>
public class SkcBitmapShape : SkcShape
{
    const int Base64LineLength = 76;

    public SkcPoint P0 { get; set; } = new();
    public double Width { get; set; }
    public double Height { get; set; }
    public SkcDib Dib { get; set; } = new SkcDib(Array.Empty<byte>());

    internal override string Keyword => "BITMAP";

    internal override void ReadBody(SkcFileReader r)
    {
        var t = r.ReadTokens();
        P0 = t.Point();
        Width = t.Double();
        Height = t.Double();
        int length = r.ReadTokens().Int();
        var data = new List<byte>();
        while (data.Count < length)
        {
            var line = r.ReadLine();
            try
            {
                data.AddRange(Convert.FromBase64String(line));
            }
            catch (FormatException)
            {
                throw r.Error("Bad bitmap data");
            }
        }
        Dib = new SkcDib(data.ToArray());
    }

    internal override void WriteBody(SkcFileWriter w)
    {
        w.Add(P0).Add(Width).Add(Height).EndLine();
        var bytes = Dib.ToBytes();
        w.Add(bytes.Length).EndLine();
        var text = Convert.ToBase64String(bytes);
        for (int i = 0; i < text.Length; i += Base64LineLength)
        {
            w.WriteLine(text.Substring(i, Math.Min(Base64LineLength, text.Length - i)));
        }
    }
}
