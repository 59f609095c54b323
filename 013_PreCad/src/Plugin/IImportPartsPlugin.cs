/*
 * Plugin contract for reading a file of a supported type into a sequence of CadParts, once
 * initialized with a host.
 */
using System.Collections.Generic;
using PreCad.Document;
using PreCad.Parts;

namespace PreCad.Plugin {
    public interface IImportPartsPlugin : IPlugin {
        void Initialize(IImportPartsPluginHost host);
        SupportFileType GetSupportFileType();
        IEnumerable<CadParts> CreateParts(string path);
    }
}
