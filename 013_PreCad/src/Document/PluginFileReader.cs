/*
 * Adapts an import plugin to the document reader interface by forwarding each step to the plugin.
 * It hands the plugin mutable views of the document's sheets and layers.
 */
using PreCad.Plugin;

namespace PreCad.Document;

internal class PluginFileReader : FileExchangePluginBase, IDocumentReader, IImportPluginHost
{
    private readonly IImportPlugin mPlugin;

    public IList<Sheet> Sheets => Document.PageManager.Sheets;
    public IList<CadLayer> Layers => Document.PageManager.Layers;

    public PluginFileReader(IImportPlugin plugin, PluginDllInfo pluginDllInfo) : base(pluginDllInfo)
    {
        mPlugin = plugin;
    }


    public SupportFileType GetSupportFileType() => mPlugin.GetSupportFileType();
    public bool PreProcess(string path) => mPlugin.PreProcess(path);
    public void Read(string path) => mPlugin.ImportFile(path);
    /// <summary>
    /// Module settings are saved after the plugin's post step whether or not the read completed.
    /// </summary>
    public void PostProcess(string path, bool isCompleted)
    {
        mPlugin.PostProcess(path, isCompleted);
        GetModuleSetting().Save(GetModuleSettingFolder());
    }

}
