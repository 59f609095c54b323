/*
 * Exports the current drawing as a PNG image through a plugin host. PreProcess seeds a dialog from
 * four persisted options and writes them back only when the dialog is confirmed. ExportFile then
 * reads the same options to choose the area and background colour, has the host render a bitmap,
 * and saves it. Initialize must run first, since every option and export step goes through the
 * host.
 */
using System.Drawing.Imaging;
using CadMath2D;

namespace ExchangePng
{
    public class ExportPng  : PreCad.Plugin.IExportPlugin
    {
        private PreCad.Plugin.IExportPluginHost? mHost;

        public string Name => this.GetType().Name;
        public string DisplayName => "Export PNG file";
        /// <summary>
        /// Each option is stored in the host's module settings under the property's own name, so
        /// values persist between exports; the second argument is the default used when nothing is
        /// stored yet.
        /// </summary>
        bool BackgroundTransparent
        {
            get => mHost!.GetModuleSetting().GetBoolean(nameof(BackgroundTransparent), false);
            set => mHost!.GetModuleSetting().PutBoolean(nameof(BackgroundTransparent), value);
        }
        bool PrintAreaOnly
        {
            get => mHost!.GetModuleSetting().GetBoolean(nameof(PrintAreaOnly), false);
            set => mHost!.GetModuleSetting().PutBoolean(nameof(PrintAreaOnly), value);
        }
        bool Smoothing
        {
            get => mHost!.GetModuleSetting().GetBoolean(nameof(Smoothing), true);
            set => mHost!.GetModuleSetting().PutBoolean(nameof(Smoothing), value);
        }
        int Dpi
        {
            get => mHost!.GetModuleSetting().GetInt(nameof(Dpi), 100);
            set => mHost!.GetModuleSetting().PutInt(nameof(Dpi), value);
        }

        public void Initialize(PreCad.Plugin.IExportPluginHost host)
        {
            mHost = host;
        }
        public PreCad.Document.SupportFileType GetSupportFileType()
        {
            return new PreCad.Document.SupportFileType("PNG file", new string[] { "png" });
        }
        public void ExportFile(string path)
        {
            // As a 32-bit ARGB value, -1 is opaque white (0xffffffff), while 0x00ffffff keeps
            // white but with zero alpha, giving a transparent background.
            int backColor = BackgroundTransparent ? 0x00ffffff : -1;
            // The whole paper is centred on the origin (as the editor draws it); otherwise the
            // host's print area is used as is.
            CadRect printArea = PrintAreaOnly ? mHost!.PrintArea : new CadRect(new CadMath2D.CadPoint(-mHost!.PaperSize.Width / 2, -mHost!.PaperSize.Height / 2), mHost!.PaperSize.GetSize());
            var image = mHost!.CreateBitmap(printArea, Dpi, PreCad.Utility.ColorHelper.ToFormsColor(backColor), false, Smoothing);
            image.Save(path, ImageFormat.Png);
        }
        public bool PreProcess(string path)
        {
            var dialog = new ExportPngDialog();
            dialog.BGTransparent = BackgroundTransparent;
            dialog.DPI = Dpi;
            dialog.PrintAreaOnly = PrintAreaOnly;
            dialog.Smoothing = Smoothing;
            // A cancelled dialog returns before the write-backs below, leaving the stored settings
            // unchanged.
            if (mHost!.OpenDialog(dialog) is false)
            {
                return false;
            }
            Dpi = dialog.DPI;
            BackgroundTransparent = dialog.BGTransparent;
            PrintAreaOnly = dialog.PrintAreaOnly;
            Smoothing = dialog.Smoothing;
            return true;
        }
        public void PostProcess(string path, bool isCompleted)
        {
        }
    }

}
