/*
 * Gives the host the plugin's name, taken from the assembly's product name, and its summary and
 * description, taken from resources.
 */
namespace ExchangeJwc
{
    public class PluginInfo : PreCad.Plugin.IPreCadPluginInfo
    {
        public string PluginName    => System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
        public string Summary       => ExchangeJwc.Properties.Resources.Summary;
        public string Description   => ExchangeJwc.Properties.Resources.Description;
    }
}
