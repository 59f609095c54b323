using System.Diagnostics;
using System.Reflection;

using PreCad.Plugin;

namespace ExchangeEmf;

public class PluginInfo : IPreCadPluginInfo
{
    public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;
    public string Summary => Properties.Resources.Summary;
    public string Description => Properties.Resources.Description;

    public PluginInfo()
    {
        string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;

        // Resolves EmfHelper from a folder named after the product, under the plug-in's own
        // directory, since it sits outside the default probing path.
        AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
        {
            if (e.Name.StartsWith("EmfHelper,", StringComparison.OrdinalIgnoreCase))
            {
                return Assembly.LoadFile(Path.Combine(assemblyDir, PluginName, "EmfHelper.dll"));
            }
            // Returning null lets other resolvers handle every other assembly.
            return null;
        };
    }
}
