namespace EmfHelper;

/// <summary>
/// The header record (EMR_HEADER) that starts every enhanced metafile, with ENHMETAHEADER's field
/// names. The bytes of the record after its fixed part (description, pixel format, extensions) are
/// kept so that Send writes the record back unchanged.
/// </summary>
public class EnhMetafileHeader
{
    public const uint EMR_HEADER = 1;
    /// <summary>
    /// " EMF" in ASCII, little-endian.
    /// </summary>
    public const uint ENHMETA_SIGNATURE = 0x464D4520;
    /// <summary>
    /// Size of the fixed part of the header record, up to and including szlMillimeters.
    /// </summary>
    public const int FixedSize = 88;

    public uint iType;
    /// <summary>
    /// Size of the header record in bytes.
    /// </summary>
    public int nSize;
    /// <summary>
    /// Bounds of the picture in device pixels.
    /// </summary>
    public RectL rclBounds;
    /// <summary>
    /// The picture frame in 0.01 mm.
    /// </summary>
    public RectL rclFrame;
    public uint dSignature;
    public uint nVersion;
    /// <summary>
    /// Size of the whole metafile in bytes, header included.
    /// </summary>
    public int nBytes;
    public uint nRecords;
    public ushort nHandles;
    public ushort sReserved;
    public uint nDescription;
    public uint offDescription;
    public uint nPalEntries;
    /// <summary>
    /// Size of the reference device in pixels.
    /// </summary>
    public SizeL szlDevice;
    /// <summary>
    /// Size of the reference device in millimetres.
    /// </summary>
    public SizeL szlMillimeters;

    private byte[] mRest = Array.Empty<byte>();

    /// <summary>
    /// Reads the header record at the reader's position and leaves the reader after it. Throws
    /// InvalidDataException when the data is not an enhanced metafile (type, signature, sizes) or
    /// its reference device has no size, and EndOfStreamException when it ends inside the header.
    /// </summary>
    public static EnhMetafileHeader ReceiveFromFile(BinaryReader br)
    {
        var h = new EnhMetafileHeader();
        h.iType = br.ReadUInt32();
        h.nSize = br.ReadInt32();
        if (h.iType != EMR_HEADER || h.nSize < FixedSize)
        {
            throw new InvalidDataException("Not an enhanced metafile: no EMF header record.");
        }
        h.rclBounds = ReadRect(br);
        h.rclFrame = ReadRect(br);
        h.dSignature = br.ReadUInt32();
        h.nVersion = br.ReadUInt32();
        h.nBytes = br.ReadInt32();
        h.nRecords = br.ReadUInt32();
        h.nHandles = br.ReadUInt16();
        h.sReserved = br.ReadUInt16();
        h.nDescription = br.ReadUInt32();
        h.offDescription = br.ReadUInt32();
        h.nPalEntries = br.ReadUInt32();
        h.szlDevice = ReadSize(br);
        h.szlMillimeters = ReadSize(br);
        if (h.dSignature != ENHMETA_SIGNATURE || h.nBytes < h.nSize)
        {
            throw new InvalidDataException("Not an enhanced metafile: bad EMF signature or size.");
        }
        if (h.szlDevice.cx <= 0 || h.szlDevice.cy <= 0 || h.szlMillimeters.cx <= 0 || h.szlMillimeters.cy <= 0)
        {
            throw new InvalidDataException("The EMF header gives its reference device no size.");
        }
        h.mRest = br.ReadBytes(h.nSize - FixedSize);
        if (h.mRest.Length != h.nSize - FixedSize)
        {
            throw new EndOfStreamException("The EMF ends inside its header.");
        }
        return h;
    }

    /// <summary>
    /// Writes the header record (nSize bytes) as read.
    /// </summary>
    public void Send(BinaryWriter bw)
    {
        bw.Write(iType);
        bw.Write(nSize);
        WriteRect(bw, rclBounds);
        WriteRect(bw, rclFrame);
        bw.Write(dSignature);
        bw.Write(nVersion);
        bw.Write(nBytes);
        bw.Write(nRecords);
        bw.Write(nHandles);
        bw.Write(sReserved);
        bw.Write(nDescription);
        bw.Write(offDescription);
        bw.Write(nPalEntries);
        WriteSize(bw, szlDevice);
        WriteSize(bw, szlMillimeters);
        bw.Write(mRest);
        bw.Flush();
    }

    private static RectL ReadRect(BinaryReader br) => new RectL(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32());

    private static SizeL ReadSize(BinaryReader br) => new SizeL(br.ReadInt32(), br.ReadInt32());

    private static void WriteRect(BinaryWriter bw, RectL r)
    {
        bw.Write(r.Left);
        bw.Write(r.Top);
        bw.Write(r.Right);
        bw.Write(r.Bottom);
    }

    private static void WriteSize(BinaryWriter bw, SizeL s)
    {
        bw.Write(s.cx);
        bw.Write(s.cy);
    }
}
