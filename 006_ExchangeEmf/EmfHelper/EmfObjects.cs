namespace EmfHelper;

// The objects of the EMF format ([MS-EMF] 2.2), with the specification's field names.

/// <summary>
/// A point in logical units.
/// </summary>
public readonly struct PointL
{
    public readonly int x;
    public readonly int y;

    public PointL(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public override string ToString() => $"({x}, {y})";
}

/// <summary>
/// A size: in logical units in the records, in pixels or millimetres in the header.
/// </summary>
public readonly struct SizeL
{
    public readonly int cx;
    public readonly int cy;

    public SizeL(int cx, int cy)
    {
        this.cx = cx;
        this.cy = cy;
    }
}

/// <summary>
/// A rectangle by its edges; Top is the smaller Y in device space (Y runs down).
/// </summary>
public readonly struct RectL
{
    public readonly int Left;
    public readonly int Top;
    public readonly int Right;
    public readonly int Bottom;

    public RectL(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }
}

/// <summary>
/// An RGB colour as GDI stores it: red, green, blue, then a reserved byte.
/// </summary>
public readonly struct ColorRef
{
    public readonly byte Red;
    public readonly byte Green;
    public readonly byte Blue;
    public readonly byte Reserved;

    public ColorRef(byte red, byte green, byte blue, byte reserved = 0)
    {
        Red = red;
        Green = green;
        Blue = blue;
        Reserved = reserved;
    }
}

/// <summary>
/// A world transform: x' = x·M11 + y·M21 + Dx, y' = x·M12 + y·M22 + Dy.
/// </summary>
public readonly struct XForm
{
    public readonly float M11;
    public readonly float M12;
    public readonly float M21;
    public readonly float M22;
    public readonly float Dx;
    public readonly float Dy;

    public XForm(float m11, float m12, float m21, float m22, float dx, float dy)
    {
        M11 = m11;
        M12 = m12;
        M21 = m21;
        M22 = m22;
        Dx = dx;
        Dy = dy;
    }
}

/// <summary>
/// A pen, from EMR_CREATEPEN (LogPen) or EMR_EXTCREATEPEN (LogPenEx, whose brush part is reduced to
/// its colour).
/// </summary>
public class LogPen
{
    public const uint PS_SOLID = 0;
    public const uint PS_DASH = 1;
    public const uint PS_DOT = 2;
    public const uint PS_DASHDOT = 3;
    public const uint PS_DASHDOTDOT = 4;
    public const uint PS_NULL = 5;
    public const uint PS_STYLE_MASK = 0x0F;
    public const uint PS_GEOMETRIC = 0x00010000;

    /// <summary>
    /// Line style (PS_STYLE_MASK), end cap, join and PS_GEOMETRIC bits.
    /// </summary>
    public uint PenStyle { get; init; }
    /// <summary>
    /// Width in logical units; 0 draws one pixel.
    /// </summary>
    public int Width { get; init; }
    public ColorRef ColorRef { get; init; }
    /// <summary>
    /// An extended pen that is not PS_GEOMETRIC is cosmetic: one pixel wide whatever its width.
    /// </summary>
    public bool IsCosmetic { get; init; }

    public uint LineStyle => PenStyle & PS_STYLE_MASK;

    /// <summary>
    /// LogPen: style, width (a PointL whose y is unused), colour.
    /// </summary>
    public static LogPen Read(ref EmfDataReader r)
    {
        uint style = r.ReadUInt32();
        int width = r.ReadPointL().x;
        return new LogPen { PenStyle = style, Width = width, ColorRef = r.ReadColorRef() };
    }

    /// <summary>
    /// LogPenEx: style, width, brush style, colour, hatch (then a style table that is not used).
    /// A pen whose brush is BS_NULL draws nothing.
    /// </summary>
    public static LogPen ReadEx(ref EmfDataReader r)
    {
        uint style = r.ReadUInt32();
        int width = (int)r.ReadUInt32();
        uint brushStyle = r.ReadUInt32();
        var color = r.ReadColorRef();
        if (brushStyle == LogBrush.BS_NULL)
        {
            style = (style & ~PS_STYLE_MASK) | PS_NULL;
        }
        return new LogPen { PenStyle = style, Width = width, ColorRef = color, IsCosmetic = (style & PS_GEOMETRIC) == 0 };
    }
}

/// <summary>
/// A brush (LogBrush of EMR_CREATEBRUSHINDIRECT).
/// </summary>
public class LogBrush
{
    public const uint BS_SOLID = 0;
    public const uint BS_NULL = 1;
    public const uint BS_HATCHED = 2;

    public uint BrushStyle { get; init; }
    public ColorRef Color { get; init; }
    public uint BrushHatch { get; init; }

    public static LogBrush Read(ref EmfDataReader r)
        => new LogBrush { BrushStyle = r.ReadUInt32(), Color = r.ReadColorRef(), BrushHatch = r.ReadUInt32() };
}

/// <summary>
/// A font (LogFont of EMR_EXTCREATEFONTINDIRECTW).
/// </summary>
public class LogFont
{
    public const int FW_SEMIBOLD = 600;

    /// <summary>
    /// Negative: the character (em) height; positive: the cell height; 0: the default size. In
    /// logical units.
    /// </summary>
    public int Height { get; init; }
    public int Width { get; init; }
    /// <summary>
    /// Angle of the baseline, tenths of a degree counter-clockwise.
    /// </summary>
    public int Escapement { get; init; }
    public int Orientation { get; init; }
    public int Weight { get; init; }
    public bool Italic { get; init; }
    public bool Underline { get; init; }
    public bool StrikeOut { get; init; }
    public byte CharSet { get; init; }
    public string FaceName { get; init; } = "";

    public static LogFont Read(ref EmfDataReader r)
    {
        int height = r.ReadInt32();
        int width = r.ReadInt32();
        int escapement = r.ReadInt32();
        int orientation = r.ReadInt32();
        int weight = r.ReadInt32();
        bool italic = r.ReadByte() != 0;
        bool underline = r.ReadByte() != 0;
        bool strikeOut = r.ReadByte() != 0;
        byte charSet = r.ReadByte();
        // OutPrecision, ClipPrecision, Quality, PitchAndFamily
        r.ReadBytes(4);
        return new LogFont
        {
            Height = height,
            Width = width,
            Escapement = escapement,
            Orientation = orientation,
            Weight = weight,
            Italic = italic,
            Underline = underline,
            StrikeOut = strikeOut,
            CharSet = charSet,
            FaceName = r.ReadUnicodeString(32),
        };
    }
}

/// <summary>
/// The text of EMR_EXTTEXTOUTW / EMR_EXTTEXTOUTA (the EmrText object and the string it points at).
/// </summary>
public class EmrText
{
    public const uint ETO_NO_RECT = 0x100;

    public PointL Reference { get; init; }
    public uint Options { get; init; }
    public string Text { get; init; } = "";

    /// <summary>
    /// data is the record's data (after type and size), r is positioned at the EmrText object;
    /// offString counts from the start of the record. The 8-bit text of EXTTEXTOUTA is decoded with
    /// ansi.
    /// </summary>
    public static EmrText Read(ReadOnlySpan<byte> data, ref EmfDataReader r, bool isUnicode, System.Text.Encoding ansi)
    {
        var reference = r.ReadPointL();
        int chars = (int)r.ReadUInt32();
        int offString = (int)r.ReadUInt32() - EmfRecords.RecordHeaderSize;
        uint options = r.ReadUInt32();
        int length = isUnicode ? chars * 2 : chars;
        if (chars < 0 || offString < 0 || offString + length > data.Length)
        {
            throw new InvalidDataException("EMF text runs past its record.");
        }
        var bytes = data.Slice(offString, length);
        string text = isUnicode ? System.Text.Encoding.Unicode.GetString(bytes) : ansi.GetString(bytes);
        return new EmrText { Reference = reference, Options = options, Text = text };
    }
}
