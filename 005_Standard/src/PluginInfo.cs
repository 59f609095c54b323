using System.Diagnostics;
using System.Reflection;
using PreCad.Plugin;
using Standard.Properties;

namespace Standard
{
    /// <summary>
    /// プラグインの情報.
    /// </summary>
    public class PluginInfo : IPreCadPluginInfo
    {
        /// <summary>
        /// プラグインの名前.
        /// </summary>
        public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;

        /// <summary>
        /// プラグインの概要.
        /// </summary>
        public string Summary => "PreCad standard tools";

        /// <summary>
        /// プラグインの説明文.
        /// </summary>
        public string Description => Resources.Description;
    }
}
