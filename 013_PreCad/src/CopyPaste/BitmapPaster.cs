/*
 * Reads an image from the clipboard in the format picked by index (0 PNG, 1 DIB, 2 Bitmap, the
 * order of SupportFomats), turns it into a System.Drawing.Image, then makes the select tool
 * current and passes the image to it. For DIB data the code builds a 14-byte BMP file header in
 * front of the raw bytes so that Image.FromStream can decode them. DibMasksAndColorTableSize works
 * out how far past the info header the pixel data starts. GetClipboardId maps each listed format
 * name to a numeric clipboard id.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PreCad.CopyPaste
{
    internal class BitmapPaster : IPaster
    {
        /// <summary>
        /// The position in this array is the index Paste receives: PNG 0, DIB 1, Bitmap 2. A new
        /// array is built on every get.
        /// </summary>
        public SupportClipboardFormat[] SupportFomats => new SupportClipboardFormat[]
            {
                new SupportClipboardFormat("PNG", "PNG", Properties.Resources.Paste_Desc_PNG),
                new SupportClipboardFormat(DataFormats.Dib, "DIB", Properties.Resources.Paste_Desc_DIB),
                new SupportClipboardFormat(DataFormats.Bitmap, "Bitmap",Properties.Resources.Paste_Desc_Bitmap),
            };

        public string SupportFormatsSummary => "Paste PNG, DIB, BITMAP";
        /// <summary>
        /// Names other than the three listed give 0. PNG has no predefined id, so its id comes from
        /// registering the name.
        /// </summary>
        public int GetClipboardId(string formatName)
        {
            if (formatName == DataFormats.Bitmap)
            {
                return (int)Utility.ClipboardFormat.Bitmap;
            }
            if (formatName == DataFormats.Dib)
            {
                return (int)Utility.ClipboardFormat.Dib;
            }
            if (formatName == "PNG")
            {
                return Utility.ClipboardUtility.RegisterClipboardFormat("PNG");
            }
            return 0;
        }
        public void Paste(ViewModel.DrawController dc, int i, bool toSelectedLayer)
        {
            // If the clipboard has no data for the chosen format, or the index is not 0 to 2,
            // image stays null and nothing is pasted.
            System.Drawing.Image? image = null; ;
            if (i == 2)
            {
                // ビットマップ
                Bitmap? g = System.Windows.Forms.Clipboard.GetData(DataFormats.Bitmap) as Bitmap;
                if (g != null)
                {
                    image = g;
                }
            }else if (i == 1)
            {
                // DIB
                byte[]? bytes = (System.Windows.Forms.Clipboard.GetData(DataFormats.Dib) as MemoryStream)?.ToArray();
                if (bytes != null)
                {
                    var stream = new MemoryStream();

                    stream.WriteByte((byte)'B');
                    stream.WriteByte((byte)'M');

                    // The file-size field is the 14-byte file header plus the whole DIB. For
                    // example, a 1000-byte DIB gives 1014.
                    int bmpHeaderSize = 14 + bytes.Length;
                    // BMP stores the field little-endian, so the lowest byte is written first.
                    stream.WriteByte((byte)((bmpHeaderSize >> 0 * 8) & 0xff));
                    stream.WriteByte((byte)((bmpHeaderSize >> 1 * 8) & 0xff));
                    stream.WriteByte((byte)((bmpHeaderSize >> 2 * 8) & 0xff));
                    stream.WriteByte((byte)((bmpHeaderSize >> 3 * 8) & 0xff));

                    // BMP file headers carry four reserved bytes, written as zero.
                    const byte res = 0x00;
                    stream.WriteByte(res);
                    stream.WriteByte(res);
                    stream.WriteByte(res); // reserve
                    stream.WriteByte(res);

                    // The first four DIB bytes are the info header size (little-endian). Pixel
                    // data starts after the file header and the info header, e.g. 14 + 40 = 54.
                    // Any bit-field masks and colour table that follow the info header are added too.
                    int bmpDataOffset = 14 + bytes[0] + (bytes[1] << 8) + (bytes[2] << 16) + (bytes[3] << 24)
                        + DibMasksAndColorTableSize(bytes);
                    // The pixel-data offset is also written little-endian. It completes the
                    // 14-byte header before the DIB bytes follow.
                    stream.WriteByte((byte)((bmpDataOffset >> 0 * 8) & 0xff));
                    stream.WriteByte((byte)((bmpDataOffset >> 1 * 8) & 0xff));
                    stream.WriteByte((byte)((bmpDataOffset >> 2 * 8) & 0xff));
                    stream.WriteByte((byte)((bmpDataOffset >> 3 * 8) & 0xff));
                    stream.Write(bytes);
                    // The stream is rewound first, or decoding would start at its end.
                    stream.Position = 0;
                    image = Image.FromStream(stream);
                }
            }
            else if (i == 0)
            {
                // The PNG data may come back as an Image object or as a MemoryStream of encoded
                // bytes, so both cases are tried.
                object? img = System.Windows.Forms.Clipboard.GetData("PNG");
                image = img as System.Drawing.Image;
                if (image == null)
                {
                    MemoryStream? stream = img as System.IO.MemoryStream;
                    if (stream != null)
                        image = System.Drawing.Image.FromStream(stream);

                }

            }
            if (image != null)
            {
                // The select tool is made current before the paste, so the image is placed through
                // that tool.
                Tool.SelectTool tool = Tool.ToolManager.GetInstance().GetSelectTool();
                dc.CurrentTool = tool;
                tool.PasteImage(image);
            }
        }

        /// <summary>
        /// Returns the number of bytes between the DIB info header and the pixel data.
        /// </summary>
        private static int DibMasksAndColorTableSize(byte[] dib)
        {
            // A 12-byte header is BITMAPCOREHEADER. Its bit count is at offset 10, and palette
            // entries are 3 bytes each. For example, 8 bits gives 3 × 256 = 768 bytes, and more
            // than 8 bits has no palette.
            int headerSize = System.BitConverter.ToInt32(dib, 0);
            if (headerSize == 12)
            {
                int coreBits = System.BitConverter.ToUInt16(dib, 10);
                return coreBits <= 8 ? 3 * (1 << coreBits) : 0;
            }
            // BITMAPINFOHEADER layout: bit count at offset 14, compression at 16, colours used at
            // 32.
            int bitCount = System.BitConverter.ToUInt16(dib, 14);
            int compression = System.BitConverter.ToInt32(dib, 16);
            int clrUsed = System.BitConverter.ToInt32(dib, 32);
            int size = 0;
            // With a 40-byte header, compression 3 (bit fields) adds three 4-byte masks and 6
            // (alpha bit fields) adds four. Larger headers keep their masks inside the header, so
            // nothing is added for them.
            if (headerSize == 40 && compression == 3) size += 12;
            else if (headerSize == 40 && compression == 6) size += 16;
            // Zero colours used means a full palette for 8 bits or fewer, at 4 bytes an entry. For
            // example, 4 bits gives 16 × 4 = 64 bytes.
            if (clrUsed == 0 && bitCount > 0 && bitCount <= 8) clrUsed = 1 << bitCount;
            return size + clrUsed * 4;
        }
    }
}
