/*
 * Supplies the PNG export plug-in's name, summary and description through IPreCadPluginInfo.
 */
using System.Diagnostics;
using System.Reflection;

using PreCad.Plugin;

namespace ExchangePng
{
    public class PluginInfo : IPreCadPluginInfo
    {
        /// <summary>
        /// The name is the ProductName stored in this assembly's file version info, not a fixed
        /// string.
        /// </summary>
        public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;

        public string Summary => "PNG image export";

        public string Description => "Saves the paper or the print area of the current page as a PNG image, at a chosen resolution, on a white or transparent background.";
    }
}
