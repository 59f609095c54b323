/*
 * Supplies the plugin's name and texts. On construction it hooks assembly resolution so the
 * SfcHelper dependency is loaded from a subfolder named after the product.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using System.Diagnostics;
using System.Reflection;

namespace ExchangeSfc;
public class PluginInfo : IPreCadPluginInfo
{
    public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;
    public string Summary => Properties.Resources.Summary;
    public string Description => Properties.Resources.Description;

    public PluginInfo()
    {
        string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;

        AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
        {
            // Only requests for SfcHelper are answered here. Returning null leaves every other
            // assembly to the normal resolution.
            if (e.Name.StartsWith("SfcHelper,", StringComparison.OrdinalIgnoreCase))
            {
                return Assembly.LoadFile(Path.Combine(assemblyDir, $@"{PluginName}\SfcHelper.dll"));
            }
            return null;
        };
    }
}
