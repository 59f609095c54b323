/*
 * Contract for a copy plugin: it is initialised with a host, lists its clipboard formats and
 * copies shapes grouped by layer within given bounds; Settings defaults to none.
 */
using System.Collections.Generic;
using PreCad.Shape;
using CadMath2D;
using PreCad.Document;
using PreCad.CopyPaste;

namespace PreCad.Plugin
{
    public interface IEditCopyPlugin : IPlugin
    {
        void Initialize(IEditCopyPluginHost host);
        SupportClipboardFormat[] SupportFomats { get; }
        string SupportFormatsSummary { get; }
        void Copy(Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds);
        System.Action Settings => null;
    }
}
