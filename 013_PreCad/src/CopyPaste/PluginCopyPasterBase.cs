/*
 * Supplies the host services that plugin copy/paste wrappers expose. These are document and paper
 * data, draw context, main window and dialogs, unit conversion, layers, shape attributes, metafile
 * and bitmap rendering, and per-plugin settings. Nearly all of them forward to the DrawController,
 * its view model or its current tool; the settings calls go to PluginManager instead. The
 * constructor stores only the plugin info, so Initialize must supply the DrawController before any
 * member that uses it. CurrentLayer, CurrentSheet and Layers throw when the view model has no
 * value for them.
 */
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using PreCad.Plugin;
using PreCad.Tool;
using CadMath2D;
using PreCad.Shape;
using PreCad.Document;
using System.Drawing.Imaging;
using System.Drawing;

namespace PreCad.CopyPaste
{
    class PluginCopyPasterBase
    {
        /// <summary>
        /// Assigned only in Initialize.
        /// </summary>
        private DrawController mDrawController;
        /// <summary>
        /// Identifies the plugin when its settings folder and settings are looked up.
        /// </summary>
        private PluginDllInfo mPluginDllInfo;

        /// <summary>
        /// Taken from the document singleton, not from the controller.
        /// </summary>
        protected CadDocument Document => CadDocument.GetInstance();
        protected DocumentViewModel DocumentViewModel => mDrawController.DocumentViewModel;

        public PaperSize PaperSize => Document.PaperSize;

        public DrawContext DrawContext => mDrawController.DrawContext;

        public Window MainWindow => mDrawController.UIManager.GetMainWindow();

        public CadLayer CurrentLayer => mDrawController.DocumentViewModel.CurrentLayer ?? throw new Exception($"{nameof(PluginTool)}: {nameof(CurrentLayer)}: value is null. Maybe document is not initialized.");

        public Sheet CurrentSheet => mDrawController.DocumentViewModel.CurrentSheet ?? throw new Exception($"{nameof(PluginTool)}: {nameof(CurrentSheet)}: value is null. Maybe document is not initialized.");

        public IReadOnlyList<CadLayer> Layers => mDrawController.DocumentViewModel.Layers ?? throw new Exception($"{nameof(PluginTool)}: {nameof(Layers)}: value is null. Maybe document is not initialized.");

        public PluginCopyPasterBase(PluginDllInfo pluginDllInfo)
        {
            mPluginDllInfo = pluginDllInfo;
        }

        /// <summary>
        /// Takes the controller's draw context, sets its sheet and layer, and returns it so the
        /// caller can draw for that sheet and layer.
        /// </summary>
        public DrawContext GetDrawContext(Sheet sheet, CadLayer layer)
        {
            var drawContext = DrawContext;
            drawContext.Sheet = sheet;
            drawContext.Layer = layer;
            return drawContext;
        }
        /// <summary>
        /// Returns whatever result the UI manager's dialog call reports.
        /// </summary>
        public bool OpenDialog(Window w)
        {
            return mDrawController.UIManager.ShowDialog(w);
        }

        public void Initialize(DrawController drawController)
        {
            mDrawController = drawController;
        }

        /// <summary>
        /// Rendering is done by the current tool, so the output depends on which tool is current at
        /// the time of the call.
        /// </summary>
        public Metafile CreateMetaFile(Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect r, EmfType emfType)
        {
            return mDrawController.CurrentTool.CreateMetaFile(layerShapesMap, r, emfType);
        }

        public Bitmap CreateBitmap(Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect r, System.Drawing.Color bgColor, bool useAlpha, int dpi, bool smoothing)
        {
            return mDrawController.CurrentTool.CreateBitmap(layerShapesMap, r, bgColor, useAlpha, dpi, smoothing);
        }
        /// <summary>
        /// Conversions go to the controller, with enableUnit passed through unchanged.
        /// </summary>
        public double DocToPaper(double x, bool enableUnit) => mDrawController.DocToPaper(x, enableUnit);
        public CadPoint DocToPaper(CadPoint p, bool enableUnit) => mDrawController.DocToPaper(p, enableUnit);
        public double PaperToDoc(double x, bool enableUnit) => mDrawController.PaperToDoc(x, enableUnit);
        public CadPoint PaperToDoc(CadPoint p, bool enableUnit) => mDrawController.PaperToDoc(p, enableUnit);
        /// <summary>
        /// The current tool applies the attributes whose ids are given in attrs to the shape.
        /// </summary>
        public void ApplyAttributes(CadShape shape, params int[] attrs)
        {
            mDrawController.CurrentTool.ApplyAttributes(shape, attrs);
        }

        public object? GetShapeAttribute(int id)
        {
            return mDrawController.CurrentTool.GetShapeAttribute(id);
        }

        public bool IsNewLayerNameValid(string name)
        {
            return mDrawController.DocumentViewModel.IsNewLayerNameValid(name);
        }

        /// <summary>
        /// Passing null leaves the choice of name to the view model.
        /// </summary>
        public CadLayer CreateNewLayer(string? name = null)
        {
            return mDrawController.DocumentViewModel.CreateNewLayer(name);
        }

        /// <summary>
        /// changeCurrent decides whether the added layer becomes the current one.
        /// </summary>
        public void AddLayer(CadLayer layer, bool changeCurrent)
        {
            mDrawController.DocumentViewModel.AddLayer(layer, changeCurrent);
        }

        /// <summary>
        /// Uses only the plugin info from the constructor, so it works even before Initialize.
        /// </summary>
        public string GetModuleSettingFolder()
        {
            return PluginManager.GetPluginSettingFolderName(mPluginDllInfo);
        }

        public Setting.ModuleSetting GetModuleSetting()
        {
            return PluginManager.GetModuleSetting(mPluginDllInfo);
        }
    }
}
