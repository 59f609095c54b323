/*
 * Supplies plugin metadata: the name comes from the assembly file's product name, and the summary
 * and description from resources.
 */
using PreCad.Plugin;
using CncHobby.Properties;
using System.Diagnostics;
using System.Reflection;

namespace CncHobby
{
    public class PluginInfo : IPreCadPluginInfo
    {
        public string PluginName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;

        public string Summary => Resources.Summary;

        public string Description => Resources.Description;
    }
}
