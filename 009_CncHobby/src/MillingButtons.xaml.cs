/*
 * Code-behind for the option control whose save and load buttons MillingGCodeTool wires up.
 */
using System.Windows;
using System.Windows.Controls;

namespace CncHobby
{
    /// <summary>
    /// MillingButtons.xaml の相互作用ロジック
    /// </summary>
    public partial class MillingButtons : UserControl
    {
        public MillingButtons()
        {
            InitializeComponent();
        }
    }
}
