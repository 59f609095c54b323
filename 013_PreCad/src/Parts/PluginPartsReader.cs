/*
 * Adapts an import-parts plugin to the parts reader registry, passing file reads and format
 * queries straight through to the plugin.
 */
using System.Collections.Generic;
using PreCad.Document;
using PreCad.Plugin;

namespace PreCad.Parts
{
    internal class PluginPartsReader : FileExchangePluginBase, IImportPartsPluginHost, IPartsImportReader
    {
        private readonly IImportPartsPlugin mPlugin;

        public PluginPartsReader(IImportPartsPlugin plugin, PluginDllInfo pluginDllInfo) : base(pluginDllInfo)
        {
            mPlugin = plugin;
        }

        public IEnumerable<CadParts> Read(string path)
        {
            var parts = mPlugin.CreateParts(path);
            var setting = GetModuleSetting();
            var folder = GetModuleSettingFolder();
            // The plugin's module setting is written back to its settings folder after every read.
            setting.Save(folder);
            return parts;
        }

        public SupportFileType GetSupportFileType()
        {
            return mPlugin.GetSupportFileType();
        }
    }
}
