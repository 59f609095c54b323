using System.Diagnostics;
using System.Reflection;

using PreCad.Plugin;

namespace ExchangeHpgl;

public class PluginInfo : IPreCadPluginInfo
{
    public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;
    public string Summary => "HPGL import and export";
    public string Description => "Opens HP-GL/2 plot files (*.hpgl, *.hgl) as drawings and saves drawings as HP-GL/2 plot files.";

    public PluginInfo()
    {
        string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;

        // Resolves HpglHelper from a folder named after the product, under the plug-in's own
        // directory, since it sits outside the default probing path.
        AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
        {
            if (e.Name.StartsWith("HpglHelper,", StringComparison.OrdinalIgnoreCase))
            {
                return Assembly.LoadFile(Path.Combine(assemblyDir, PluginName, "HpglHelper.dll"));
            }
            // Returning null lets other resolvers handle every other assembly.
            return null;
        };
    }
}
