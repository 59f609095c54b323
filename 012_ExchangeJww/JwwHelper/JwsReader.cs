using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JwwHelper
{
    /// <summary>
    /// The header of a Jw_cad figure file (.jws): the figure's layer-group scales, its base point
    /// and its extent. The records of a figure are in paper millimetres at those scales (the
    /// figure's own drawing size), with the base point and extent in the same coordinates.
    /// </summary>
    public class JwsHeader
    {
        public uint m_nVersion = JwwHeader.CurrentVersion;
        /// <summary>The scale denominator of each layer group, as JwwHeader.m_adScale.</summary>
        public double[] m_Scales = Enumerable.Repeat(1.0, 16).ToArray();
        public double m_Origin_x, m_Origin_y;
        public double m_Bounds_Left, m_Bounds_Bottom, m_Bounds_Right, m_Bounds_Top;

        /// <summary>
        /// The version, the 16 scales, the base point and the extent (left, bottom, right, top).
        /// </summary>
        internal void Serialize(JwwArchive ar)
        {
            ar.HeaderVersion(ref m_nVersion);
            for (int g = 0; g < 16; g++) ar.Double(ref m_Scales[g]);
            ar.Double(ref m_Origin_x);
            ar.Double(ref m_Origin_y);
            ar.Double(ref m_Bounds_Left);
            ar.Double(ref m_Bounds_Bottom);
            ar.Double(ref m_Bounds_Right);
            ar.Double(ref m_Bounds_Top);
        }
    }

    /// <summary>
    /// Reads a Jw_cad figure file (.jws): the "JwsData." signature, the header, the records and
    /// the block definitions, stored as in a .jww. A file that is not a .jws or is cut short
    /// throws InvalidDataException.
    /// </summary>
    public class JwsReader
    {
        internal const string Signature = "JwsData.";

        public JwsHeader Header { get; private set; } = new();
        public List<JwwData> DataList { get; } = new();
        public List<JwwDataList> DataListList { get; } = new();

        /// <summary>
        /// Reads the file, then hands this reader to completed (on the calling thread, before
        /// Read returns).
        /// </summary>
        public void Read(string path, Action<JwsReader> completed)
        {
            using (var fs = File.OpenRead(path))
            {
                Read(fs);
            }
            completed(this);
        }

        internal void Read(Stream stream)
        {
            Header = new JwsHeader();
            DataList.Clear();
            DataListList.Clear();

            var ar = new JwwArchive(stream, false);
            if (!ar.Signature(Signature))
                throw new InvalidDataException("error : not jws file");
            Header.Serialize(ar);
            ar.ObList(DataList);
            ar.ObList(DataListList);
        }
    }
}
