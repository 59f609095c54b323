/*
 * Code-behind for a numeric text field edited through plus and minus buttons or through a
 * calculator dialog opened by clicking the field. Each path writes the new number into the Value
 * text box and then pushes it to the bound source at once. The binding on Value's Text is assumed
 * to exist. Text that does not parse is left untouched by the buttons and is not handed to the
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#nullable enable

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// GradientStopControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class GradientStopControl : UserControl
    {
        public GradientStopControl()
        {
            InitializeComponent();
        }

        private void Plus_Click(object sender, RoutedEventArgs e)
        {
            // Steps by exactly 1. For example, "2.5" becomes "3.5".
            if (float.TryParse(Value.Text, out float val))
            {
                val++;
                Value.Text = val.ToString();
                // Setting Text alone would wait for the binding's update trigger, so the source is
                // updated right away.
                Value.GetBindingExpression(TextBox.TextProperty)!.UpdateSource();
            }
        }

        private void Minus_Click(object sender, RoutedEventArgs e)
        {
            if (float.TryParse(Value.Text, out float val))
            {
                val--;
                Value.Text = val.ToString();
                Value.GetBindingExpression(TextBox.TextProperty)!.UpdateSource();
            }
        }

        private void Value_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var dialog = new CalculatorDialog
            {
                Owner = Window.GetWindow(this),  //親ウィンドウ
            };
            var tb = (TextBox)sender;
            dialog.WindowStartupLocation = WindowStartupLocation.Manual;
            // The anchor is the field's top-right corner in screen coordinates, so the dialog
            // opens beside the field.
            var point = tb.PointToScreen(new Point(tb.ActualWidth, 0));
            // The dialog is centred vertically on the anchor unless that overruns the work area.
            // If the bottom would overrun, its bottom edge sits on the anchor. If the top would go
            // above zero, its top edge sits on the anchor. For example, with a height of 300 and
            // an anchor Y of 100, 100 - 150 < 0, so Top = 100.
            if (SystemParameters.WorkArea.Height < point.Y + dialog.Height / 2)
            {
                dialog.Top = point.Y - dialog.Height;
            }
            else if (point.Y - dialog.Height / 2 < 0)
            {
                dialog.Top = point.Y;
            }
            else
            {
                dialog.Top = point.Y - dialog.Height / 2;
            }
            dialog.Left = point.X;

            if (double.TryParse(Value.Text, out double val))
            {
                dialog.Value = val;
            }
            // A cancelled dialog leaves the text and the source unchanged.
            if (dialog.ShowDialog() == true)
            {
                Value.Text = dialog.Value.ToString();
                Value.GetBindingExpression(TextBox.TextProperty)!.UpdateSource();
            }
        }
    }
}
