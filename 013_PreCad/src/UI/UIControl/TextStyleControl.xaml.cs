/*
 * Code-behind for a public user control whose only logic is loading its XAML layout.
 */
using System.Windows.Controls;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// TextStyleControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TextStyleControl : UserControl
    {
        public TextStyleControl()
        {
            InitializeComponent();
        }
    }
}
