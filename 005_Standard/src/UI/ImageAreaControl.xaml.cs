using System.Windows.Controls;

namespace Standard.UI
{
    /// <summary>
    /// ImageExportTool's option panel part: buttons that set the export area to the paper or to the
    /// drawn objects, and the margin put around the objects (bound to the tool's ObjectMargin).
    /// </summary>
    public partial class ImageAreaControl : UserControl
    {
        public ImageAreaControl()
        {
            InitializeComponent();
        }
    }
}
