/*
 * Adapts an export plugin to the document writer interface by forwarding each step to the plugin.
 * Sheets and layers are exposed to it only as read-only lists.
 */
using PreCad.Plugin;

namespace PreCad.Document;

internal class PluginFileWriter : FileExchangePluginBase, IDocumentWriter, IExportPluginHost
{
    private IExportPlugin mPlugin;

    public IReadOnlyList<Sheet> Sheets => Document.PageManager.Sheets;
    public IReadOnlyList<CadLayer> Layers => Document.PageManager.Layers;

    public PluginFileWriter(IExportPlugin plugin,PluginDllInfo pluginDllInfo) : base(pluginDllInfo)
    {
        mPlugin = plugin;
    }


    public SupportFileType GetSupportFileType() => mPlugin.GetSupportFileType();
    public bool PreProcess(string path) => mPlugin.PreProcess(path);
    public void Write(string path) => mPlugin.ExportFile(path);
    /// <summary>
    /// Module settings are saved after the plugin's post step regardless of isCompleted.
    /// </summary>
    public void PostProcess(string path, bool isCompleted)
    {
        mPlugin.PostProcess(path, isCompleted);
        GetModuleSetting().Save(GetModuleSettingFolder());
    }

}
