/*
 * Plugin identity: the name is read from the assembly's file version info, the summary is fixed,
 * the description comes from resources.
 */
using PreCad.Plugin;
using System.Diagnostics;
using System.Reflection;
using Scripting.Properties;

namespace Scripting
{
	public class PluginInfo : IPreCadPluginInfo
	{
		public string PluginName
		{
			get
			{
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
				return info.ProductName;
			}
		}

		public string Summary => "PreCad" + " " + "Jw_opt4" + " " + "tools";
		public string Description => Resources.Description;
	}
}
