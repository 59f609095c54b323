/*
 * Code-behind for a user control that only loads its markup and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

#nullable enable

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// GradationControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class GradationControl : UserControl
    {
        public GradationControl()
        {
            InitializeComponent();
        }
    }
}
