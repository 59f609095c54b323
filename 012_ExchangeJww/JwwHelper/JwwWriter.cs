using System.Collections.Generic;
using System.IO;

namespace JwwHelper
{
    /// <summary>
    /// Writes a Jw_cad drawing (.jww) in the layout JwwReader reads: the header, the records,
    /// the block definitions and (Ver.7.00 on) the images. The header starts as a new drawing's
    /// (JwwHeader) or is taken from a template file by InitHeader.
    /// </summary>
    public class JwwWriter
    {
        public JwwHeader Header { get; private set; } = new();
        public List<JwwData> DataList { get; } = new();
        public List<JwwDataList> DataListList { get; } = new();
        public List<JwwImage> Images { get; } = new();

        /// <summary>
        /// Takes the header of the .jww file at path (its records are not kept).
        /// </summary>
        public void InitHeader(string path)
        {
            var reader = new JwwReader();
            reader.Read(path, _ => { });
            Header = reader.Header;
        }

        public void Write(string path)
        {
            using var fs = File.Create(path);
            Write(fs);
        }

        internal void Write(Stream stream)
        {
            var ar = new JwwArchive(stream, true);
            ar.Signature(JwwReader.Signature);
            Header.Serialize(ar);
            ar.ObList(DataList);
            ar.ObList(DataListList);
            if (Header.m_jwwDataVersion >= 700)
                JwwImage.Serialize(ar, Images);
            ar.Flush();
        }
    }
}
