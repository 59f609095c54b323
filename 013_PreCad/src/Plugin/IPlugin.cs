/*
 * Holds the base plugin identity, a name and a display name, and the host services that both the
 * import and export hosts inherit: draw contexts, dialogs over the main window, and module
 * settings. IPreCadPluginInfo separately describes a plugin by name, summary and description.
 */
using System.Windows;
using CadMath2D;
using PreCad.Document;
using PreCad.Setting;
using PreCad.Parts;

namespace PreCad.Plugin {
    public interface IPlugin {
        string Name { get; }
        string DisplayName { get; }
    }

    public interface IPluginHost{
        DrawContext DrawContext { get; }
        DrawContext GetDrawContext(Sheet sheet, CadLayer layer);
        bool OpenDialog(Window w);
        Window MainWindow { get; }
        string GetModuleSettingFolder();
        ModuleSetting GetModuleSetting();
    }

}


namespace PreCad.Plugin
{
    /// <summary>
    /// プラグインの情報を提供するインターフェースです。
    /// </summary>
    public interface IPreCadPluginInfo
    {
        /// <summary>
        /// プラグインの名前を取得します。
        /// </summary>
        string PluginName { get; }

        /// <summary>
        /// プラグインの概要を取得します。
        /// </summary>
        string Summary { get; }

        /// <summary>
        /// プラグインの詳細な説明。
        /// </summary>
        string Description { get; }
    }
}
