using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PreCad.Document.Serialize;
using PreCad.Utility;

namespace PreCad.Document
{
    /// <summary>
    /// The pages of the open document and the sheets and layers of the page being shown. Only the
    /// current page is held in memory (Sheets, Layers, CurrentSheet, CurrentLayer); every page,
    /// the current one included, also has its own drawing file ("precad_document" text) named by
    /// its DrawingName in the temporary folder. Switching the current page saves the page being
    /// left when it is dirty and loads the new one from its file, and a new Sheets and Layers
    /// collection replaces the old ones.
    /// </summary>
    internal class PageManager : INotifyPropertyChanged
    {
        private ObservableCollection<Sheet> mSheets;
        private ObservableCollection<CadLayer> mLayers;
        private CadPage? mCurrentPage;
        private Sheet? mCurrentSheet;
        private CadLayer? mCurrentLayer;
        private Exception? mPageException;
        private bool mIsPageSerializing;
        private int mDrawingNumber = 0;

        public PageManager()
        {
            MediaManager = new MediaManager(this);
            Pages.CollectionChanged += (s, e) => TrackItems(e, PageItem_PropertyChanged);
            mSheets = CreateSheetCollection(Array.Empty<Sheet>());
            mLayers = CreateLayerCollection(Array.Empty<CadLayer>());
        }

        #region プロパティ

        /// <summary>
        /// Holds the drawing files of the pages and the media folder; null until NewDocument.
        /// </summary>
        public TemporaryFolder? TemporaryFolder { get; private set; }

        public MediaManager MediaManager { get; }

        public ObservableCollection<CadPage> Pages { get; } = NewPageList();

        /// <summary>
        /// Make the lists that the window binds: Pages, and the Sheets and Layers that each page switch
        /// replaces. App sets them to make DispatchObservableCollections of the window's thread, so that
        /// a load may change the lists from its task; without the window they are plain collections.
        /// </summary>
        internal static Func<ObservableCollection<CadPage>> NewPageList { get; set; } = () => new();
        internal static Func<ObservableCollection<Sheet>> NewSheetList { get; set; } = () => new();
        internal static Func<ObservableCollection<CadLayer>> NewLayerList { get; set; } = () => new();

        /// <summary>
        /// The sheets of the current page (index 0 is the bottom one).
        /// </summary>
        public ObservableCollection<Sheet> Sheets => mSheets;

        /// <summary>
        /// The layers of the current page (index 0 is the bottom one).
        /// </summary>
        public ObservableCollection<CadLayer> Layers => mLayers;

        /// <summary>
        /// Setting it switches pages at once: the page being left is saved to its drawing file
        /// when dirty, and the new page is loaded from its file. Null empties the sheets and
        /// layers.
        /// </summary>
        public CadPage? CurrentPage
        {
            get => mCurrentPage;
            set
            {
                if (mCurrentPage == value)
                {
                    return;
                }
                SaveCurrentPage();
                var loaded = value == null ? null : ReadDrawing(value);
                ApplyPage(value, loaded);
            }
        }

        public Sheet? CurrentSheet
        {
            get => mCurrentSheet;
            set
            {
                if (mCurrentSheet == value)
                {
                    return;
                }
                mCurrentSheet = value;
                NotifyPropertyChanged(nameof(CurrentSheet));
            }
        }

        public CadLayer? CurrentLayer
        {
            get => mCurrentLayer;
            set
            {
                if (mCurrentLayer == value)
                {
                    return;
                }
                mCurrentLayer = value;
                NotifyPropertyChanged(nameof(CurrentLayer));
            }
        }

        /// <summary>
        /// The error of the last page switch made by SetCurrentPageAsync.
        /// </summary>
        public Exception? PageException
        {
            get => mPageException;
            private set
            {
                mPageException = value;
                NotifyPropertyChanged(nameof(PageException));
            }
        }

        /// <summary>
        /// True while SetCurrentPageAsync saves and loads pages.
        /// </summary>
        public bool IsPageSerializing
        {
            get => mIsPageSerializing;
            private set
            {
                if (mIsPageSerializing == value)
                {
                    return;
                }
                mIsPageSerializing = value;
                NotifyPropertyChanged(nameof(IsPageSerializing));
            }
        }

        /// <summary>
        /// Called when a property of a layer of the current page changes.
        /// </summary>
        public Action<CadLayer, PropertyChangedEventArgs>? OnLayerItemPropertyChanged { get; set; }

        /// <summary>
        /// Called when a property of a sheet of the current page changes.
        /// </summary>
        public Action<Sheet, PropertyChangedEventArgs>? OnSheetItemPropertyChanged { get; set; }

        /// <summary>
        /// Called when a property of a page changes.
        /// </summary>
        public Action<CadPage, PropertyChangedEventArgs>? OnPageItemPropertyChanged { get; set; }

        #endregion

        #region ドキュメント

        /// <summary>
        /// Starts an empty document: no pages, and a new temporary folder for the drawing files
        /// and media.
        /// </summary>
        public void NewDocument()
        {
            ClearAllPages();
            TemporaryFolder = new TemporaryFolder();
        }

        /// <summary>
        /// Drops every page, the drawing files and the media, and the temporary folder itself.
        /// </summary>
        public void ClearAllPages()
        {
            ClearPage();
            Pages.Clear();
            if (TemporaryFolder != null)
            {
                MediaManager.ClearAll();
                TemporaryFolder.Dispose();
                TemporaryFolder = null;
            }
            MediaManager.PageMediaFilesMap.Clear();
        }

        /// <summary>
        /// Empties the sheets and layers and leaves no current page, without saving. The pages
        /// and their drawing files stay.
        /// </summary>
        public void ClearPage()
        {
            ApplyPage(null, null);
        }

        #endregion

        #region ページ

        /// <summary>
        /// A new page with its own drawing name; it is neither added to Pages nor saved. A null
        /// title gets one made from the page count.
        /// </summary>
        public CadPage CreateNewPage(string? title)
        {
            return new CadPage(title ?? GetNewPageTitle(), GetNewDrawingName());
        }

        /// <summary>
        /// Creates a page holding one new sheet and one new layer, saves it to its drawing file
        /// and inserts it at pos (a negative or too large pos appends). The current page does not
        /// change.
        /// </summary>
        public CadPage AddNewPage(int pos = -1)
        {
            var page = CreateNewPage(null);
            // The names only have to be unique within the new page.
            var sheet = CreateNewSheet(GetNumberedName(Properties.Resources.Sheet, _ => false));
            var layer = CreateNewLayer(GetNumberedName(Properties.Resources.Layer, _ => false));
            WriteDrawing(page, new[] { sheet }, new[] { layer }, sheet, layer);
            InsertPage(pos, page);
            return page;
        }

        /// <summary>
        /// Inserts the page at pos; a negative or too large pos appends.
        /// </summary>
        public void InsertPage(int pos, CadPage page)
        {
            if (pos < 0 || pos > Pages.Count)
            {
                Pages.Add(page);
            }
            else
            {
                Pages.Insert(pos, page);
            }
        }

        /// <summary>
        /// Removes the page and returns where it was, or -1 when it is not in Pages. Its drawing
        /// file is kept, so the page can be inserted again (undo). Removing the current page makes
        /// the page that took its place current (the new last page when it was the last one).
        /// </summary>
        public int RemovePage(CadPage page)
        {
            int i = Pages.IndexOf(page);
            if (i < 0)
            {
                return -1;
            }
            Pages.RemoveAt(i);
            if (page == mCurrentPage)
            {
                CurrentPage = Pages.Count == 0 ? null : Pages[Math.Min(i, Pages.Count - 1)];
            }
            return i;
        }

        /// <summary>
        /// A copy of the page with its own drawing file holding the same sheets, layers and shapes;
        /// it is not added to Pages. With copyTitle the copy keeps the title, otherwise it gets a
        /// new one.
        /// </summary>
        public CadPage ClonePage(CadPage page, bool copyTitle)
        {
            if (page == mCurrentPage)
            {
                SavePage(page, false);
            }
            var newPage = CreateNewPage(copyTitle ? page.Title : null);
            File.Copy(GetDrawingFullPath(page), GetDrawingFullPath(newPage), true);
            // 複製したページも同じメディアを参照する
            MediaManager.PageMediaFilesMap[newPage.DrawingName!] = new HashSet<string>(MediaManager.GetMediaSet(page.DrawingName!));
            newPage.IsDirty = false;
            return newPage;
        }

        public CadPage? GetPageByDrawingName(string drawingName)
        {
            return Pages.FirstOrDefault(p => p.DrawingName == drawingName);
        }

        /// <summary>
        /// Makes each page current in turn and calls f with it and its index; stops when f returns
        /// false. The page that was current is current again afterwards.
        /// </summary>
        /// <returns>false when f stopped the enumeration</returns>
        public bool EnumPage(Func<CadPage, int, bool> f)
        {
            var saved = mCurrentPage;
            try
            {
                for (int i = 0; i < Pages.Count; i++)
                {
                    var page = Pages[i];
                    CurrentPage = page;
                    if (!f(page, i))
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                CurrentPage = saved;
            }
        }

        /// <summary>
        /// Switches the current page like CurrentPage, but saves and reads the drawing files on a
        /// worker task. IsPageSerializing is true meanwhile; a failure is reported through
        /// PageException and leaves the current page as it was.
        /// </summary>
        public async Task SetCurrentPageAsync(CadPage page)
        {
            if (mCurrentPage == page || mIsPageSerializing)
            {
                return;
            }
            IsPageSerializing = true;
            try
            {
                var old = mCurrentPage;
                var loaded = await Task.Run(() =>
                {
                    if (old != null)
                    {
                        SavePage(old, false);
                    }
                    return ReadDrawing(page);
                });
                ApplyPage(page, loaded);
            }
            catch (Exception e)
            {
                PageException = e;
            }
            finally
            {
                IsPageSerializing = false;
            }
        }

        /// <summary>
        /// Saves the current page to its drawing file when it is dirty.
        /// </summary>
        public void SaveCurrentPage()
        {
            if (mCurrentPage != null)
            {
                SavePage(mCurrentPage, false);
            }
        }

        /// <summary>
        /// Writes the sheets and layers in memory to the page's drawing file, when the page is
        /// dirty or force is set, and marks the page clean. The sheets and layers are written as
        /// they are, so page must be the page they belong to (the current page, or a page just
        /// filled after ClearPage).
        /// </summary>
        public void SavePage(CadPage page, bool force)
        {
            if (!force && !page.IsDirty)
            {
                return;
            }
            var path = GetDrawingFullPath(page);
            using (var sw = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                new PreCadWriter(this).Write(sw, page.DrawingName!);
            }
            page.IsDirty = false;
        }

        /// <summary>
        /// The drawing file of the page in the temporary folder.
        /// </summary>
        public string GetDrawingFullPath(CadPage page)
        {
            TemporaryFolder ??= new TemporaryFolder();
            return Path.Combine(TemporaryFolder.FullPath, page.DrawingName!);
        }

        #endregion

        #region シート

        /// <summary>
        /// A new sheet; it is not added to Sheets. A null name gets an unused one.
        /// </summary>
        public Sheet CreateNewSheet(string? name = null)
        {
            return new Sheet(name ?? GetNewSheetName(Properties.Resources.Sheet));
        }

        /// <summary>
        /// Inserts the sheet at pos; a negative or too large pos appends (on top).
        /// </summary>
        public void InsertSheet(int pos, Sheet sheet)
        {
            if (pos < 0 || pos > Sheets.Count)
            {
                Sheets.Add(sheet);
            }
            else
            {
                Sheets.Insert(pos, sheet);
            }
        }

        /// <summary>
        /// Removes the sheet and returns where it was, or -1.
        /// </summary>
        public int RemoveSheet(Sheet sheet)
        {
            int i = Sheets.IndexOf(sheet);
            if (i >= 0)
            {
                Sheets.RemoveAt(i);
            }
            return i;
        }

        /// <summary>
        /// A copy of the sheet, with copies of its shapes on every layer, under an unused name
        /// ("name[1]" ...); it is not added to Sheets.
        /// </summary>
        public Sheet CloneSheet(Sheet sheet)
        {
            // 縮尺は編集可能な間に設定し、図形を入れてから編集可否を写す
            var to = new Sheet(GetUniqueName(sheet.Name, IsSheetNameUsed), sheet.Visible, sheet.Printable, true);
            to.SetScale(sheet.GetScale(), true);
            foreach (var layer in Layers)
            {
                foreach (var shape in sheet.GetShapes(layer))
                {
                    to.GetShapes(layer).Add(shape.Clone());
                }
            }
            to.Editable = sheet.Editable;
            return to;
        }

        /// <summary>
        /// The first sheet with that name, or null.
        /// </summary>
        public Sheet? GetSheet(string name)
        {
            return Sheets.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// A name can be given to a sheet when it is not blank and no sheet has it.
        /// </summary>
        public bool IsSheetNameValid(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && !IsSheetNameUsed(name);
        }

        /// <summary>
        /// baseName followed by the smallest number from 1 that no sheet has, e.g. "Sheet2".
        /// </summary>
        public string GetNewSheetName(string baseName)
        {
            return GetNumberedName(baseName, IsSheetNameUsed);
        }

        #endregion

        #region レイヤー

        /// <summary>
        /// A new layer; it is not added to Layers. A null name gets an unused one.
        /// </summary>
        public CadLayer CreateNewLayer(string? name)
        {
            return new CadLayer() { Name = name ?? GetNewLayerName(Properties.Resources.Layer) };
        }

        /// <summary>
        /// Inserts the layer at pos; a negative or too large pos appends (on top).
        /// </summary>
        public void InsertLayer(int pos, CadLayer layer)
        {
            if (pos < 0 || pos > Layers.Count)
            {
                Layers.Add(layer);
            }
            else
            {
                Layers.Insert(pos, layer);
            }
        }

        /// <summary>
        /// Removes the layer from Layers and returns where it was, or -1. Its shapes are left to
        /// the caller, which takes them out of the sheets first.
        /// </summary>
        public int RemoveLayer(CadLayer layer)
        {
            int i = Layers.IndexOf(layer);
            if (i >= 0)
            {
                Layers.RemoveAt(i);
            }
            return i;
        }

        /// <summary>
        /// A copy of the layer under an unused name ("name[1]" ...), holding copies of the layer's
        /// shapes on every sheet; it is not added to Layers.
        /// </summary>
        public CadLayer CloneLayer(CadLayer layer)
        {
            var to = new CadLayer();
            CadLayer.CopyProperties(to, layer);
            to.Name = GetUniqueName(layer.Name, IsLayerNameUsed);
            foreach (var sheet in Sheets)
            {
                foreach (var shape in sheet.GetShapes(layer))
                {
                    sheet.GetShapes(to).Add(shape.Clone());
                }
            }
            return to;
        }

        /// <summary>
        /// The first layer with that name, or null.
        /// </summary>
        public CadLayer? GetLayer(string name)
        {
            return Layers.FirstOrDefault(l => l.Name == name);
        }

        /// <summary>
        /// A name can be given to a layer when it is not blank and no layer has it.
        /// </summary>
        public bool IsNewLayerNameValid(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && !IsLayerNameUsed(name);
        }

        /// <summary>
        /// baseName followed by the smallest number from 1 that no layer has, e.g. "Layer3".
        /// </summary>
        public string GetNewLayerName(string baseName)
        {
            return GetNumberedName(baseName, IsLayerNameUsed);
        }

        #endregion

        #region 非公開

        /// <summary>
        /// What a drawing file holds.
        /// </summary>
        private sealed class Drawing
        {
            public List<Sheet> Sheets = new();
            public List<CadLayer> Layers = new();
            public Sheet? CurrentSheet;
            public CadLayer? CurrentLayer;
        }

        private Drawing ReadDrawing(CadPage page)
        {
            var reader = new PreCadReader(this);
            reader.Read(GetDrawingFullPath(page));
            return new Drawing
            {
                Sheets = reader.Sheets,
                Layers = reader.Layers,
                // A file naming no current sheet or layer (or one that is not there) starts at the
                // first one.
                CurrentSheet = reader.CurrentSheet ?? reader.Sheets.FirstOrDefault(),
                CurrentLayer = reader.CurrentLayer ?? reader.Layers.FirstOrDefault(),
            };
        }

        /// <summary>
        /// Makes page current with the sheets and layers read from its file (null page: nothing),
        /// in new collections, and tells the listeners.
        /// </summary>
        private void ApplyPage(CadPage? page, Drawing? drawing)
        {
            mSheets = CreateSheetCollection(drawing?.Sheets ?? (IEnumerable<Sheet>)Array.Empty<Sheet>());
            mLayers = CreateLayerCollection(drawing?.Layers ?? (IEnumerable<CadLayer>)Array.Empty<CadLayer>());
            mCurrentSheet = drawing?.CurrentSheet;
            mCurrentLayer = drawing?.CurrentLayer;
            mCurrentPage = page;
            if (page != null)
            {
                page.IsDirty = false;
            }
            NotifyPropertyChanged(nameof(Sheets));
            NotifyPropertyChanged(nameof(Layers));
            NotifyPropertyChanged(nameof(CurrentSheet));
            NotifyPropertyChanged(nameof(CurrentLayer));
            NotifyPropertyChanged(nameof(CurrentPage));
        }

        /// <summary>
        /// Writes the given sheets and layers as the page's drawing, keeping the ones in memory.
        /// PreCadWriter writes what this manager holds, so they are swapped in for the write.
        /// </summary>
        private void WriteDrawing(CadPage page, IEnumerable<Sheet> sheets, IEnumerable<CadLayer> layers, Sheet? currentSheet, CadLayer? currentLayer)
        {
            var (s, l, cs, cl) = (mSheets, mLayers, mCurrentSheet, mCurrentLayer);
            try
            {
                mSheets = new ObservableCollection<Sheet>(sheets);
                mLayers = new ObservableCollection<CadLayer>(layers);
                mCurrentSheet = currentSheet;
                mCurrentLayer = currentLayer;
                SavePage(page, true);
            }
            finally
            {
                (mSheets, mLayers, mCurrentSheet, mCurrentLayer) = (s, l, cs, cl);
            }
        }

        private ObservableCollection<Sheet> CreateSheetCollection(IEnumerable<Sheet> sheets)
        {
            var c = NewSheetList();
            c.CollectionChanged += (s, e) => TrackItems(e, SheetItem_PropertyChanged);
            foreach (var sheet in sheets)
            {
                c.Add(sheet);
            }
            return c;
        }

        private ObservableCollection<CadLayer> CreateLayerCollection(IEnumerable<CadLayer> layers)
        {
            var c = NewLayerList();
            c.CollectionChanged += (s, e) => TrackItems(e, LayerItem_PropertyChanged);
            foreach (var layer in layers)
            {
                c.Add(layer);
            }
            return c;
        }

        /// <summary>
        /// Listens to the items that come into a collection and stops listening to those that
        /// leave it.
        /// </summary>
        private static void TrackItems(NotifyCollectionChangedEventArgs e, PropertyChangedEventHandler handler)
        {
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= handler;
                }
            }
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += handler;
                }
            }
        }

        // Clear() reports no old items, so items are also checked to be still in the collection.
        private void PageItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is CadPage page && Pages.Contains(page))
            {
                OnPageItemPropertyChanged?.Invoke(page, e);
            }
        }

        private void SheetItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is Sheet sheet && mSheets.Contains(sheet))
            {
                OnSheetItemPropertyChanged?.Invoke(sheet, e);
            }
        }

        private void LayerItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is CadLayer layer && mLayers.Contains(layer))
            {
                OnLayerItemPropertyChanged?.Invoke(layer, e);
            }
        }

        private bool IsSheetNameUsed(string name) => Sheets.Any(s => s.Name == name);

        private bool IsLayerNameUsed(string name) => Layers.Any(l => l.Name == name);

        /// <summary>
        /// baseName + n for the smallest n from 1 that is not used.
        /// </summary>
        private static string GetNumberedName(string baseName, Func<string, bool> isUsed)
        {
            for (int n = 1; ; n++)
            {
                var name = baseName + n;
                if (!isUsed(name))
                {
                    return name;
                }
            }
        }

        /// <summary>
        /// name itself when unused, else name with the smallest bracketed number that is unused:
        /// "name[1]", "name[2]" ...
        /// </summary>
        internal static string GetUniqueName(string name, Func<string, bool> isUsed)
        {
            if (!isUsed(name))
            {
                return name;
            }
            for (int n = 1; ; n++)
            {
                var candidate = $"{name}[{n}]";
                if (!isUsed(candidate))
                {
                    return candidate;
                }
            }
        }

        private string GetNewPageTitle()
        {
            return Properties.Resources.Page + (Pages.Count + 1);
        }

        /// <summary>
        /// A drawing name that no page and no file in the temporary folder has (removed pages
        /// keep their files for undo).
        /// </summary>
        private string GetNewDrawingName()
        {
            while (true)
            {
                var name = "drawing" + (++mDrawingNumber);
                if (Pages.Any(p => p.DrawingName == name))
                {
                    continue;
                }
                if (TemporaryFolder != null && File.Exists(Path.Combine(TemporaryFolder.FullPath, name)))
                {
                    continue;
                }
                return name;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
