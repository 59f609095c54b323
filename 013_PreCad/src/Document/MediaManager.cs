/*
 * Stores media bytes as files under "media" inside the page manager's temporary folder, and
 * records which media names belong to each drawing. DrawingName decides which set Write registers
 * new media into. PreparePageSerialize empties that drawing's set and selects it, so the Write
 * calls that follow rebuild the set from scratch. Media names are paths relative to the base
 * folder, and GetMediaPath rejects any name that resolves outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PreCad.Document
{
    internal class MediaManager
    {
        private readonly PageManager _pageManager;

        public Dictionary<string, HashSet<string>> PageMediaFilesMap { get; } = new();
        public string DrawingName { get; set; } = "";

        public MediaManager(PageManager pm)
        {
            _pageManager = pm;
        }

        public string? GetBaseFolder()
        {
            return _pageManager.TemporaryFolder?.FullPath;
        }

        /// <summary>
        /// Creates the folder on demand, so every caller gets a folder that exists.
        /// </summary>
        public string GetMediaFolder()
        {
            var folder = Path.Combine(GetBaseFolder(), "media");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// 指定したドキュメント名に対応するメディア名のセットを取得する。
        /// </summary>
        public HashSet<string> GetMediaSet(string drawingName)
        {
            // For an unknown drawing, a new empty set is returned but not stored, so adding to it
            // registers nothing.
            return PageMediaFilesMap.GetValueOrDefault(drawingName, new HashSet<string>());
        }

        /// <summary>
        /// メディアをすべて削除する。
        /// </summary>
        public void ClearAll()
        {
            // Clears the map but leaves DrawingName as it is, so later writes still go into the
            // last selected drawing.
            PreCad.Utility.FileUtility.DeleteFiles(GetMediaFolder(), true);
            PageMediaFilesMap.Clear();
        }

        public void PreparePageSerialize(string drawingName)
        {
            PageMediaFilesMap.Remove(drawingName);
            DrawingName = drawingName;
        }

        /// <summary>
        /// 画像ファイルを BaseFolder/media に格納し、name を返す
        /// </summary>
        public string Write(string? name, byte[] data, string? extension)
        {
            // Makes sure the media folder exists even when the caller passes its own name.
            GetMediaFolder();
            if (name == null)
            {
                // Generated names look like "media/<uuid>.png" when the extension is "png", or
                // "media/<uuid>" with no extension; a name supplied by the caller is used as
                // given.
                name = PreCad.Utility.General.GetUuid();
                if (extension != null)
                {
                    name += "." + extension;
                }
                name = ("media/" + name);
            }

            File.WriteAllBytes(GetMediaPath(name), data);
            AddMedia(name);
            return name;
        }

        public byte[] Read(string name)
        {
            return File.ReadAllBytes(GetMediaPath(name));
        }

        /// <summary>
        /// メディア名を BaseFolder 内のパスに解決する
        /// </summary>
        private string GetMediaPath(string name)
        {
            // Example: with base "/tmp/w", the name "media/a.png" resolves to "/tmp/w/media/a.png"
            // and is returned, while "../x" resolves outside the base and throws IOException. The
            // prefix comparison ignores case, and an empty base is compared against the current
            // directory.
            string? baseFolder = GetBaseFolder();
            string path = Path.Combine(baseFolder, name);
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // Adding the trailing separator stops a sibling such as "/tmp/wx" from passing the
            // prefix test for "/tmp/w".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Invalid media name: " + name);
            }
            return full;
        }

        /// <summary>
        /// メディアを登録する
        /// </summary>
        private void AddMedia(string mediaName)
        {
            // Registers under the current DrawingName; names are kept in a HashSet, so writing the
            // same name twice keeps a single entry.
            if (!PageMediaFilesMap.ContainsKey(DrawingName))
            {
                PageMediaFilesMap[DrawingName] = new HashSet<string>();
            }
            PageMediaFilesMap[DrawingName].Add(mediaName);
        }
    }
}
