/*
 * Code-behind for a user control that only loads its markup and has no logic.
 */
using System.Windows;
using System.Windows.Controls;

#nullable enable

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// LineStyleControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LineStyleControl : UserControl
    {
        public LineStyleControl()
        {
            InitializeComponent();
        }
    }
}
