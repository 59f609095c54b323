using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JwwHelper
{
    /// <summary>
    /// The part of MFC's CArchive that Jw_cad files are written with: little-endian BYTE, WORD,
    /// DWORD and double values, CString with its length prefix, and CObList with MFC's class and
    /// object tags. One archive either loads or stores; the records exchange their fields through
    /// the same methods in both directions, so a record is read exactly as it is written.
    /// Texts are Shift_JIS: the caller registers CodePagesEncodingProvider before using it.
    /// </summary>
    public class JwwArchive
    {
        // MFC's tags (afx.h): a WORD before every object of a CObList.
        private const ushort NullTag = 0x0000;
        private const ushort NewClassTag = 0xFFFF;
        private const ushort ClassTag = 0x8000;
        private const ushort BigObjectTag = 0x7FFF;
        private const uint BigClassTag = 0x80000000;

        private readonly Stream mStream;
        private readonly BinaryReader? mReader;
        private readonly BinaryWriter? mWriter;
        private readonly Encoding mEncoding;

        // Index 0 is the null object; classes and objects share the numbering that follows, in
        // the order they first appear (a class before its first object, an object before the
        // objects it holds). Loading keeps them in mLoadArray, storing in the two maps.
        private readonly List<object?> mLoadArray = new() { null };
        private readonly Dictionary<string, uint> mStoredClasses = new();
        private readonly Dictionary<object, uint> mStoredObjects = new(ReferenceEqualityComparer.Instance);
        private uint mMapCount = 1;

        public bool IsStoring => mWriter != null;

        /// <summary>
        /// Version of the file being read or written (600 for Ver.6.00). Records hold fields that
        /// only later versions have, and the version is written as the schema of every class.
        /// </summary>
        public uint Version { get; set; }

        public JwwArchive(Stream stream, bool isStoring)
        {
            mStream = stream;
            mEncoding = Encoding.GetEncoding("Shift_JIS");
            if (isStoring) mWriter = new BinaryWriter(stream, mEncoding, true);
            else mReader = new BinaryReader(stream, mEncoding, true);
        }

        public void Flush() => mWriter?.Flush();

        #region values
        /// <summary>
        /// A fixed run of ASCII characters without length, such as the "JwwData." signature. On
        /// loading, false when the file has other characters there.
        /// </summary>
        public bool Signature(string signature)
        {
            var bytes = Encoding.ASCII.GetBytes(signature);
            if (IsStoring)
            {
                mWriter!.Write(bytes);
                return true;
            }
            var read = ReadBytes(bytes.Length);
            return read.AsSpan().SequenceEqual(bytes);
        }

        /// <summary>
        /// The version that opens a header (a DWORD), which the rest of the file is read or written
        /// by. Loading a version below 230 (before the fields this reader knows) or above 9999 is a
        /// broken file.
        /// </summary>
        internal void HeaderVersion(ref uint version)
        {
            if (IsStoring) Version = version;
            DWord(ref version);
            if (!IsStoring)
            {
                if (version < 230 || version > 9999)
                    throw new InvalidDataException("error : version " + version);
                Version = version;
            }
        }

        /// <summary>
        /// A DWORD.
        /// </summary>
        public void DWord(ref uint v)
        {
            if (IsStoring) mWriter!.Write(v);
            else v = Load(r => r.ReadUInt32());
        }

        /// <summary>
        /// A DWORD holding a count, flag or signed number.
        /// </summary>
        public void DWord(ref int v)
        {
            if (IsStoring) mWriter!.Write(v);
            else v = Load(r => r.ReadInt32());
        }

        /// <summary>
        /// A WORD (unsigned 16 bits).
        /// </summary>
        public void Word(ref int v)
        {
            if (IsStoring) mWriter!.Write(unchecked((ushort)v));
            else v = Load(r => r.ReadUInt16());
        }

        /// <summary>
        /// A BYTE.
        /// </summary>
        public void Byte(ref int v)
        {
            if (IsStoring) mWriter!.Write(unchecked((byte)v));
            else v = Load(r => r.ReadByte());
        }

        public void Double(ref double v)
        {
            if (IsStoring) mWriter!.Write(v);
            else v = Load(r => r.ReadDouble());
        }

        /// <summary>
        /// A CString: a BYTE length; 0xFF then a WORD length from 255 bytes on; 0xFF 0xFFFF then
        /// a DWORD length from 0xFFFE bytes on. The bytes are Shift_JIS; a string marked Unicode
        /// (0xFF 0xFFFE before the length) holds UTF-16 characters.
        /// </summary>
        public void String(ref string v)
        {
            if (IsStoring)
            {
                var bytes = mEncoding.GetBytes(v ?? "");
                WriteStringLength(bytes.Length);
                mWriter!.Write(bytes);
                return;
            }
            var (length, isUnicode) = ReadStringLength();
            var data = ReadBytes(isUnicode ? length * 2 : length);
            v = isUnicode ? Encoding.Unicode.GetString(data) : mEncoding.GetString(data);
        }

        /// <summary>
        /// A run of bytes whose length the caller knows.
        /// </summary>
        public void Bytes(ref byte[] v, int length)
        {
            if (IsStoring) mWriter!.Write(v);
            else v = ReadBytes(length);
        }

        private void WriteStringLength(int length)
        {
            if (length < 0xFF)
            {
                mWriter!.Write((byte)length);
            }
            else if (length < 0xFFFE)
            {
                mWriter!.Write((byte)0xFF);
                mWriter.Write((ushort)length);
            }
            else
            {
                mWriter!.Write((byte)0xFF);
                mWriter.Write((ushort)0xFFFF);
                mWriter.Write((uint)length);
            }
        }

        private (int length, bool isUnicode) ReadStringLength()
        {
            bool isUnicode = false;
            while (true)
            {
                int b = Load(r => r.ReadByte());
                if (b < 0xFF) return (b, isUnicode);
                int w = Load(r => r.ReadUInt16());
                if (w == 0xFFFE)
                {
                    // The Unicode mark: the real length follows in the same form.
                    if (isUnicode) throw new InvalidDataException("error : string length");
                    isUnicode = true;
                    continue;
                }
                if (w < 0xFFFF) return (w, isUnicode);
                uint dw = Load(r => r.ReadUInt32());
                if (dw > int.MaxValue) throw new InvalidDataException("error : string length");
                return ((int)dw, isUnicode);
            }
        }

        /// <summary>
        /// Reads exactly length bytes; a length beyond the end of the file is a broken file.
        /// </summary>
        private byte[] ReadBytes(int length)
        {
            if (length < 0 || length > mStream.Length - mStream.Position)
                throw new InvalidDataException("error : data size");
            return mReader!.ReadBytes(length);
        }

        private T Load<T>(Func<BinaryReader, T> read)
        {
            try
            {
                return read(mReader!);
            }
            catch (EndOfStreamException e)
            {
                throw new InvalidDataException("error : unexpected end of file", e);
            }
        }

        /// <summary>
        /// True when a loading archive has no byte left.
        /// </summary>
        public bool IsEndOfFile => !IsStoring && mStream.Position >= mStream.Length;
        #endregion

        #region objects
        /// <summary>
        /// A CObList: its count (a WORD, or 0xFFFF and a DWORD from 0xFFFF on), then each object
        /// with its tag. Loading appends to list; an object of another type than T, or a null
        /// one, is a broken file.
        /// </summary>
        public void ObList<T>(List<T> list) where T : JwwData
        {
            if (IsStoring)
            {
                if (list.Count < 0xFFFF)
                {
                    mWriter!.Write((ushort)list.Count);
                }
                else
                {
                    mWriter!.Write((ushort)0xFFFF);
                    mWriter.Write((uint)list.Count);
                }
                foreach (var o in list)
                {
                    WriteObject(o);
                }
                return;
            }
            uint count = Load(r => r.ReadUInt16());
            if (count == 0xFFFF) count = Load(r => r.ReadUInt32());
            for (uint i = 0; i < count; i++)
            {
                if (ReadObject() is not T o)
                    throw new InvalidDataException("error : object type");
                list.Add(o);
            }
        }

        private void WriteObject(JwwData o)
        {
            if (mStoredObjects.TryGetValue(o, out var index))
            {
                // An object already in the archive is written as its index only.
                WriteIndex(index);
                return;
            }
            var className = o.ClassName;
            if (mStoredClasses.TryGetValue(className, out var classIndex))
            {
                WriteIndex(BigClassTag | classIndex);
            }
            else
            {
                mWriter!.Write(NewClassTag);
                mWriter.Write(unchecked((ushort)Version));
                var name = Encoding.ASCII.GetBytes(className);
                mWriter.Write((ushort)name.Length);
                mWriter.Write(name);
                mStoredClasses[className] = mMapCount++;
            }
            mStoredObjects[o] = mMapCount++;
            o.Serialize(this);
        }

        /// <summary>
        /// An object or class index: in a WORD (a class with 0x8000 set) while it fits in 15 bits,
        /// otherwise 0x7FFF and a DWORD (a class with 0x80000000 set).
        /// </summary>
        private void WriteIndex(uint tag)
        {
            uint index = tag & ~BigClassTag;
            if (index < BigObjectTag)
            {
                mWriter!.Write((ushort)((tag & BigClassTag) != 0 ? ClassTag | index : index));
            }
            else
            {
                mWriter!.Write(BigObjectTag);
                mWriter.Write(tag);
            }
        }

        private JwwData? ReadObject()
        {
            ushort tag = Load(r => r.ReadUInt16());
            uint objTag = tag == BigObjectTag
                ? Load(r => r.ReadUInt32())
                : ((uint)(tag & ClassTag) << 16) | (uint)(tag & ~ClassTag);

            if ((objTag & BigClassTag) == 0)
            {
                // A reference to an object read before (or the null tag).
                if (objTag == NullTag) return null;
                if (objTag >= mLoadArray.Count || mLoadArray[(int)objTag] is not JwwData known)
                    throw new InvalidDataException("error : object index");
                return known;
            }

            string className;
            if (tag == NewClassTag)
            {
                _ = Load(r => r.ReadUInt16());      // schema
                int length = Load(r => r.ReadUInt16());
                className = Encoding.ASCII.GetString(ReadBytes(length));
                mLoadArray.Add(className);
            }
            else
            {
                uint classIndex = objTag & ~BigClassTag;
                if (classIndex >= mLoadArray.Count || mLoadArray[(int)classIndex] is not string name)
                    throw new InvalidDataException("error : class index");
                className = name;
            }

            var o = JwwData.Create(className) ?? throw new InvalidDataException("error : unknown class " + className);
            mLoadArray.Add(o);
            o.Serialize(this);
            return o;
        }
        #endregion
    }
}
