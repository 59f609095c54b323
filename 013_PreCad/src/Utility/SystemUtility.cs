using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PreCad.Utility
{
    /// <summary>
    /// Folders, version and shell services of the program. Settings live under the user's
    /// application-data folder in "PreCad"; the setting folders are created when asked for, so
    /// callers can write into them straight away.
    /// </summary>
    public static class SystemUtility
    {
        private const string SETTING_ROOT_FOLDER_NAME = "PreCad";

        /// <summary>
        /// Folder of the program's assembly, without a trailing separator.
        /// </summary>
        public static string GetAppFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? AppContext.BaseDirectory;
        }

        /// <summary>
        /// The program's assembly version, for example "2.12.0.0".
        /// </summary>
        public static string GetAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
        }

        /// <summary>
        /// Root of the user's settings (settings.config, keyboard.par, calculator.par ...).
        /// </summary>
        public static string GetSettingRootFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SETTING_ROOT_FOLDER_NAME);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A subfolder of the settings root, such as "Style", "Printer" or "Plugin\name".
        /// </summary>
        public static string GetSettingFolder(string name)
        {
            var folder = Path.Combine(GetSettingRootFolder(), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Opens the URL with the program the shell associates with it, usually the browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true,
            });
        }

        /// <summary>
        /// The font of new text styles, taken from the localized resources.
        /// </summary>
        public static string GetDefaultFontName()
        {
            return Properties.Resources.DefaultFontName;
        }
    }
}
