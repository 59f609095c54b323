using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using PreCad.Utility;

namespace PreCad.UI
{
    /// <summary>
    /// Recent-file entries of a menu. Placed among the items of a MenuItem, it inserts one item per
    /// file right after itself each time that menu opens, newest first; the separator itself shows
    /// only while there are files. UseXmlPersister keeps the list in an XML file.
    /// </summary>
    /// <example>
    /// <code>&lt;ui:RecentFileList x:Name="RecentFileList" /&gt;</code>
    /// </example>
    public class RecentFileList : Separator
    {
        /// <summary>
        /// Arguments of MenuClick: the path of the chosen file.
        /// </summary>
        public class MenuClickEventArgs : EventArgs
        {
            public MenuClickEventArgs(string filepath)
            {
                Filepath = filepath;
            }

            public string Filepath { get; }
        }

        /// <summary>
        /// Raised when one of the file items is clicked.
        /// </summary>
        public event EventHandler<MenuClickEventArgs>? MenuClick;

        private const int MaxNumberOfFiles = 9;

        /// <summary>
        /// Paths longer than this are shown shortened, with the middle folders as "...".
        /// </summary>
        private const int MaxPathLength = 50;

        private readonly List<string> mFiles = new();
        private readonly List<MenuItem> mFileMenuItems = new();
        private string? mPersistPath;
        private MenuItem? mParentMenu;

        public RecentFileList()
        {
            Visibility = Visibility.Collapsed;
            Loaded += (s, e) => HookParentMenu();
        }

        /// <summary>
        /// Reads the list from the XML file at <paramref name="filepath"/> and writes every change
        /// back there. A missing or unreadable file starts an empty list.
        /// </summary>
        public void UseXmlPersister(string filepath)
        {
            mPersistPath = filepath;
            mFiles.Clear();
            try
            {
                if (File.Exists(filepath))
                {
                    var doc = XDocument.Load(filepath);
                    foreach (var e in doc.Root?.Elements("RecentFile") ?? Enumerable.Empty<XElement>())
                    {
                        var path = e.Value;
                        if (!string.IsNullOrEmpty(path) && !mFiles.Contains(path, StringComparer.OrdinalIgnoreCase))
                        {
                            mFiles.Add(path);
                        }
                    }
                    TrimList();
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log(this, "UseXmlPersister: " + ex);
                mFiles.Clear();
            }
            HookParentMenu();
        }

        /// <summary>
        /// Puts the path at the top of the list; an entry for the same path moves up.
        /// </summary>
        public void InsertFile(string filepath)
        {
            mFiles.RemoveAll(x => string.Equals(x, filepath, StringComparison.OrdinalIgnoreCase));
            mFiles.Insert(0, filepath);
            TrimList();
            Save();
        }

        private void TrimList()
        {
            if (mFiles.Count > MaxNumberOfFiles)
            {
                mFiles.RemoveRange(MaxNumberOfFiles, mFiles.Count - MaxNumberOfFiles);
            }
        }

        private void Save()
        {
            if (mPersistPath == null)
            {
                return;
            }
            try
            {
                var folder = Path.GetDirectoryName(mPersistPath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                var doc = new XDocument(new XElement("RecentFiles", mFiles.Select(x => new XElement("RecentFile", x))));
                doc.Save(mPersistPath);
            }
            catch (Exception ex)
            {
                DebugLog.Log(this, "Save: " + ex);
            }
        }

        private void HookParentMenu()
        {
            if (mParentMenu != null || Parent is not MenuItem menu)
            {
                return;
            }
            mParentMenu = menu;
            mParentMenu.SubmenuOpened += ParentMenu_SubmenuOpened;
        }

        /// <summary>
        /// Rebuilds the file items each time the menu opens. SubmenuOpened also bubbles up from
        /// submenus, so only the menu's own opening counts.
        /// </summary>
        private void ParentMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != mParentMenu || mParentMenu == null)
            {
                return;
            }

            foreach (var item in mFileMenuItems)
            {
                mParentMenu.Items.Remove(item);
            }
            mFileMenuItems.Clear();

            Visibility = mFiles.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

            int index = mParentMenu.Items.IndexOf(this);
            for (int i = 0; i < mFiles.Count; i++)
            {
                var path = mFiles[i];
                var item = new MenuItem
                {
                    // The number is the access key; underscores of the path are doubled so they
                    // are shown and not taken as access keys.
                    Header = $"_{i + 1} {ShortenPath(path).Replace("_", "__")}",
                    ToolTip = path,
                };
                item.Click += (s, a) => MenuClick?.Invoke(this, new MenuClickEventArgs(path));
                mParentMenu.Items.Insert(++index, item);
                mFileMenuItems.Add(item);
            }
        }

        /// <summary>
        /// For example C:\Users\me\Documents\work\2024\plan.pcad becomes C:\...\2024\plan.pcad when
        /// it is too long; the file name is always kept whole.
        /// </summary>
        private string ShortenPath(string path)
        {
            if (path.Length <= MaxPathLength)
            {
                return path;
            }
            var parts = path.Split(Path.DirectorySeparatorChar);
            if (parts.Length <= 2)
            {
                return path;
            }
            var head = parts[0];
            var tail = parts[^1];
            // Folders are added back from the file name upwards while they fit.
            for (int i = parts.Length - 2; i > 0; i--)
            {
                var candidate = parts[i] + Path.DirectorySeparatorChar + tail;
                if (head.Length + 4 + candidate.Length > MaxPathLength)
                {
                    break;
                }
                tail = candidate;
            }
            return head + Path.DirectorySeparatorChar + "..." + Path.DirectorySeparatorChar + tail;
        }
    }
}
