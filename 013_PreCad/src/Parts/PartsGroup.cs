/*
 * Identifies a parts file by its path; the title shown for it is the file name without its
 * extension, so a path ending in bolts.dat displays as bolts.
 */
using PreCad.Document.Serialize.ParSerialize;
using System.IO;
using PreCad.Utility;

namespace PreCad.Parts
{
    /// <summary>
    /// 部品グループ情報
    /// </summary>
    public class PartsGroup
    {
        /// <summary>
        /// グループ名
        /// </summary>
        public string Title => Path.GetFileNameWithoutExtension(FilePath);
        /// <summary>
        /// ファイルパス
        /// </summary>
        public string FilePath { get; }
        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="filePath"></param>
        public PartsGroup(string filePath)
        {
            FilePath = filePath;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Equality and hashing both use the exact path string, so paths that differ only in
            // letter case count as different groups.
            return obj is PartsGroup one && FilePath == one.FilePath;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return FilePath.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Title;
        }
    }
}
