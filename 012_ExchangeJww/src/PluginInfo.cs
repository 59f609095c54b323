using System;
using System.Diagnostics;
using System.Reflection;
using PreCad.Plugin;

namespace ExchangeJww
{
    public class PluginInfo : IPreCadPluginInfo
    {
        /// <summary>
        /// The plugin name comes from the product name in the assembly's file version info.
        /// </summary>
        public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName!;
        public string Summary => Properties.Resources.Summary;
        public string Description => Properties.Resources.Description;

        public PluginInfo()
        {
            string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;

            // Resolves JwwHelper from a folder named after the product, under the plug-in's own
            // directory, since it sits outside the default probing path.
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                if (e.Name.StartsWith("JwwHelper,", StringComparison.OrdinalIgnoreCase))
                {
                    return Assembly.LoadFile(Path.Combine(assemblyDir, PluginName, "JwwHelper.dll"));
                }
                // Returning null lets other resolvers handle every other assembly.
                return null;
            };
        }
    }
}
