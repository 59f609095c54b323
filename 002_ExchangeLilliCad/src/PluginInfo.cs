using PreCad.Plugin;
using System.Diagnostics;
using System.Reflection;

namespace ExchangeLilliCad;

/// <summary>
/// Tells the host's plug-in loader about this DLL; without it the DLL is skipped.
/// </summary>
public class PluginInfo : IPreCadPluginInfo
{
    /// <summary>
    /// The ProductName from the file version info of this assembly.
    /// </summary>
    public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;

    public string Summary => "LilliCad file import";

    public string Description => "Opens LilliCad text drawings (*.lcd): paper, scale, layers and shapes.";
}
