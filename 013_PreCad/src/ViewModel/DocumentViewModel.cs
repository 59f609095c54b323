/*
 * Adapts a single CadDocument, taken from CadDocument.GetInstance, to the editor's bindings and
 * menu commands. It exposes the current page, sheet and layer, routes command strings to document
 * changes, and runs hit tests and shape capture against the current sheet. The constructor
 * subscribes to the document's and its PageManager's change events and re-raises them as this view
 * model's own notifications, so most setters here only write through to PageManager. Document
 * edits add nodes to the document's UndoManager and mark the page or document dirty. Sheet and
 * layer enumeration underlies extents, invalidation, hit-testing and capture.
 */
using CadMath2D;

using PreCad.Document;
using PreCad.Document.Undo;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI;
using PreCad.UI.Dialog;
using PreCad.UI.PropertyEditor;
using PreCad.UI.ShapeEditor;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace PreCad.ViewModel
{
#nullable disable
    /// <summary>
    /// Apart from the controllers below, this class holds no document state of its own. Every page,
    /// sheet and layer value is read through Document.PageManager on each access, so results follow
    /// PageManager as soon as its current page changes.
    /// </summary>
    internal class DocumentViewModel : ViewModelBase
    {
        private readonly DrawController dc;
        /// <summary>
        /// Built in the constructor from Document, with its printer chosen from the saved
        /// PrinterName setting; CloseApp and the print dialog both use it.
        /// </summary>
        private readonly Print.PrintController mPrintController;
        /// <summary>
        /// Receives the file commands; OnApplicationClosing switches its IsAsyncMode off for the
        /// duration of the save prompt.
        /// </summary>
        private readonly FileController mFileController;

        /// <summary>
        /// Fetched once from CadDocument.GetInstance when the view model is constructed; as a
        /// get-only property it is never reassigned, and all page, print and undo state is read
        /// through it.
        /// </summary>
        public CadDocument Document { get; } = CadDocument.GetInstance();

        public DocumentViewModel(DrawController dc)
        {
            this.dc = dc;

            // Re-raises WindowTitle when PathName changes, because WindowTitle is computed from
            // PathName and has no setter. PaperSize is redrawn and forwarded because the document
            // may change it without going through this class's PaperSize setter.
            this.Document.PropertyChanged += new PropertyChangedEventHandler((sender, e) =>
            {
                switch (e.PropertyName)
                {
                    case "PathName": OnPropertyChanged("WindowTitle"); break;
                    case "PaperSize": // PaperSizeはDocumentが変更することがある。
                        dc.InvalidateView(true);
                        OnPropertyChanged("PaperSize");
                        break;
                    default:
                        break;
                }
            });

            // Translates PageManager changes into view-model notifications. A page switch changes
            // which sheets and layers are current, so it raises five names, restarts the current
            // tool and redraws; a sheet switch also restarts the tool, while a layer switch only
            // redraws and notifies.
            this.Document.PageManager.PropertyChanged += new PropertyChangedEventHandler((sender, e) =>
            {
                switch (e.PropertyName)
                {
                    case "PageException":
                        // The handler also runs when PageException is cleared, so only a non-null
                        // exception is shown.
                        if (this.Document.PageManager.PageException != null)
                        {
                            dc.UIManager.ShowErrorMessage(this.Document.PageManager.PageException);
                        }
                        break;
                    // The waiting state entered here is what makes the CurrentPageUI setter ignore
                    // page picks while PageManager reports IsPageSerializing.
                    case "IsPageSerializing":
                        if (this.Document.PageManager.IsPageSerializing)
                        {
                            dc.UIManager.EnterWaitingState();
                        }
                        else
                        {
                            dc.UIManager.ExitWaitingState();
                        }
                        break;
                    case "CurrentPage":
                        OnPropertyChanged("CurrentPage");
                        OnPropertyChanged("CurrentPageNumber");
                        OnPropertyChanged("CurrentPageUI");
                        OnPropertyChanged("Sheets");
                        OnPropertyChanged("Layers");
                        dc.CurrentTool.Restart();
                        dc.InvalidateView(true);
                        break;
                    case "CurrentSheet":
                        OnPropertyChanged("CurrentSheet");
                        dc.CurrentTool.Restart();
                        dc.InvalidateView(true);
                        break;
                    case "CurrentLayer":
                        OnPropertyChanged("CurrentLayer");
                        dc.InvalidateView(true);
                        break;
                    case "Layers":
                        OnPropertyChanged("Layers");
                        break;
                    case "Sheets":
                        OnPropertyChanged("Sheets");
                        break;
                }
            });

            // Per-layer property changes decide between dirtying and redrawing: Editable and
            // Visible need both, Name and Printable only change saved data, and any other property
            // is treated as a display change that is redrawn without dirtying the page.
            this.Document.PageManager.OnLayerItemPropertyChanged = (layer, prop) =>
            {
                switch (prop.PropertyName)
                {
                    case "Editable":
                    case "Visible":
                        this.Document.SetPageDirty();
                        dc.InvalidateView(true);
                        break;
                    case "Name":
                    case "Printable":
                        this.Document.SetPageDirty();
                        break;
                    default:
                        dc.InvalidateView(true);
                        break;
                }
            };

            // Same split as for layers: Editable and Visible dirty the page and redraw, Name and
            // Printable only dirty it, and anything else only redraws.
            this.Document.PageManager.OnSheetItemPropertyChanged = (sheet, prop) =>
            {
                switch (prop.PropertyName)
                {
                    case "Editable":
                    case "Visible":
                        this.Document.SetPageDirty();
                        dc.InvalidateView(true);
                        break;
                    case "Name":
                    case "Printable":
                        this.Document.SetPageDirty();
                        break;
                    default:
                        dc.InvalidateView(true);
                        break;
                }
            };

            this.Document.PageManager.OnPageItemPropertyChanged = (sheet, prop) =>
            {
                // Only a Title change is handled, and it is raised as CurrentPage so that bindings
                // showing the current page's title refresh.
                if (prop.PropertyName == "Title") OnPropertyChanged("CurrentPage");
            };

            this.mFileController = new FileController(dc);

            this.mPrintController = new Print.PrintController(this.Document);

            // Any exception from SetPrinter or RestorePrinterSetting is logged and swallowed, so a
            // printer problem does not stop the view model from being constructed.
            try
            {
                this.mPrintController.SetPrinter(Settings.Default.PrinterName);
                this.mPrintController.RestorePrinterSetting();
            }
            catch (Exception e)
            {
                DebugLog.Log(this, e.ToString());
            }
        }

        /// <summary>
        /// True only when a page, a sheet and a layer are all current. Sheets and Layers are null
        /// until a page is current, so callers can test this before touching them.
        /// </summary>
        public bool IsDocumentReady
        {
            get
            {
                return (CurrentLayer != null) && (CurrentSheet != null) && (CurrentPage != null);
            }
        }

        public string WindowTitle
        {
            get { return "PreCad " + this.Document.PathName; }
        }

        /// <summary>
        /// 元に戻す/Redo管理クラス
        /// </summary>
        public UndoManager UndoManager { get { return this.Document.UndoManager; } }

        /// <summary>
        /// 用紙サイズ(A4,B4...)
        /// </summary>
        public PaperSize PaperSize
        {
            get { return this.Document.PaperSize; }
            // Notifies immediately; if the document also raises PaperSize, the constructor's
            // handler redraws and notifies the same name a second time.
            set
            {
                this.Document.PaperSize = value;
                OnPropertyChanged("PaperSize");
            }
        }

        /// <summary>
        /// 表示中のページ
        /// アンドゥ操作を行わないので、ツールバーや一覧から直接参照したいとき使用されます。
        /// </summary>
        public CadPage CurrentPageUI
        {
            get { return this.Document.PageManager.CurrentPage; }
            set
            {
                // Picks are dropped while in the waiting state, which the constructor's handler
                // enters while PageManager.IsPageSerializing is true, so selections made during
                // that time have no effect.
                if (dc.UIManager.IsWaitingState)
                {
                    return;
                }
                // A null pick and re-picking the page already shown both return here, so neither
                // records an undo node.
                if (value == null) { return; }
                if (this.Document.PageManager.CurrentPage == value) { return; }
                CadPage oldCurrentPage = this.Document.PageManager.CurrentPage;
                string ns = value?.Title ?? "null";
                string os = oldCurrentPage?.Title ?? "null";
                DebugLog.Log(this, "DocumentViewModel.CurrentPageUI: " + os + " -> " + ns);
                // The undo node captures the page being left before the switch is requested. The
                // switch goes through SetCurrentPageAsync, unlike the CurrentPage setter, which
                // assigns PageManager.CurrentPage directly.
                if (this.CurrentPage != null)
                {
                    UndoManager.AddUndoNode(new UndoCurrentPageNode(this.CurrentPage));
                }
                this.Document.PageManager.SetCurrentPageAsync(value);
            }
        }

        /// <summary>
        /// 表示中のページ
        /// アンドゥ操作用
        /// </summary>
        public CadPage CurrentPage
        {
            get { return this.Document.PageManager.CurrentPage; }
            set
            {
                // Null and unchanged values return before the undo node, so PageNext, PagePrev and
                // the PageNumber setter, which all assign through here, record one node per actual
                // switch.
                if (value == null) { return; }
                if (this.Document.PageManager.CurrentPage == value) { return; }
                CadPage oldCurrentPage = this.Document.PageManager.CurrentPage;
                string ns = value?.Title ?? "null";
                string os = oldCurrentPage?.Title ?? "null";
                DebugLog.Log(this, "DocumentViewModel.CurrentPage: " + os + " -> " + ns);
                /// CurrentPageのプロパテイの変更は、アンドゥ操作対象になります
                if (this.CurrentPage != null)
                {
                    UndoManager.AddUndoNode(new UndoCurrentPageNode(this.CurrentPage));
                }
                // No PropertyChanged is raised here; the CurrentPage case of the PageManager
                // handler raises CurrentPage and its dependent names.
                this.Document.PageManager.CurrentPage = value;
            }
        }

        public int CurrentPageNumber
        {
            get
            {
                // One-based position of the current page in Pages: with pages A, B, C and B
                // current, IndexOf gives 1 and the result is 2. Zero means no current page, and
                // also comes back if the current page is not in Pages, since IndexOf then gives
                // -1.
                if (CurrentPage == null)
                {
                    return 0;
                }
                else
                {
                    return Pages.IndexOf(CurrentPage) + 1;
                }
            }
        }

        /// <summary>
        /// 表示中の図面
        /// </summary>
        public Sheet CurrentSheet
        {
            get { return this.Document.PageManager.CurrentSheet; }
            set
            {
                // Assigning the sheet already current, including null over null, returns without
                // logging; otherwise null is passed on to PageManager and logged as the text null.
                if (this.Document.PageManager.CurrentSheet == value) { return; }
                string ns = value?.Name ?? "null";
                string os = this.Document.PageManager.CurrentSheet?.Name ?? "null";
                DebugLog.Log(this, "DocumentViewModel.CurrentSheet: " + os + " -> " + ns);
                // Notification comes from the CurrentSheet case of the PageManager handler, which
                // also restarts the tool and redraws.
                this.Document.PageManager.CurrentSheet = value;
            }
        }

        /// <summary>
        /// 表示中のレイヤー
        /// </summary>
        public CadLayer CurrentLayer
        {
            get { return this.Document.PageManager.CurrentLayer; }
            set
            {
                if (this.Document.PageManager.CurrentLayer == value) { return; }
                string ns = value?.Name ?? "null";
                string os = this.Document.PageManager.CurrentLayer?.Name ?? "null";
                DebugLog.Log(this, "DocumentViewModel.CurrentLayer: " + os + " -> " + ns);
                this.Document.PageManager.CurrentLayer = value;
                // Unlike a sheet change, the tool is told about a layer change directly through
                // OnNotifyChanged, because the PageManager handler for CurrentLayer only notifies
                // and redraws.
                dc.CurrentTool.OnNotifyChanged(Tool.NotifyMessage.CurtrrentLayer, NotifyArgs.Empty);
            }
        }

        public LayerVisibility LayerVisibility
        {
            get
            {
                // Stored as an int in Settings.Default and cast back on each read; an int that
                // matches no LayerVisibility member comes back as an unnamed enum value rather
                // than an error. Invisible narrows hit-testing, capture and GetHitTestableShapes
                // to the current layer.
                return (LayerVisibility)Settings.Default.LayerVisibility;
            }
            set
            {
                Settings.Default.LayerVisibility = (int)value;
                dc.InvalidateView(true);
                OnPropertyChanged("LayerVisibility");
            }
        }

        public SheetVisibility SheetVisibility
        {
            get
            {
                // Same int round trip through Settings.Default as LayerVisibility; setting it
                // redraws and notifies.
                return (SheetVisibility)Settings.Default.SheetVisibility;
            }
            set
            {
                Settings.Default.SheetVisibility = (int)value;
                dc.InvalidateView(true);
                OnPropertyChanged("SheetVisibility");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<CadPage> Pages
        {
            // Returned live from PageManager; PageNext, PagePrev, MovePage and CloneCurrentPage
            // index into or modify this same collection.
            get { return Document.PageManager.Pages; }
        }

        /// <summary>
        /// 現在の図面の一覧を返却する
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Sheet> Sheets
        {
            get
            {
                // Null, not empty, when no page is current; EnumSheet, RemoveSheet and the
                // OnCommand guards all test for this null.
                if (CurrentPage == null) { return null; }
                return Document.PageManager.Sheets;
            }
        }

        /// <summary>
        /// 現在図面の図形データを持つレイヤーリストを返却する
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CadLayer> Layers
        {
            get
            {
                // Null when no page is current, which EnumLayer, MoveLayer, RemoveLayer and
                // IsEditable treat as nothing to work on.
                if (CurrentPage == null) { return null; }
                return this.Document.PageManager.Layers;
            }
        }

        /// <summary>
        /// 印刷する図面の倍率
        /// </summary>
        public double PrintScale
        {
            // Both print properties write straight through to Document.PrintInfo and raise no
            // PropertyChanged from here.
            get { return this.Document.PrintInfo.PrintScale; }
            set { this.Document.PrintInfo.PrintScale = value; }
        }

        /// <summary>
        /// 印刷する図面の中心の座標(文書座標系での値)
        /// </summary>
        public CadPoint PrintCenter
        {
            get { return this.Document.PrintInfo.PrintCenter; }
            set { this.Document.PrintInfo.PrintCenter = value; }
        }

        /// <summary>
        /// Editアンドゥ記録を追加する
        /// </summary>
        public void UndoEdit()
        {
            UndoManager.Edit();
        }

        /// <summary>
        /// Updateアンドゥ記録を追加する
        /// </summary>
        public void UndoUpdate()
        {
            // Skipped when no page or sheet is current, because UndoManager.Update is given both.
            if ((CurrentPage == null) || (CurrentSheet == null)) { return; }
            UndoManager.Update(CurrentPage, CurrentSheet);
        }

        /// <summary>
        /// 現在の設定の紙全体の大きさ(mm単位)をCadRect形式で**原点基準**で取得する
        /// </summary>
        /// <returns>紙全体の大きさ</returns>
        public CadRect GetPaperArea()
        {
            // The paper is centred on the origin (as the editor draws it and PrintCenter (0, 0)
            // centres the print area), in mm.
            var size = PaperSize.GetSize();
            // The corner is half the size back from the origin: for a size of 210 by 297 it is
            // (-105, -148.5), so the rectangle reaches (105, 148.5).
            return new(new CadPoint(-size.Width / 2, -size.Height / 2), size);
        }

        /// <summary>
        /// 图面に設定した印刷領域を返却します(用紙サイズ)
        /// </summary>
        public CadRect GetPrintArea()
        {
            return Document.PrintInfo.GetPrintArea();
        }


        /// <summary>
        /// 用紙サイズを返却します
        /// </summary>
        public CadSize GetPrintPaperSize()
        {
            return Document.PrintInfo.PrintPaperSize;
        }

        public CadShapeArray GetHitTestableShapes(CadLayer layer)
        {
            // Returns null rather than an empty array when the current sheet or the given layer
            // fails DocumentHelper.IsHitTestable, and, while LayerVisibility is Invisible, for
            // every layer except the current one, matching the CurrentOnly order GetHitTestFlag
            // picks in that mode.
            if (DocumentHelper.IsHitTestable(CurrentSheet) == false) { return null; }
            if (DocumentHelper.IsHitTestable(layer) == false) { return null; }
            if (LayerVisibility == LayerVisibility.Invisible)
            {
                if (CurrentLayer != layer) { return null; }
            }
            return CurrentSheet?.GetShapes(layer);
        }

        public void InvalidateAllShapes()
        {
            // Visits every sheet and, within each, every layer of the current page, calling
            // Invalidate on each shape that sheet holds for that layer; both callbacks return
            // true, so nothing stops early. With no current page Sheets is null and EnumSheet
            // returns at once, so nothing is invalidated.
            this.EnumSheet(EnumSheetOrder.BottomToTop, (sheet, _) =>
            {
                this.EnumLayer(EnumLayerOrder.BottomToTop, (layer, _) =>
                {
                    var shapes = sheet.GetShapes(layer);
                    foreach (var item in shapes)
                    {
                        item.Invalidate();
                    }
                    return true;
                });
                return true;
            });
        }

        /// <summary>
        /// 指定したコマンドが現在のウィンドウ状態で実行可能かどうか調べ、checkOnlyがfalseなら実行する。
        /// </summary>
        /// <param name="cmd">調べるコマンド</param>
        /// <param name="checkOnly">trueなら調べるだけで実行しない</param>
        /// <returns>実行可能ならtrue</returns>
        public bool OnCommand(string cmd, bool checkOnly)
        {
            // Each case tests its preconditions before looking at checkOnly, so a call with
            // checkOnly true returns exactly what a real call would, and the same method serves
            // for deciding whether a command is available and for running it. Null and unknown
            // names return false.
            if (cmd == null) { return false; }

            switch (cmd)
            {
                case "FileNew":
                    if (!checkOnly) { mFileController.OnFileNew(); }
                    return true;
                case "FileNewFromTemplate":
                    if (!checkOnly) { mFileController.OnFileNewFromTemplate(); }
                    return true;
                case "FileOpen":
                    if (!checkOnly) { mFileController.OnFileOpen(); }
                    return true;
                case "FileSave":
                    // Both save commands pass an empty callback, so nothing runs here after the
                    // save completes.
                    if (!checkOnly) { mFileController.OnFileSave(() => { }); }
                    return true;
                case "FileSaveAs":
                    if (!checkOnly) { mFileController.OnFileSaveAs(() => { }); }
                    return true;
                case "FilePrintOpen":
                    if (!checkOnly) { OnFilePrintOpen(); }
                    return true;

                case "FilePrintAreaSetup":
                    if (!checkOnly) { dc.SetOneShotTool(new PrintAreaTool()); }
                    return true;

                case "PaperSettings":
                    if (!checkOnly) { this.dc.UIManager.ShowPaperSettingDialog(this); }
                    return true;

                case "LayerAddNew":
                    if (!checkOnly)
                    {
                        // Document-changing commands share one pattern: UndoEdit before the
                        // change, UndoUpdate after it, then the matching tab of the document panel
                        // is selected.
                        UndoEdit();
                        AddNewLayer();
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Layer);
                    }
                    return true;
                case "LayerDelete":
                    // Refused when one layer or fewer remains, or when no page is current and
                    // Layers is null, so this command never deletes the last layer; with two
                    // layers Count is 2 and deletion goes ahead.
                    if ((Layers?.Count ?? 0) <= 1) { return false; }
                    if (!checkOnly)
                    {
                        UndoEdit();
                        DeleteCurrentLayer();
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Layer);
                    }
                    return true;
                case "LayerUp":
                    if ((Layers == null) || (CurrentLayer == null)) { return false; }
                    // Moves the current layer one index toward 0 and is refused at index 0. With
                    // layers at indexes 0, 1, 2 and the current one at 2, MoveLayer(2, 1) swaps it
                    // with the layer at 1.
                    int li = Layers.IndexOf(CurrentLayer);
                    if (li == 0) { return false; }
                    if (!checkOnly)
                    {
                        UndoEdit();
                        MoveLayer(li, li - 1, false);
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Layer);
                    }
                    return true;
                case "LayerDown":
                    if ((Layers == null) || (CurrentLayer == null)) { return false; }
                    int lj = Layers.IndexOf(CurrentLayer);
                    // Refused at the last index: with three layers and the current one at 2, the
                    // test is 2 >= 3 - 1.
                    if (lj >= Layers.Count - 1) { return false; }
                    if (!checkOnly)
                    {
                        UndoEdit();
                        MoveLayer(lj, lj + 1, false);
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Layer);
                    }
                    return true;
                case "LayerSettings":
                    if (!checkOnly) { this.dc.UIManager.ShowLayerSettingDialog(this); }
                    return true;
                case "LayerVisibleFlagChaeckAll":
                    if (this.Layers == null) { return false; }
                    // Each check-all command passes the property name as a string to
                    // General.ToggleAllFlagTrue for the whole collection; this Visible case is
                    // disabled when no page is current.
                    if (!checkOnly) { General.ToggleAllFlagTrue<CadLayer>(this.Layers, "Visible"); }
                    return true;
                case "LayerEditableFlagChaeckAll":
                    if (!checkOnly) { General.ToggleAllFlagTrue<CadLayer>(this.Layers, "Editable"); }
                    return true;
                case "LayerPrintableFlagChaeckAll":
                    if (!checkOnly) { General.ToggleAllFlagTrue<CadLayer>(this.Layers, "Printable"); }
                    return true;
                case "LayerClone":
                    if (CurrentLayer == null) { return false; }
                    if (!checkOnly)
                    {
                        UndoEdit();
                        CloneCurrentLayer();
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Layer);
                    }
                    return true;

                case "SheetAddNew":
                    if (!checkOnly)
                    {
                        UndoEdit();
                        AddNewSheet();
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);
                    }
                    return true;
                case "SheetDelete":
                    // Same rule as for layers: with one sheet or none, or no current page,
                    // deletion is refused.
                    if ((Sheets?.Count ?? 0) <= 1) { return false; }
                    if (!checkOnly)
                    {
                        UndoEdit();
                        DeleteCurrentSheet();
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);
                    }
                    return true;
                case "SheetList":
                    if (!checkOnly) { dc.UIManager.ShowSheetListDialog(dc); }
                    return true;
                case "SheetSettings":
                    if (!checkOnly) { dc.UIManager.ShowSheetSettingDialog(this); }
                    return true;
                case "SheetVisibleFlagChaeckAll":
                    if (!checkOnly) { General.ToggleAllFlagTrue<Sheet>(Sheets, "Visible"); }
                    return true;
                case "SheetEditableFlagChaeckAll":
                    if (!checkOnly) { General.ToggleAllFlagTrue<Sheet>(Sheets, "Editable"); }
                    return true;
                case "SheetPrintableFlagChaeckAll":
                    if (!checkOnly) { General.ToggleAllFlagTrue<Sheet>(Sheets, "Printable"); }
                    return true;
                case "SheetScale":
                    if (!checkOnly) { dc.UIManager.ShowPaperScaleDialog(this); }
                    return true;
                case "SheetClone":
                    if (CurrentSheet == null) { return false; }
                    if (!checkOnly)
                    {
                        UndoEdit();
                        CloneCurrentSheet();
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);
                    }
                    return true;
                case "PageAddNew":
                    if (!checkOnly)
                    {
                        UndoEdit();
                        AddNewPage();
                        UndoUpdate();
                        dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Page);
                    }
                    return true;
                case "PageDelete":
                    {
                        // At least one page must remain, so deletion is refused while only one
                        // exists.
                        if (Pages.Count <= 1) { return false; }
                        if (!checkOnly)
                        {
                            UndoEdit();
                            DeleteCurrentPage();
                            UndoUpdate();
                            dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Page);
                        }
                        return true;
                    }
                case "PageNext":
                    {
                        // PageNumber is one-based, so Pages[PageNumber] is the following page: on
                        // page 2 of 3 it selects Pages[2], the third. On the last page PageNumber
                        // equals PegeCount and the command is refused; with no current page
                        // PageNumber is 0 and Pages[0] is selected.
                        if (PageNumber >= PegeCount) { return false; }
                        if (!checkOnly)
                        {
                            CurrentPage = Pages[PageNumber];
                        }
                        return true;
                    }
                case "PagePrev":
                    {
                        // On page 2 this selects Pages[0]; on page 1, or with no current page
                        // where PageNumber is 0, it is refused.
                        if (PageNumber <= 1) { return false; }
                        if (!checkOnly)
                        {
                            CurrentPage = Pages[PageNumber - 2];
                        }
                        return true;
                    }
                case "PageImportNew":
                    if (!checkOnly)
                    {
                        mFileController.ImportNewPage();
                    }
                    return true;
                case "PageClone":
                    {
                        if (CurrentPage == null) { return false; }
                        if (!checkOnly)
                        {
                            UndoEdit();
                            CloneCurrentPage();
                            UndoUpdate();
                            dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Page);
                        }
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// すべての図面・レイヤー上の図形を囲む範囲を取得する
        /// </summary>
        /// <returns>図形全体を囲む範囲</returns>
        public CadRect GetObjectArea(DrawContext drawContext, bool excludeNotVisible, bool excludeNotPrintable)
        {
            // Starts from a default CadRect that reports IsNull, takes the first shape extent as
            // it is and spreads to cover each later one; if no shape passes the filters the null
            // rectangle is returned. A whole sheet or layer is skipped when it is hidden or not
            // printable and the matching exclude flag is set.
            CadRect ret = new();
            this.EnumSheet(EnumSheetOrder.BottomToTop, (sheet, _) =>
            {
                if (excludeNotVisible && !sheet.Visible) { return true; }
                if (excludeNotPrintable && !sheet.Printable) { return true; }
                // drawContext.Sheet and drawContext.Layer are overwritten for each extent and stay
                // at the last sheet and layer visited once the method returns.
                drawContext.Sheet = sheet;
                this.EnumLayer(EnumLayerOrder.BottomToTop, (layer, _) =>
                {
                    if (excludeNotVisible && !layer.Visible) { return true; }
                    if (excludeNotPrintable && !layer.Printable) { return true; }
                    drawContext.Layer = layer;
                    CadShapeArray shapes = sheet.GetShapes(layer);
                    foreach (CadShape shape in shapes)
                    {
                        CadRect e = shape.GetCachedExtent(drawContext);
                        if (ret.IsNull())
                        {
                            ret.Set(e);
                        }
                        else
                        {
                            ret.Spread(e);
                        }
                    }
                    return true;
                });
                return true;
            });
            return ret;
        }

        /// <summary>
        /// すべての図面に対して処理を行う。
        /// </summary>
        /// <param name="order">処理順序</param>
        /// <param name="f">図面ごとに処理する関数。<br></br>
        /// 第1引数は図面。<br></br>
        /// 第2引数は今処理している対象が現在表示中の図面ならtrue、そうでなければfalse。<br></br>
        /// 戻り値：継続して処理するならtrue、中断ならfalse。</param>
        /// <returns>最後に処理した関数の戻り値を返す。エラーの場合falseを返す。</returns>
        public bool EnumSheet(EnumSheetOrder order, Func<Sheet, bool, bool> f)
        {
            // Returns false when no page is current, when CurrentOnly finds no current sheet, or
            // as soon as the callback returns false; otherwise true after every sheet was visited,
            // or the callback's own result for CurrentOnly. Index 0 is the bottom: BottomToTop
            // counts up from 0 and TopToBottom counts down from Count - 1.
            if (Sheets == null) { return false; }

            switch (order)
            {
                case EnumSheetOrder.CurrentOnly:
                    if (CurrentSheet != null)
                    {
                        return f(CurrentSheet, true);
                    }
                    break;
                case EnumSheetOrder.TopToBottom:
                    for (int i = Sheets.Count - 1; i >= 0; i--)
                    {
                        Sheet sheet = Sheets[i];
                        if (f(sheet, sheet == CurrentSheet) == false) { return false; }
                    }
                    return true;
                case EnumSheetOrder.BottomToTop:
                    for (int i = 0; i <= Sheets.Count - 1; i++)
                    {
                        Sheet sheet = Sheets[i];
                        if (f(sheet, sheet == CurrentSheet) == false) { return false; }
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// すべてのレイヤーに対して処理を行う。
        /// </summary>
        /// <param name="order">処理順序</param>
        /// <param name="f">レイヤーごとに処理する関数。<br></br>
        /// 第1引数はレイヤー。<br></br>
        /// 第2引数は今処理している対象が現在表示中のレイヤーならtrue、そうでなければfalse。<br></br>
        /// 戻り値：継続して処理するならtrue、中断ならfalse。</param>
        /// <returns>最後に処理した関数の戻り値を返す。エラーの場合falseを返す。</returns>
        public bool EnumLayer(EnumLayerOrder order, Func<CadLayer, bool, bool> f)
        {
            // The CurrentFirst orders visit the current layer once first and then skip it in the
            // sweep: with layers A, B, C at indexes 0 to 2 and B current, CurrentFirstTopToBottom
            // gives B, C, A and CurrentFirstBottomToTop gives B, A, C. With no current layer those
            // orders are a plain sweep. Return values follow EnumSheet.
            if (Layers == null) { return false; }

            switch (order)
            {
                case EnumLayerOrder.CurrentOnly:
                    if (CurrentLayer != null)
                    {
                        return f(CurrentLayer, true);
                    }
                    break;
                case EnumLayerOrder.CurrentFirstTopToBottom:
                    if (CurrentLayer != null)
                    {
                        if (f(CurrentLayer, true) == false) { return false; }
                    }
                    for (int i = Layers.Count - 1; i >= 0; i--)
                    {
                        CadLayer layer = Layers[i];
                        if (layer != CurrentLayer)
                        {
                            if (f(layer, false) == false) { return false; }
                        }
                    }
                    return true;
                case EnumLayerOrder.CurrentFirstBottomToTop:
                    if (CurrentLayer != null)
                    {
                        if (f(CurrentLayer, true) == false) { return false; }
                    }
                    for (int i = 0; i <= Layers.Count - 1; i++)
                    {
                        CadLayer layer = Layers[i];
                        if (layer != CurrentLayer)
                        {
                            if (f(layer, false) == false) { return false; }
                        }
                    }
                    return true;
                case EnumLayerOrder.TopToBottom:
                    for (int i = Layers.Count - 1; i >= 0; i--)
                    {
                        CadLayer layer = Layers[i];
                        if (f(layer, layer == CurrentLayer) == false) { return false; }
                    }
                    return true;
                case EnumLayerOrder.BottomToTop:
                    for (int i = 0; i <= Layers.Count - 1; i++)
                    {
                        CadLayer layer = Layers[i];
                        if (f(layer, layer == CurrentLayer) == false) { return false; }
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// ヒットテストの順序を取得します
        /// </summary>
        public EnumLayerOrder GetHitTestFlag()
        {
            // HitTest stops at the first hit, so this order makes it prefer the current layer
            // before trying the rest from the top; while other layers are invisible only the
            // current one is tried.
            if (LayerVisibility == LayerVisibility.Invisible) { return EnumLayerOrder.CurrentOnly; }
            return EnumLayerOrder.CurrentFirstTopToBottom;
        }

        public EnumLayerOrder GetCaptureFlag()
        {
            if (LayerVisibility == LayerVisibility.Invisible) { return EnumLayerOrder.CurrentOnly; }
            // Capture collects from every layer bottom first, so captured shapes come in layer
            // order; Invisible mode narrows it to the current layer.
            return EnumLayerOrder.BottomToTop;
        }

        /// <summary>
        /// 名前を指定して既存のレイヤーを取得する
        /// </summary>
        /// <param name="name">レイヤー名</param>
        /// <returns>既存のレイヤー。見つからなければnullを返す。</returns>
        public CadLayer GetLayer(string name)
        {
            return this.Document.PageManager.GetLayer(name);
        }

        /// <summary>
        /// 名前を指定して既存の図面を取得する
        /// </summary>
        /// <param name="name">図面名</param>
        /// <returns>既存の図面。見つからなければnullを返す。</returns>
        public Sheet GetSheet(string name)
        {
            return this.Document.PageManager.GetSheet(name);
        }

        /// <summary>
        /// 設置できる名前か判断する
        /// </summary>
        /// <param name="name">設定する名前</param>
        /// <returns>設定可能かどうか</returns>
        public bool IsNewLayerNameValid(string name)
        {
            return this.Document.PageManager.IsNewLayerNameValid(name);
        }

        /// <summary>
        /// 設置できる名前か判断する
        /// </summary>
        /// <param name="name">設定する名前</param>
        /// <returns>設定可能かどうか</returns>
        public bool IsSheetNameValid(string name)
        {
            return this.Document.PageManager.IsSheetNameValid(name);
        }

        ///// <summary>
        ///// レイヤーを新規で作成します(Documentには登録しない)
        ///// nameがnullの時登録しないレイヤー名を自動的に作る
        ///// </summary>
        ///// <param name="name">名前</param>
        ///// <returns>新規レイヤー</returns>
        public CadLayer CreateNewLayer(string name = null)
        {
            // The name defaults to null, which is how AddNewLayer asks PageManager to create a
            // layer without naming it.
            return this.Document.PageManager.CreateNewLayer(name);
        }

        /// <summary>
        /// 新しいレイヤーを登録する
        /// </summary>
        public void AddNewLayer()
        {
            // Nothing is added when no layer is current, because AddLayer logs and returns early
            // in that case.
            CadLayer newLayer = CreateNewLayer();
            AddLayer(newLayer);
        }

        /// <summary>
        /// 現在のレイヤーを削除する
        /// </summary>
        public void DeleteCurrentLayer()
        {
            if (CurrentLayer == null) { return; }
            // The position returned by RemoveLayer is not needed here and is dropped.
            RemoveLayer(CurrentLayer);
        }

        /// <summary>
        /// レイヤーの名前を変更する
        /// </summary>
        /// <param name="layer">変更するレイヤー</param>
        /// <param name="newName">新しい名前（すでに同じレイヤー名があった時は変更しません）</param>
        /// <returns>レイヤー名が変更できたらtrue、できなかったらfalseを返す</returns>
        public bool ChangeLayerName(CadLayer layer, string newName)
        {
            // The name is checked by IsNewLayerNameValid before anything changes; a rejected name
            // leaves the layer, the undo history and the dirty flag as they were. The undo node
            // keeps only the two names.
            if (IsNewLayerNameValid(newName))
            {
                string oldName = layer.Name;
                layer.Name = newName;
                UndoManager.AddUndoNode(new UndoChangeLayerNameNode(oldName, newName));
                Document.SetPageDirty();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// レイヤーを別の位置に移動（copy=trueのときはコピー）する
        /// </summary>
        /// <param name="oldIndex">もとの位置</param>
        /// <param name="newIndex">新しい位置</param>
        /// <param name="doCopy">コピーならtrue、移動ならfalse</param>
        public void MoveLayer(int oldIndex, int newIndex, bool doCopy)
        {
            // Both modes require a page and a current layer. Copying inserts a clone of the layer
            // at oldIndex into newIndex and makes it current, recording an add-layer node with the
            // previous current layer; moving uses ObservableCollection.Move and records the two
            // indexes. Out-of-range indexes throw from the collection, as they are not checked
            // here.
            if (Layers == null) { return; }
            if (CurrentLayer == null) { return; }
            if (doCopy)
            {
                CadLayer l = this.Document.PageManager.CloneLayer(Layers[oldIndex]);
                Layers.Insert(newIndex, l);
                CadLayer oldCurrentLayer = CurrentLayer;
                CurrentLayer = l;
                UndoManager.AddUndoNode(new UndoAddLayerNode(l, oldCurrentLayer, l));
            }
            else
            {
                Layers.Move(oldIndex, newIndex);
                UndoManager.AddUndoNode(new UndoMoveLayerNode(oldIndex, newIndex));
            }
            dc.InvalidateView(true);
            Document.SetPageDirty();
        }

        /// <summary>
        /// 現在のレイヤーを複製する。
        /// 新規のレイヤーの登録名は自動的に生成される。
        /// </summary>
        public void CloneCurrentLayer()
        {
            if (Layers == null) { return; }
            if (CurrentLayer == null) { return; }
            // The clone is inserted at -1 as in AddLayer, made current, and recorded with the
            // source layer as the previous current layer.
            CadLayer from = CurrentLayer;
            CadLayer to = this.Document.PageManager.CloneLayer(CurrentLayer);
            this.Document.PageManager.InsertLayer(-1, to);
            CurrentLayer = to;
            UndoManager.AddUndoNode(new UndoAddLayerNode(to, from, to));
            Document.SetPageDirty();
        }

        /// <summary>
        /// 新しいレイヤーを追加する
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="changeCurrent">trueならCurrentLayerも変更する</param>
        public void AddLayer(CadLayer layer, bool changeCurrent = true)
        {
            // With no current layer the call only logs and returns, so the layer is not inserted
            // and no undo node is added. When changeCurrent is false the node records the old
            // current layer as both the before and after value; when true the node is added before
            // CurrentLayer is assigned.
            if (CurrentLayer == null)
            {
                DebugLog.Log(this, "Addlayer : Cannot add layer. Current Layer is null.");
                return;
            }
            CadLayer oldCurrentLayer = CurrentLayer;
            Document.PageManager.InsertLayer(-1, layer);
            if (changeCurrent)
            {
                UndoManager.AddUndoNode(new UndoAddLayerNode(layer, oldCurrentLayer, layer));
                CurrentLayer = layer;
            }
            else
            {
                UndoManager.AddUndoNode(new UndoAddLayerNode(layer, oldCurrentLayer, oldCurrentLayer));
            }
            Document.SetPageDirty();
        }

        /// <summary>
        /// 指定したレイヤーを削除する
        /// </summary>
        /// <param name="layer"></param>
        /// <returns>削除した位置</returns>
        private int RemoveLayer(CadLayer layer)
        {
            // Needs a page, a current layer and sheets. Before the layer leaves PageManager, its
            // shapes are pulled out of every sheet and kept by sheet name, only for sheets that
            // had any; Dictionary.Add throws on a repeated key, so sheet names must be distinct
            // here.
            if (Layers == null) { return -1; }
            if (CurrentLayer == null) { return -1; }
            if (Sheets == null) { return -1; }
            CadLayer oldCurrentLayer = CurrentLayer;
            Dictionary<string, CadShapeArray> removedShape = new();
            foreach (var sheet in Sheets) 
            {
                var removedShapes = sheet.RemoveLayer(layer);
                if (removedShapes.Count > 0)
                {
                    removedShape.Add(sheet.Name, removedShapes);
                }
            };
            int i = this.Document.PageManager.RemoveLayer(layer);
            // If the removed layer was current, the layer now at the returned index becomes
            // current, or the last layer when that index is past the end: removing index 2 of
            // three leaves a Count of 2, so Layers.Last() at index 1 is chosen.
            if (oldCurrentLayer == layer)
            {
                if (i >= Layers.Count)
                {
                    CurrentLayer = Layers.Last();
                }
                else
                {
                    CurrentLayer = Layers[i];
                }
            }
            Document.SetPageDirty();
            // The node is added after the new current layer is chosen, so it holds the position,
            // the old and new current layer and the removed shapes together.
            UndoManager.AddUndoNode(new UndoRemoveLayerNode(i, layer, oldCurrentLayer, CurrentLayer, removedShape));
            return i;
        }

        /// <summary>
        /// 図面の数
        /// </summary>
        public int PegeCount
        {
            // Counts Pages, so this is the page total that PageNext compares against.
            get { return Pages.Count; }
        }

        /// <summary>
        /// 現在表示中のページ番号(1始まり)
        /// </summary>
        public int PageNumber
        {
            get
            {
                // Same value as CurrentPageNumber, with an explicit 0 for an empty page list.
                if (Pages.Count == 0) { return 0; }
                if (CurrentPage == null) { return 0; }
                else { return Pages.IndexOf(CurrentPage) + 1; }
            }
            set
            {
                if (Pages.Count == 0) { return; }
                // Values outside 1 to Count are ignored: with three pages, 4 does nothing while 3
                // selects Pages[2] through the CurrentPage setter, which records undo.
                if ((value < 1) || (value > Pages.Count)) { return; }
                CurrentPage = Pages[value - 1];
            }
        }

        /// <summary>
        /// 図面を別の位置に移動（copy=trueのときはコピー）する
        /// </summary>
        /// <param name="oldIndex">もとの位置</param>
        /// <param name="newIndex">新しい位置</param>
        /// <param name="doCopy">コピーならtrue、移動ならfalse</param>
        public void MovePage(int oldIndex, int newIndex, bool doCopy)
        {
            // Unlike MoveLayer and MoveSheet there is no null guard, and the document, not just
            // the page, is marked dirty. Copying clones the page at oldIndex, inserts it at
            // newIndex and makes it current; the CurrentPage setter adds its current-page node
            // before the add-page node is added here.
            if (doCopy)
            {
                CadPage p = Document.PageManager.ClonePage(Pages[oldIndex], true);
                Pages.Insert(newIndex, p);
                CurrentPage = p;
                UndoManager.AddUndoNode(new UndoAddPageNode(p));
            }
            else
            {
                Pages.Move(oldIndex, newIndex);
                UndoManager.AddUndoNode(new UndoMovePageNode(oldIndex, newIndex));
            }
            this.Document.IsDocumentDirty = true;
        }

        /// <summary>
        /// 現在表示中の図面を複製する。
        /// 新規図面の登録名は自動的に生成される。
        /// </summary>
        public void CloneCurrentPage()
        {
            // The clone is appended after the last page wherever the source sits, then made
            // current, so as in MovePage the setter's current-page node precedes the add-page
            // node.
            if (CurrentPage == null)
            {
                DebugLog.Log(this, "OnCopyPage():CurrentPage is null, don't copy.");
                return;
            }

            CadPage newPage = Document.PageManager.ClonePage(CurrentPage, true);
            Pages.Add(newPage);
            CurrentPage = newPage;
            UndoManager.AddUndoNode(new UndoAddPageNode(newPage));
            this.Document.IsDocumentDirty = true;
        }

        /// <summary>
        /// 現在の図面のタイトルを変更する
        /// </summary>
        /// <param name="newTitle">新しい名前</param>
        /// <returns>変更できたかどうか判断する</returns>
        public bool ChangeCurrentPageTitle(string newTitle)
        {
            // The new title is not checked: any string, including null or the old title, is
            // stored, recorded and reported as a change; only a missing current page returns
            // false.
            if (CurrentPage == null) { return false; }
            string oldTitle = CurrentPage.Title;
            CurrentPage.Title = newTitle;
            UndoManager.AddUndoNode(new UndoChangePageTitleNode(CurrentPage, oldTitle));
            this.Document.SetPageDirty();
            return true;
        }

        /// <summary>
        /// ドキュメントに新しい図面を追加する。
        /// </summary>
        /// <param name="sheet">追加する図面。</param>
        public void AddSheet(Sheet sheet)
        {
            // With no current sheet nothing is inserted. Otherwise the sheet is inserted at -1 and
            // made current, and the add-sheet node keeps the old and new current sheet.
            if (CurrentSheet == null)
            {
                DebugLog.Log(this, "AddSheet : Cannot add sheet. Current Sheet is null.");
                return;
            }
            Sheet oldSheet = CurrentSheet;
            Document.PageManager.InsertSheet(-1, sheet);
            CurrentSheet = sheet;
            UndoManager.AddUndoNode(new UndoAddSheetNode(sheet, oldSheet, sheet));
            Document.SetPageDirty();
            DebugLog.Log(this,
                "AddSheet():old=" + oldSheet.Name + " new=" + sheet.Name);
        }

        /// <summary>
        /// ドキュメントから指定した図面を削除する。
        /// </summary>
        /// <param name="sheet">削除する図面。</param>
        /// <returns>削除された位置。</returns>
        public int RemoveSheet(Sheet sheet)
        {
            // Unlike RemoveLayer this throws instead of returning -1 when no page or no current
            // sheet exists. The replacement current sheet is chosen as for layers, and the undo
            // node stores the old and new current sheet by name rather than by object.
            if ((Sheets == null) || (CurrentSheet == null))
            {
                throw new Exception("RemoveSheet Cannot remove sheet because of Sheets or CurrentSheet is null.");
            }
            Sheet oldSheet = CurrentSheet;
            int i = Document.PageManager.RemoveSheet(sheet);
            if (oldSheet == sheet)
            {
                if (i >= Sheets.Count)
                {
                    CurrentSheet = Sheets.Last();
                }
                else
                {
                    CurrentSheet = Sheets[i];
                }
            }
            UndoManager.AddUndoNode(new UndoRemoveSheetNode(i, sheet, oldSheet.Name, CurrentSheet.Name));
            Document.SetPageDirty();
            return i;
        }

        /// <summary>
        /// 現在選択中の図面を複製する
        /// </summary>
        public void CloneCurrentSheet()
        {
            // The clone is inserted at -1, made current and recorded with the source sheet as the
            // previous current sheet.
            if ((Sheets == null) || (CurrentSheet == null)) { return; }
            Sheet from = CurrentSheet;
            Sheet to = Document.PageManager.CloneSheet(CurrentSheet);
            Document.PageManager.InsertSheet(-1, to);
            CurrentSheet = to;

            UndoManager.AddUndoNode(new UndoAddSheetNode(to, from, to));
            Document.SetPageDirty();
        }

        /// <summary>
        /// 図面の名前を変更する。
        /// </summary>
        /// <param name="oldName">もとの名前。</param>
        /// <param name="newName">新しい名前。</param>
        /// <returns>もとの図面。</returns>
        public Sheet ChangeSheetName(string oldName, string newName)
        {
            // Returns null for an unchanged name and when no sheet has oldName. For an invalid
            // newName it returns the sheet found without renaming it, so a non-null result alone
            // does not mean the rename happened. The undo node is added before the name is set.
            if (oldName == newName) { return null; }
            Sheet sheet = GetSheet(oldName);
            if ((sheet != null) && IsSheetNameValid(newName))
            {
                UndoManager.AddUndoNode(new UndoChangeSheetNameNode(oldName, newName));
                sheet.Name = newName;
                Document.SetPageDirty();
            }
            return sheet;
        }

        /// <summary>
        /// 図面を別の位置に移動（copy=trueのときはコピー）する
        /// </summary>
        /// <param name="oldIndex">もとの位置</param>
        /// <param name="newIndex">新しい位置</param>
        /// <param name="doCopy">コピーならtrue、移動ならfalse</param>
        public bool MoveSheet(int oldIndex, int newIndex, bool doCopy)
        {
            // Mirrors MoveLayer for sheets but reports false when no page or sheet is current. A
            // copy clones the sheet at oldIndex, inserts it at newIndex and makes it current; a
            // move uses ObservableCollection.Move and records the two indexes.
            if (Sheets == null) { return false; }
            if (CurrentSheet == null) { return false; }
            if (doCopy)
            {
                Sheet s = Document.PageManager.CloneSheet(Sheets[oldIndex]);
                Sheets.Insert(newIndex, s);
                Sheet oldCurrentSheet = CurrentSheet;
                CurrentSheet = s;

                UndoManager.AddUndoNode(new UndoAddSheetNode(s, oldCurrentSheet, s));
            }
            else
            {
                Sheets.Move(oldIndex, newIndex);
                dc.InvalidateView(true);
                UndoManager.AddUndoNode(new UndoMoveSheetNode(oldIndex, newIndex));
            }
            dc.InvalidateView(true);
            Document.SetPageDirty();
            return true;
        }

        /// <summary>
        /// 図面の倍率を変更する
        /// </summary>
        /// <param name="scale">新しい倍率</param>
        /// <returns>変更したらtrue</returns>
        public bool ChangeSheetScale(double scale)
        {
            Sheet sheet = CurrentSheet;
            if (sheet == null)
            {
                return false;
            }
            // CadMath.FloatEQ decides equality, so a scale that the helper counts as equal returns
            // false without calling SetScale or adding an undo node. The old scale is kept in the
            // node; SetScale is called with true, as AddNewSheet does.
            if (CadMath.FloatEQ(sheet.GetScale(), scale))
            {
                return false;
            }
            double oldScale = sheet.GetScale();
            sheet.SetScale(scale, true);
            Document.SetPageDirty();
            UndoManager.AddUndoNode(new UndoChangeSheetScaleNode(oldScale));
            return true;
        }

        /// <summary>
        /// 現在の図面に図形を追加する
        /// </summary>
        /// <param name="pos">挿入位置。</param>
        /// <param name="sl">追加する図形とレイヤーが含まれたShapeLocationオブジェクト。</param>
        /// <returns>追加した位置</returns>
        public int InsertShape(int pos, ShapePosition sl)
        {
            // The shape-editing methods below throw when no sheet is current and mark the page
            // dirty before delegating, so the page is dirty even if the sheet call then throws.
            // They act only on CurrentSheet, using the layer carried in ShapePosition.
            if (CurrentSheet == null) { throw new Exception("InsertShape : CurrentSheet is null"); }
            Document.SetPageDirty();
            return CurrentSheet.InsertShape(pos, sl.Layer, sl.Shape);
        }

        /// <summary>
        /// 現在の図面から図形を削除する
        /// </summary>
        /// <param name="sl">削除する図形とレイヤーが含まれたShapeLocationオブジェクト。</param>
        /// <returns>削除した位置</returns>
        public int RemoveShape(ShapePosition sl)
        {
            if (CurrentSheet == null) { throw new Exception("RemoveShape : CurrentSheet is null"); }
            Document.SetPageDirty();
            return CurrentSheet.RemoveShape(sl.Layer, sl.Shape);
        }

        /// <summary>
        /// 現在の図面のレイヤー上から図形を削除する
        /// </summary>
        /// <param name="layer">削除する図形が含まれたレイヤー。</param>
        /// <param name="pos">削除する図形の位置。</param>
        /// <returns>削除した図形</returns>
        public CadShape RemoveShapeAt(CadLayer layer, int pos)
        {
            if (CurrentSheet == null) { throw new Exception("RemoveShapeAt : CurrentSheet is null"); }
            Document.SetPageDirty();
            return CurrentSheet.RemoveShapeAt(layer, pos);
        }

        /// <summary>
        /// 図面上の図形を新しいものに置き換える
        /// </summary>
        /// <param name="oldShape">もとの図形とレイヤーが含まれたShapeLocationオブジェクト。</param>
        /// <param name="newShape">新しい図形。</param>
        /// <returns>置き換えた図形の位置</returns>
        public int ChangeShape(ShapePosition oldShape, CadShape newShape)
        {
            if (CurrentSheet == null) { throw new Exception("ChangeShape : CurrentSheet is null"); }
            Document.SetPageDirty();
            return CurrentSheet.ChangeShape(oldShape.Layer, oldShape.Shape, newShape);
        }

        /// <summary>
        /// 指定された図形が編集可能な位置(図面)にあるか判定する。
        /// </summary>
        /// <param name="target">判定する図形の位置</param>
        /// <returns>編集可能ならtrue</returns>
        public bool IsEditable(ShapePosition target)
        {
            // A shape is editable only when its layer is in the current page's Layers, that layer
            // is both visible and editable, and the current sheet is both visible and editable.
            // With no page, Layers?.Contains yields null, which is not true, so false is returned.
            if (Layers?.Contains(target.Layer) != true) { return false; }
            if (target.Layer.Visible && target.Layer.Editable)
            {
                if (CurrentSheet?.Visible == true)
                {
                    return CurrentSheet?.Editable == true;
                }
            }
            return false;
        }

        public ShapePosition HitTest(DrawContext d, CadPoint p)
        {
            if (DocumentHelper.IsHitTestable(CurrentSheet))
            {
                ShapePosition res = null;
                // The callback continues only while nothing has been hit, so enumeration stops at
                // the first layer whose HitTest returns a shape, in GetHitTestFlag's order. Layers
                // that fail IsHitTestable are skipped without changing d.Layer.
                this.EnumLayer(GetHitTestFlag(), (layer, isCurrent) =>
                {
                    if (DocumentHelper.IsHitTestable(layer))
                    {
                        d.Layer = layer;
                        res = CurrentSheet?.HitTest(d, p, layer);
                        return res == null;
                    }
                    return true;
                });
                return res;
            }
            return null;
        }

        /// <summary>
        /// Appends to the caller's captured list instead of returning a new one, so earlier entries
        /// stay. Every hit-testable layer, in GetCaptureFlag's order, is passed to the sheet with
        /// the rectangle, the whole flag and the filter.
        /// </summary>
        public void CaptureShapes(DrawContext d, List<ShapePosition> captured, CadRect r, bool whole, Func<CadShape, bool> filter)
        {
            if (DocumentHelper.IsHitTestable(CurrentSheet))
            {
                this.EnumLayer(GetCaptureFlag(), (layer, isCurrent) =>
                {
                    if (DocumentHelper.IsHitTestable(layer))
                    {
                        d.Layer = layer;
                        CurrentSheet?.CaptureShape(d, captured, r, whole, layer, filter);
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Same walk as CaptureShapes, passing the two points instead of a rectangle to the sheet's
        /// CaptureShape overload.
        /// </summary>
        public void CaptureShape(DrawContext d, List<ShapePosition> captured, CadPoint p0, CadPoint p1, Func<CadShape, bool> filter)
        {
            if (DocumentHelper.IsHitTestable(CurrentSheet))
            {
                this.EnumLayer(GetCaptureFlag(), (layer, isCurrent) =>
                {
                    if (DocumentHelper.IsHitTestable(layer))
                    {
                        d.Layer = layer;
                        CurrentSheet?.CaptureShape(d, captured, p0, p1, layer, filter);
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Collects every shape the filter accepts on each hit-testable layer of the current sheet,
        /// in GetCaptureFlag's layer order, paired with its layer; the list stays empty when no
        /// sheet is current or the sheet is not hit-testable.
        /// </summary>
        public List<ShapePosition> CaptureAllShapes(DrawContext d, Func<CadShape, bool> filter)
        {
            List<ShapePosition> tmp = new();
            if (CurrentSheet != null)
            {
                if (DocumentHelper.IsHitTestable(CurrentSheet))
                {
                    this.EnumLayer(GetCaptureFlag(), (layer, isCurrent) =>
                    {
                        if (DocumentHelper.IsHitTestable(layer))
                        {
                            foreach (var s in CurrentSheet.GetShapes(layer))
                            {
                                if (filter(s))
                                {
                                    tmp.Add(new ShapePosition(s, layer));
                                }
                            }
                        }
                        return true;
                    });
                }
            }
            return tmp;
        }

        public List<ShapePosition> CaptureConnectedShape(DrawContext d, ShapePosition target, Func<CadShape, bool> filter)
        {
            // Always returns a list: an empty one when the sheet or the target's layer is not
            // hit-testable, or when the sheet's call returns null.
            if (DocumentHelper.IsHitTestable(CurrentSheet) == false) { return new(); }
            if (DocumentHelper.IsHitTestable(target.Layer) == false) { return new(); }
            return CurrentSheet?.CaptureConnectedShape(d, target, filter) ?? new();
        }

        /// <summary>
        /// 「新規作成」処理
        /// </summary>
        public void OnFileNew()
        {
            mFileController.OnFileNew();
        }

        /// <summary>
        /// 「開く」処理
        /// </summary>
        /// <param name="path">開くファイルのパス</param>
        public void OnFileOpen(string path)
        {
            mFileController.OnFileOpen(path);
        }

        /// <summary>
        /// 指定した範囲をビットマップデータにして返却する
        /// </summary>
        /// <param name="rect">出力範囲</param>
        /// <param name="dpi">出力dpi</param>
        /// <param name="backGround">背景色</param>
        /// <param name="blackAndWhite">白黒</param>
        /// <param name="smoothing">スムースモード</param>
        /// <returns>出力データ</returns>
        public Bitmap CreateBitmap(CadRect rect, int dpi, Color backGround, bool blackAndWhite, bool smoothing)
        {
            return DocumentHelper.CreateBitmap(Document, rect, dpi, backGround, blackAndWhite, smoothing);
        }

        /// <summary>
        /// 閉じる前に呼び出されます。
        /// 様々なデータをシリアライズしてレジストリに保存します。
        /// </summary>
        public void CloseApp()
        {
            Document.CloseApp();
            mPrintController.CloseApp();
        }

        /// <summary>
        /// 保存するかどうか確認して文書の変更を破棄してよければtrueを返す。
        /// </summary>
        public bool OnApplicationClosing()
        {
            // Only a dirty document prompts. IsAsyncMode is switched off for the prompt and the
            // save, and the finally block sets it back to true on every exit path, including the
            // Cancel return.
            if (Document.IsDocumentDirty)
            {
                try
                {
                    mFileController.IsAsyncMode = false;

                    // Cancel, and Yes followed by a failed save, return false so the caller can
                    // stop closing; No and any other result fall through to true, discarding the
                    // changes.
                    switch (UIManager.ShowMessageBox("Save changed?", "Confirm", MessageBoxButton.YesNoCancel))
                    {
                        case MessageBoxResult.Cancel: return false;
                        case MessageBoxResult.Yes:
                            if (mFileController.OnFileSave(() => { }) == false)
                            {
                                return false;
                            }
                            break;
                    }
                }
                finally
                {
                    mFileController.IsAsyncMode = true;
                }
            }
            return true;
        }

        private void AddNewPage()
        {
            CadPage oldCurrentPage = CurrentPage;
            // Adds the page through PageManager.AddNewPage(-1) and switches to it through the
            // CurrentPage setter, so the current-page node precedes the add-page node.
            CadPage newPage = Document.PageManager.AddNewPage(-1);
            CurrentPage = newPage;
            UndoManager.AddUndoNode(new UndoAddPageNode(newPage));
        }

        private void DeleteCurrentPage()
        {
            if (CurrentPage == null) { return; }
            CadPage oldCurrentPage = CurrentPage;
            // A negative index from RemovePage stops the method after logging, with no undo node
            // and no dirty flag.
            int i = Document.PageManager.RemovePage(oldCurrentPage);
            if (i < 0)
            {
                DebugLog.Log(this, "Could not delete CurrentPage");
                return;
            }
            // The page now at the removed index becomes current, or the last page when the index
            // is past the end: deleting the third of three pages leaves two, so Pages.Last() is
            // chosen. The undo node is added after this switch.
            if (i >= Pages.Count)
            {
                CurrentPage = Pages.Last();
            }
            else
            {
                CurrentPage = Pages[i];
            }
            UndoManager.AddUndoNode(new UndoRemovePageNode(i, oldCurrentPage));
            this.Document.IsDocumentDirty = true;
        }

        /// <summary>
        /// 現在選んでいる図面があった上に新規図面を追加する。
        /// </summary>
        private void AddNewSheet()
        {
            // The new sheet takes the current sheet's scale, or 1.0 when no sheet is current; in
            // that case AddSheet then returns without inserting it.
            double oldSheetScale = CurrentSheet?.GetScale() ?? 1.0;
            Sheet newSheet = Document.PageManager.CreateNewSheet();
            newSheet.SetScale(oldSheetScale, true);
            AddSheet(newSheet);
        }

        /// <summary>
        /// 現在の図面を削除する
        /// </summary>
        /// <exception cref="Exception"></exception>
        private void DeleteCurrentSheet()
        {
            // Throws when no sheet is current, the same way RemoveSheet does.
            if (CurrentSheet == null) { throw new Exception("DeleteCurrentSheet : CurrentSheet is null"); }
            RemoveSheet(CurrentSheet);
        }

        /// <summary>
        /// 印刷のすべての設定を実施できるダイアログを起動する
        /// </summary>
        private bool OnFilePrintOpen()
        {
            try
            {
                // The dialog receives a callback that calls dc.InvalidateView(false), and printing
                // runs only when ShowDialog returns true. Any exception from building or showing
                // the dialog or from printing is reported by its message only, and the method
                // returns true in every case; OnCommand does not use that value.
                PrintControlDialog dlg = new(mPrintController, () => { dc.InvalidateView(false); });
                if (dc.UIManager.ShowDialog(dlg, null))
                {
                    mPrintController.Print(dlg);

                }
            }
            catch (Exception e)
            {
                UIManager.ShowErrorMessage(e.Message);
            }
            return true;

        }

    }
}
