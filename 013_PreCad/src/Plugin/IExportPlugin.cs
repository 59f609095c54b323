/*
 * Defines the contract between an export plugin and its host. The host exposes read-only sheets
 * and layers, page enumeration, shape lookup and rendering. The plugin has separate PreProcess,
 * ExportFile and PostProcess steps that each take the target path, and the last also receives
 * whether the export completed.
 */
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;

namespace PreCad.Plugin {
    public interface IExportPlugin: IPlugin{
        void Initialize(IExportPluginHost host);
        SupportFileType GetSupportFileType();
        bool PreProcess(string path);
        void ExportFile(string path);
        void PostProcess(string path, bool isCompleted);
    }

    public interface IExportPluginHost : IPluginHost, IImageCreator, IDocumentInfo {
        IReadOnlyList<Sheet> Sheets { get; }
        IReadOnlyList<CadLayer> Layers { get; }
        bool EnumPage(System.Func<CadPage, int, bool> f);
        IList<CadShape> GetShapes(Sheet sheet, CadLayer layer);
    }
}
