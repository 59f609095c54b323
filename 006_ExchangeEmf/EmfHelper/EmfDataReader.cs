using System.Buffers.Binary;

namespace EmfHelper;

/// <summary>
/// Reads the little-endian fields of an EMF record's data one after another. Reading past the end
/// throws InvalidDataException: the record is shorter than its type needs.
/// </summary>
public ref struct EmfDataReader
{
    private readonly ReadOnlySpan<byte> mData;

    public EmfDataReader(ReadOnlySpan<byte> data)
    {
        mData = data;
        Position = 0;
    }

    /// <summary>
    /// Offset of the next field from the start of the data.
    /// </summary>
    public int Position { get; set; }

    public int Remaining => mData.Length - Position;

    private ReadOnlySpan<byte> Take(int count)
    {
        if (count < 0 || Position + count > mData.Length)
        {
            throw new InvalidDataException("EMF record is shorter than its fields.");
        }
        var s = mData.Slice(Position, count);
        Position += count;
        return s;
    }

    public byte ReadByte() => Take(1)[0];
    public short ReadInt16() => BinaryPrimitives.ReadInt16LittleEndian(Take(2));
    public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    public uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
    public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));
    public ReadOnlySpan<byte> ReadBytes(int count) => Take(count);

    public PointL ReadPointL() => new PointL(ReadInt32(), ReadInt32());

    /// <summary>
    /// A point of the 16-bit records (POLYLINE16 ...), widened to a PointL.
    /// </summary>
    public PointL ReadPointS() => new PointL(ReadInt16(), ReadInt16());

    public SizeL ReadSizeL() => new SizeL(ReadInt32(), ReadInt32());

    public RectL ReadRectL() => new RectL(ReadInt32(), ReadInt32(), ReadInt32(), ReadInt32());

    public ColorRef ReadColorRef() => new ColorRef(ReadByte(), ReadByte(), ReadByte(), ReadByte());

    public XForm ReadXForm() => new XForm(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

    /// <summary>
    /// count points, 16-bit ones when is16.
    /// </summary>
    public PointL[] ReadPoints(int count, bool is16)
    {
        if (count < 0 || (long)count * (is16 ? 4 : 8) > Remaining)
        {
            throw new InvalidDataException("EMF record is shorter than its points.");
        }
        var pts = new PointL[count];
        for (int i = 0; i < count; i++)
        {
            pts[i] = is16 ? ReadPointS() : ReadPointL();
        }
        return pts;
    }

    /// <summary>
    /// A UTF-16 string of at most maxChars characters, ended by the first NUL.
    /// </summary>
    public string ReadUnicodeString(int maxChars)
    {
        var chars = new char[maxChars];
        for (int i = 0; i < maxChars; i++)
        {
            chars[i] = (char)ReadUInt16();
        }
        int end = Array.IndexOf(chars, '\0');
        return new string(chars, 0, end < 0 ? maxChars : end);
    }
}
