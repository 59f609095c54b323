/*
 * Code-behind for a user control whose only logic is loading its XAML.
 */
using System.Windows.Controls;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// SnapControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class SnapControl : UserControl
    {
        public SnapControl()
        {
            InitializeComponent();
        }
    }
}
