/*
 * Shared settings: folder and file names for plugin and module settings, a periodic update
 * interval in milliseconds, and default GDI+ smoothing, text and interpolation modes.
 */
using System.IO.Compression;
using System.Net.NetworkInformation;

namespace PreCad
{
    static class PreCadConst
    {
        public const string PluginSubFolderName = "Plugins";
        public const string PluginSettingSubFolderName = "Plugin";
        public const string NativeSettingSubFolderName = "Built-in";
        public const string ModuleSettingName = "module.setting";

        public const int PeiodicUpdatMS = 600; // ms

        /// <summary>
        /// These are static fields rather than const, so other code can reassign the rendering
        /// defaults at runtime.
        /// </summary>
        public static System.Drawing.Drawing2D.SmoothingMode DefaultSmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        public static System.Drawing.Text.TextRenderingHint DefaultTextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        public static System.Drawing.Drawing2D.InterpolationMode DefaultInterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
    }
}
