/*
 * Gives import and export plugins one surface over the current document, its pages, paper and
 * print settings, and the drawing controller. Document-level calls resolve CadDocument.GetInstance
 * on each access. Print, view, bitmap and dialog calls go through the controller passed to
 * Initialize, so those members can be used only after Initialize has run. Per-plugin settings are
 * located through the plugin DLL info given at construction.
 */
using PreCad.Plugin;
using PreCad.Setting;
using PreCad.Shape;
using PreCad.ViewModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using CadMath2D;

namespace PreCad.Document;

internal class FileExchangePluginBase
{
    /// <summary>
    /// Null until Initialize runs; each member that dereferences it with ! fails before then.
    /// </summary>
    private DrawController? dc;
    protected CadDocument Document { get => CadDocument.GetInstance(); }

    private PluginDllInfo _pluginDllInfo;
    private DrawContext? _drawContext;
    /// <summary>
    /// Created on first access and reused afterwards, so every GetDrawContext call hands out this
    /// same object.
    /// </summary>
    public DrawContext DrawContext
    {
        get
        {
            if (_drawContext is null) _drawContext = DrawContext.CreateFileDC();
            return _drawContext;
        }
    }

    public PaperSize PaperSize => Document.PaperSize;
    public double PrintScale { get => dc!.DocumentViewModel.PrintScale; set => dc!.DocumentViewModel.PrintScale = value; }
    public CadPoint PrintCenter { get => dc!.DocumentViewModel.PrintCenter; set => dc!.DocumentViewModel.PrintCenter = value; }
    public CadRect PrintArea => dc!.DocumentViewModel.GetPrintArea();
    public Window MainWindow => dc!.UIManager.GetMainWindow();

    public CadRect GetObjectArea(DrawContext drawContext, bool excludeNotVisible, bool excludeNotPrintable)
    {
        return dc!.DocumentViewModel.GetObjectArea(drawContext, excludeNotVisible, excludeNotPrintable);
    }

    /// <summary>
    /// Both settings lookups are keyed by the DLL info from the constructor. The reader and writer
    /// PostProcess methods use them to save the plugin's settings.
    /// </summary>
    public string GetModuleSettingFolder() => PluginManager.GetPluginSettingFolderName(_pluginDllInfo);
    public ModuleSetting GetModuleSetting() => PluginManager.GetModuleSetting(_pluginDllInfo);
    public void Initialize(DrawController dc) => this.dc = dc;
    public void AddShape(Sheet sheet, CadLayer layer, CadShape shape) => sheet.GetShapes(layer).Add(shape);
    /// <summary>
    /// Mutates and returns the shared file context, so pointing it at another sheet or layer also
    /// changes the object any earlier caller holds. The local dc shadows the controller field,
    /// which is why the controller is reached through this.dc.
    /// </summary>
    public DrawContext GetDrawContext(Sheet sheet, CadLayer layer)
    {
        var dc = DrawContext;
        dc.VariableManager = this.dc!.DocumentViewModel.Document.VariableManager;
        dc.Sheet = sheet;
        dc.Layer = layer;
        return dc;
    }
    public void ImportPage(string title, Func<CadPage, bool> func) => Document.ImportPage(title, func);
    public Sheet CreateNewSheet(string? newName = null) => Document.PageManager.CreateNewSheet(newName);
    public CadLayer CreateNewLayer(string? newName = null) => Document.PageManager.CreateNewLayer(newName);
    public void SetCurrentSheet(Sheet sheet) => dc!.DocumentViewModel.CurrentSheet = sheet;
    public void SetCurrentLayer(CadLayer layer) => dc!.DocumentViewModel.CurrentLayer = layer;
    public void NormalizeSheets(SheetsNormalizeMode mode) => DocumentHelper.NormalizeSheets(Document.PageManager, mode);
    public void NormalizeLayers(LayersNormalizeMode mode) => DocumentHelper.NormalizeLayers(Document.PageManager, mode);
    /// <summary>
    /// With forceStockPaperSize, the nearest stock size is taken even when it is far off. Otherwise
    /// a stock size is used only when both sides match within 0.5; any other size is kept as given,
    /// unnamed.
    /// </summary>
    public void SetPaperSize(CadSize size, bool forceStockPaperSize)
    {
        if (forceStockPaperSize) Document.PaperSize = PaperSizeManager.GetNearStockPaperSize(size);
        else Document.PaperSize = PaperSizeManager.GetPaperSize(size);
    }
    public bool EnumPage(Func<CadPage, int, bool> f) => Document.PageManager.EnumPage(f);
    public IList<CadShape> GetShapes(Sheet sheet, CadLayer layer) => sheet.GetShapes(layer);
    public string GetNewLayerName() => Document.PageManager.GetNewLayerName("Layer");
    public string GetNewSheetName() => Document.PageManager.GetNewSheetName("Sheet");
    public bool OpenDialog(Window w) => dc!.UIManager.ShowDialog(w, null);

    public Bitmap CreateBitmap(CadRect rect, int dpi, Color background, bool blackAndWhite, bool smoothing)
        => dc!.DocumentViewModel.CreateBitmap(rect, dpi, background, blackAndWhite, smoothing);

    public Metafile CreateMetafile(CadRect rect, int dpi, Color backGround, bool blackAndWhite, EmfType emfType)
        => DocumentHelper.CreateMetafile(dc!.DocumentViewModel.Document, rect, dpi, backGround, blackAndWhite, emfType);

    public FileExchangePluginBase(PluginDllInfo pluginDllInfo)
    {
        _pluginDllInfo = pluginDllInfo;
    }
}
