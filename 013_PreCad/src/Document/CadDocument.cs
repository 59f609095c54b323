/*
 * Holds the single open drawing document: print info, pages, undo history, grid, variables and
 * paper size, plus the file path and dirty flag. NewDocument and Load both call ClearDocument
 * first, so undo history, the undo page buffer, the path and all pages are reset before anything
 * new is built. Save and a non-template Load record the path both in the document and in the
 * application settings. Only PathName and PaperSize raise PropertyChanged, and only when their
 * value really changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CadMath2D;
using PreCad.Utility;
using PreCad.Snap;
using PreCad.Document.Undo;
using PreCad.Document.Variable;

namespace PreCad.Document
{
    internal class CadDocument : INotifyPropertyChanged
    {
        public PrintInfo PrintInfo { get; } = new();
        internal PageManager PageManager { get; } = new();
        internal UndoManager UndoManager { get; } = new(UNDOBUFFER_SIZE_MAX);

        /// <summary>
        /// 用紙の長さ単位
        /// </summary>
        public static Dictionary<UnitOfLength, string> UnitOfLengthMap = new()
        {
            { UnitOfLength.Millimeter, "mm" },
            { UnitOfLength.Centimeter, "cm" },
            { UnitOfLength.Meter, "m" },
            { UnitOfLength.Inch, "in" }
        };

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a unit that has no entry in
        /// UnitOfLengthMap.
        /// </summary>
        public static string GetUnitOfLengthName(UnitOfLength uol)
        {
            return UnitOfLengthMap[uol];
        }

        /// <summary>
        /// Factor that turns a length in the given unit into paper length, with millimetre as 1.
        /// For example, 2 in becomes 2 × 25.4 = 50.8, and 3 cm becomes 30. Any unit not listed
        /// falls back to 1.
        /// </summary>
        public static double GetToPaperLengthRate(UnitOfLength uol) => uol switch
        {
            UnitOfLength.Millimeter => 1,
            UnitOfLength.Centimeter => 10,
            UnitOfLength.Meter => 1000,
            UnitOfLength.Inch => 25.4,
            _ => 1
        };

        internal Grid Grid { get; } = new();


        private const int UNDOBUFFER_SIZE_MAX = 16;

        /// <summary>
        /// Private, so instances come only from GetInstance; VariableManager is handed this
        /// document while it is still being constructed.
        /// </summary>
        private CadDocument()
        {
            VariableManager = new(this);
        }

        private string? mPathName;

        private static CadDocument? _document = null;

        /// <summary>
        /// The first call creates the document and every later call returns that same object.
        /// </summary>
        internal static CadDocument GetInstance()
        {
            _document ??= new CadDocument();
            return _document;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Setting this flag raises no PropertyChanged, so bound views are not told when it
        /// changes.
        /// </summary>
        public bool IsDocumentDirty
        {
            get;
            internal set;
        }

        public bool IsNew
        {
            get
            {
                // True until Save or a non-template Load sets a path; ClearDocument sets it back
                // to null.
                return mPathName == null;
            }
        }

        public string? PathName
        {
            get
            {
                return mPathName;
            }
            private set
            {
                if (mPathName != value)
                {
                    mPathName = value;
                    NotifyPropertyChanged(nameof(PathName));
                }
            }
        }

        /// <summary>
        /// Starts from the same settings-based size that NewDocument uses, so a fresh instance and
        /// a new document agree.
        /// </summary>
        private PaperSize mPaperSize = PaperSizeManager.GetPaperSize(new CadSize(Properties.Settings.Default.NewPaperWidth, Properties.Settings.Default.NewPaperHeight));

        public PaperSize PaperSize
        {
            get
            {
                return mPaperSize;
            }
            set
            {
                if (mPaperSize == value)
                {
                    return;
                }
                mPaperSize = value;
                NotifyPropertyChanged(nameof(PaperSize));
            }
        }

        internal VariableManager VariableManager { get; }

        /// <summary>
        /// Order matters: ClearDocument wipes pages and undo first, then the paper size is reset
        /// from settings, and only then is a fresh page created and made current.
        /// </summary>
        internal void NewDocument()
        {
            ClearDocument();
            CadSize size = new(Properties.Settings.Default.NewPaperWidth, Properties.Settings.Default.NewPaperHeight);
            PaperSize = PaperSizeManager.GetPaperSize(size);
            PageManager.NewDocument();
            PageManager.CurrentPage = PageManager.AddNewPage();
        }

        internal void ClearDocument()
        {
            IsDocumentDirty = false;
            UndoManager.Clear();
            // Null means ImportPage records nothing, because it adds to this buffer only when the
            // buffer exists.
            UndoPageBuffer = null;
            PathName = null;
            PageManager.ClearAllPages();
        }

        internal List<CadPage>? UndoPageBuffer { get; set; }

        /// <summary>
        /// With no current page, neither the document nor any page is marked dirty.
        /// </summary>
        internal void SetPageDirty()
        {
            if (PageManager.CurrentPage != null)
            {
                IsDocumentDirty = true;
                PageManager.CurrentPage.IsDirty = true;
            }
        }

        internal void CloseApp()
        {
            ClearDocument();
        }

        /// <summary>
        /// The current page is saved and cleared before func fills a new page. The new page is
        /// added, saved and recorded in UndoPageBuffer only when func returns true; otherwise it is
        /// dropped.
        /// </summary>
        internal void ImportPage(string title, System.Func<CadPage, bool> func)
        {
            DebugLog.Log(this, "ImportPage enter");

            PageManager.SaveCurrentPage();
            PageManager.ClearPage();
            CadPage new_page = PageManager.CreateNewPage(title);
            if (func.Invoke(new_page))
            {
                DebugLog.Log(this, "ImportPage func done");

                PageManager.Pages.Add(new_page);
                PageManager.SavePage(new_page, true);
                UndoPageBuffer?.Add(new_page);
            }

            DebugLog.Log(this, "ImportPage exit");

        }

        /// <summary>
        /// The writer runs first, so if Write throws, neither the settings nor PathName change.
        /// </summary>
        internal void Save(IDocumentWriter writer, string path)
        {
            writer.Write(path);
            Properties.Settings.Default.LastOpenedPath = path;
            PathName = path;
        }

        internal void Load(IDocumentReader reader, string path, bool asTemplate)
        {
            ClearDocument();
            PageManager.NewDocument();
            reader.Read(path);

            // A template load keeps PathName null, so the document stays IsNew and a later save
            // must pick a path.
            if (!asTemplate)
            {
                Properties.Settings.Default.LastOpenedPath = path;
                PathName = path;
            }
        }

        internal string GetLastPath()
        {
            // Falls back to the last path saved in settings when this document has none yet.
            return PathName ?? Properties.Settings.Default.LastOpenedPath;
        }
    }
}
