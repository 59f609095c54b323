using PreCad.Utility;
using System.Windows.Controls;

namespace PreCad.UI.ToolControl
{
    /// <summary>
    /// Option panel of the print area tool: the print magnification in percent, and buttons that
    /// centre the print area on the paper, fit it to the paper and finish the tool.
    /// </summary>
    internal partial class PrintAreaPanel : UserControl
    {
        public PrintAreaPanel()
        {
            InitializeComponent();
            Part_Center.Content = CreateIcon(Properties.Resources.ic_printarea_center);
            Part_Fit.Content = CreateIcon(Properties.Resources.ic_printarea_fit);
        }

        private static Image CreateIcon(System.Drawing.Bitmap bitmap)
        {
            var image = BitmapUtility.BitmapToControlsImage(bitmap);
            image.Width = 16;
            image.Height = 16;
            return image;
        }
    }
}
