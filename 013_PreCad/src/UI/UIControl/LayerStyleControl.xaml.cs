/*
 * Code-behind for a control whose button opens Part_Popup. A mouse press on the popup's close
 * element hides the popup again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#nullable enable

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// LayerStyleControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class LayerStyleControl : UserControl
    {
        public LayerStyleControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opening is one-way here; only the close element's handler sets IsOpen back to false.
            Part_Popup.IsOpen = true;
        }

        private void Part_Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Part_Popup.IsOpen = false;
        }
    }
}
