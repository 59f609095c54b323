namespace SakraCadHelper;

/// <summary>
/// A device-independent bitmap, kept as the three parts of a .bmp file: the file header, the
/// info header with its colour table, and the pixel bits.
/// </summary>
public class SkcDib
{
    const int FileHeaderSize = 14;

    /// <summary>
    /// Splits the bytes of a whole .bmp file; bytes past the size its header gives are ignored. Data
    /// that is no bitmap leaves the three parts null.
    /// </summary>
    public SkcDib(byte[] bmp)
    {
        if (bmp.Length < FileHeaderSize || bmp[0] != 'B' || bmp[1] != 'M')
        {
            return;
        }
        int size = BitConverter.ToInt32(bmp, 2);
        int offBits = BitConverter.ToInt32(bmp, 10);
        if (size <= 0 || size > bmp.Length)
        {
            size = bmp.Length;
        }
        if (offBits < FileHeaderSize || offBits > size)
        {
            return;
        }
        FileHeader = bmp[..FileHeaderSize];
        Header = bmp[FileHeaderSize..offBits];
        Image = bmp[offBits..size];
    }

    public byte[]? FileHeader { get; }
    public byte[]? Header { get; }
    public byte[]? Image { get; }

    /// <summary>
    /// The .bmp file again (empty when the parts are missing).
    /// </summary>
    internal byte[] ToBytes()
    {
        if (FileHeader == null || Header == null || Image == null)
        {
            return Array.Empty<byte>();
        }
        return [.. FileHeader, .. Header, .. Image];
    }
}
