/*
 * Reports the plugin's name, summary and description to the host. The name comes from the product
 * name stamped on this assembly's file. The constructor also makes .NET load SakraCadHelper from a
 * folder beside this assembly that carries that same name.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

using PreCad.Plugin;

namespace ExchangeSakraCad
{
    public class PluginInfo : IPreCadPluginInfo
    {
        public string PluginName
        {
            get
            {
                // Reads the file's version info again on each access, because nothing is cached.
                FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return ver.ProductName!;
            }
        }
        public string Summary
        {
            get { return Properties.Resources.Summary; }
        }

        public string Description
        {
            get { return Properties.Resources.Description; }
        }

        public PluginInfo()
        {
            string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
            // .NET raises this event only after its normal probing fails. Each new PluginInfo adds
            // another handler.
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                // The trailing comma matches "SakraCadHelper, Version=..." but not a longer name
                // that merely starts with "SakraCadHelper".
                if (e.Name.StartsWith("SakraCadHelper,", StringComparison.OrdinalIgnoreCase))
                {
                    // For example, with product name "X", this loads X\SakraCadHelper.dll under
                    // the plugin's own directory.
                    return Assembly.LoadFile(Path.Combine(assemblyDir, PluginName + "\\SakraCadHelper.dll"));
                }
                // Returning null leaves the request to other handlers, or lets it fail.
                return null;
            };
        }
    }
}
