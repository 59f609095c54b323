/*
 * Code-behind that only loads the XAML layout of the option panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Standard.UI
{
    public partial class CoordinateFileControl : UserControl
    {
        public CoordinateFileControl()
        {
            InitializeComponent();
        }
    }
}
