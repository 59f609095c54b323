using System.Buffers.Binary;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace EmfHelper;

/// <summary>
/// Receives one metafile record: its type (an EMF record type has the same number in
/// EmfPlusRecordType), its flags (none for EMF records), and its data after the type and size
/// fields. Returning false stops the enumeration.
/// </summary>
public delegate bool EnumerateMetafileProc(EmfPlusRecordType recordType, PixelOffsetMode flags, int dataSize, ReadOnlySpan<byte> data);

/// <summary>
/// Walks the records of an enhanced metafile from its bytes, in file order.
/// </summary>
public static class EmfRecords
{
    /// <summary>
    /// Type and size fields in front of every record's data.
    /// </summary>
    public const int RecordHeaderSize = 8;

    /// <summary>
    /// Hands each record of records (a metafile's records, with or without its header record) to
    /// proc, up to and including EMR_EOF. A record whose size is not a whole number of 32-bit
    /// words or runs past the end of the bytes (a cut-off file) ends the walk; the records before
    /// it have been handed over.
    /// </summary>
    public static void Enumerate(ReadOnlySpan<byte> records, EnumerateMetafileProc proc)
    {
        int pos = 0;
        while (records.Length - pos >= RecordHeaderSize)
        {
            var type = (EmfPlusRecordType)BinaryPrimitives.ReadInt32LittleEndian(records.Slice(pos));
            int size = BinaryPrimitives.ReadInt32LittleEndian(records.Slice(pos + 4));
            if (size < RecordHeaderSize || size % 4 != 0 || size > records.Length - pos)
            {
                return;
            }
            var data = records.Slice(pos + RecordHeaderSize, size - RecordHeaderSize);
            if (!proc(type, PixelOffsetMode.Default, data.Length, data) || type == EmfPlusRecordType.EmfEof)
            {
                return;
            }
            pos += size;
        }
    }
}
