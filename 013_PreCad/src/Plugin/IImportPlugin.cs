/*
 * Defines how an import plugin builds document content through its host. The plugin is initialized
 * with the host, then handles the source path in PreProcess, ImportFile and PostProcess steps.
 * Unlike the export host, this host gives mutable sheet and layer lists. It also offers ways to
 * create sheets and layers, set the paper size, import pages, normalize, and add shapes to a sheet
 * and layer pair.
 */
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;

namespace PreCad.Plugin {
    public interface IImportPlugin : IPlugin {
        void Initialize(IImportPluginHost host);
        SupportFileType GetSupportFileType();
        bool PreProcess(string path);
        void ImportFile(string path);
        void PostProcess(string path, bool isCompleted);
    }

    public interface IImportPluginHost : IPluginHost, IDocumentInfo {
        IList<Sheet> Sheets { get; }
        IList<CadLayer> Layers { get; }

        void SetPaperSize(CadSize size, bool forceStockPaperSize);
        void ImportPage(string title, System.Func<CadPage,bool> func);
        Sheet CreateNewSheet(string? newName = null);
        CadLayer CreateNewLayer(string? newName = null);
        void SetCurrentSheet(Sheet sheet);
        void SetCurrentLayer(CadLayer layer);
        void NormalizeSheets(SheetsNormalizeMode mode);
        void NormalizeLayers(LayersNormalizeMode mode);
        void AddShape(Sheet sheet, CadLayer layer, CadShape shape);
        IList<CadShape> GetShapes(Sheet sheet, CadLayer layer);
    }
}
