/*
 * Describes the DXF plugin to the host: fixed summary and description texts, and a name taken from
 * the loaded assembly's file version information.
 */
using System.Diagnostics;
using System.Reflection;
using PreCad.Plugin;

namespace ExchangeDxf
{
    public class PluginInfo : IPreCadPluginInfo
    {
        /// <summary>
        /// ProductName is read from the version resource of the file at the executing assembly's
        /// location.
        /// </summary>
        public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;

        public string Summary => "PreCad DXF import and export";

        public string Description => "Opens DXF files as drawings (layers, line types, lines, polylines, circles, arcs, ellipses, texts, blocks and dimensions) and saves drawings as DXF (AutoCAD 2007 format, UTF-8).";
    }
}
