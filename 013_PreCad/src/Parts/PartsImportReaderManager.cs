/*
 * Keeps one shared registry of parts import readers, filled as plugins register, and picks the
 * reader for a file by its extension. It also builds the file-dialog filter string: each reader's
 * name and extensions, followed by an all-files entry.
 */
using System.Collections.Generic;
using System.IO;

namespace PreCad.Parts
{
    internal class PartsImportReaderManager
    {
        private static PartsImportReaderManager mManager = null;

        public IEnumerable<IPartsImportReader> Readers => mReaders;

        public static PartsImportReaderManager GetInstance()
        {
            if (mManager == null)
            {
                mManager = new PartsImportReaderManager();
            }
            return mManager;
        }

        List<IPartsImportReader> mReaders = new List<IPartsImportReader>();

        public PartsImportReaderManager()
        {
        }

        public void AddReader(IPartsImportReader reader)
        {
            mReaders.Add(reader);
        }

        /// <summary>
        /// Extensions match without regard to case, and the first registered reader wins: for a.ABC
        /// the reader listing abc is returned. With no match the result is null.
        /// </summary>
        public IPartsImportReader GetReader(string path)
        {
            string ext = Path.GetExtension(path);
            foreach (var reader in Readers)
            {
                foreach (string extension in reader.GetSupportFileType().Extensions)
                {
                    if (ext.Equals("." + extension, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return reader;
                    }
                }
            }
            return null;
        }

        public string GetFilterString()
        {
            // ファイルフィルター文字列
            string filter = "";
            foreach (var reader in Readers)
            {
                string[] exts = reader.GetSupportFileType().Extensions;
                // Each reader must list at least one extension, because the first one is read
                // unconditionally; a reader named Foo with abc and def adds Foo|*.abc;*.def|.
                string allExt = "*." + exts[0];
                for (int i = 1; i < exts.Length; i++)
                {
                    allExt += ";*." + exts[i];
                }
                filter += reader.GetSupportFileType().Name + "|" + allExt + "|";
            }
            filter += "All files (*.*)|*.*";
            return filter;
        }

        public bool IsAcceptable(string path)
        {
            return GetReader(path) != null;
        }

        // とりあえず今は１種類のみできる
        public bool IsEnable()
        {
            return mReaders.Count > 0;
        }
    }
}
