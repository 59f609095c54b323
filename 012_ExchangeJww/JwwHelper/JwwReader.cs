using System;
using System.Collections.Generic;
using System.IO;

namespace JwwHelper
{
    /// <summary>
    /// Reads a Jw_cad drawing (.jww): the "JwwData." signature, the header, the records
    /// (a CObList), the block definitions (a CObList of CDataList) and, from Ver.7.00, the images
    /// kept in the drawing. A file that is not a .jww or is cut short throws InvalidDataException.
    /// </summary>
    public class JwwReader
    {
        internal const string Signature = "JwwData.";

        public JwwHeader Header { get; private set; } = new();
        public List<JwwData> DataList { get; } = new();
        public List<JwwDataList> DataListList { get; } = new();
        public List<JwwImage> Images { get; } = new();

        /// <summary>
        /// Reads the file, then hands this reader to completed (on the calling thread, before
        /// Read returns).
        /// </summary>
        public void Read(string path, Action<JwwReader> completed)
        {
            using (var fs = File.OpenRead(path))
            {
                Read(fs);
            }
            completed(this);
        }

        internal void Read(Stream stream)
        {
            Header = new JwwHeader();
            DataList.Clear();
            DataListList.Clear();
            Images.Clear();

            var ar = new JwwArchive(stream, false);
            if (!ar.Signature(Signature))
                throw new InvalidDataException("error : not jww file");
            Header.Serialize(ar);
            ar.ObList(DataList);
            ar.ObList(DataListList);
            // Files before Ver.7.00, and later ones written without images, end here.
            if (Header.m_jwwDataVersion >= 700 && !ar.IsEndOfFile)
                JwwImage.Serialize(ar, Images);
        }
    }
}
