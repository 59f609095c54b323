/*
 * Holds radio buttons defined in XAML and turns any radio click into the plain OnClicked event,
 * which does not say which button was clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// UnitControl.xaml の相互作用ロジック
    /// </summary>
    public partial class UnitControl : UserControl
    {
        public UnitControl()
        {
            InitializeComponent();
        }

        public event EventHandler? OnClicked;

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            OnClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
