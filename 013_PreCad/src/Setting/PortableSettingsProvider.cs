using System.Collections.Specialized;
using System.Configuration;

namespace PreCad.Setting
{
    /// <summary>
    /// The settings provider the program installs on its settings classes: every setting is kept
    /// in SettingsFileName inside PortableSettingsProviderBase.SettingsDirectory.
    /// </summary>
    public class PortableSettingsProvider : PortableSettingsProviderBase
    {
        /// <summary>
        /// Name of the settings file. Set it before ApplyProvider.
        /// </summary>
        public static string SettingsFileName { get; set; } = "settings.config";

        protected override string FileName => SettingsFileName;

        /// <summary>
        /// Makes one PortableSettingsProvider the only provider of the given settings and of all
        /// their properties, then reloads them, so values already read come from the file.
        /// </summary>
        public static void ApplyProvider(params ApplicationSettingsBase[] settingsList)
        {
            var provider = new PortableSettingsProvider();
            provider.Initialize(nameof(PortableSettingsProvider), new NameValueCollection());
            foreach (var settings in settingsList)
            {
                settings.Providers.Clear();
                settings.Providers.Add(provider);
                foreach (SettingsProperty property in settings.Properties)
                {
                    property.Provider = provider;
                }
                settings.Reload();
            }
        }
    }
}
