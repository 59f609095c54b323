using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace JwwHelper
{
    /// <summary>
    /// An image kept inside the drawing (同梱画像, Ver.7.00 on). Image records ("^@BM" texts)
    /// name it as "%temp%" + Name. In the file each image is its name, its size and the image
    /// file gzip-compressed; Data is the image file itself.
    /// </summary>
    public class JwwImage
    {
        /// <summary>The start of an image path that names an image kept in the drawing.</summary>
        public const string TempFolderPrefix = "%temp%";

        public string Name { get; set; }
        public byte[] Data { get; set; }

        public JwwImage(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        /// <summary>
        /// The images after the block definitions: a DWORD count, then for each its name (a
        /// CString), the DWORD size of the compressed bytes and those bytes.
        /// </summary>
        internal static void Serialize(JwwArchive ar, List<JwwImage> images)
        {
            int count = images.Count;
            ar.DWord(ref count);
            for (int i = 0; i < count; i++)
            {
                if (ar.IsStoring)
                {
                    var image = images[i];
                    var name = image.Name;
                    var packed = Compress(image.Data);
                    int size = packed.Length;
                    ar.String(ref name);
                    ar.DWord(ref size);
                    ar.Bytes(ref packed, size);
                }
                else
                {
                    string name = "";
                    int size = 0;
                    byte[] packed = System.Array.Empty<byte>();
                    ar.String(ref name);
                    ar.DWord(ref size);
                    ar.Bytes(ref packed, size);
                    images.Add(new JwwImage(name, Decompress(packed)));
                }
            }
        }

        private static byte[] Compress(byte[] data)
        {
            using var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionLevel.Optimal, true))
            {
                gz.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        private static byte[] Decompress(byte[] packed)
        {
            try
            {
                using var gz = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress);
                using var ms = new MemoryStream();
                gz.CopyTo(ms);
                return ms.ToArray();
            }
            catch (InvalidDataException e)
            {
                throw new InvalidDataException("error : image data", e);
            }
        }
    }
}
