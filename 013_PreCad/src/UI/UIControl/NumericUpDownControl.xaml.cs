/*
 * An integer spinner. Value is a dependency property, defaulting to 1, that binds two-way by
 * default. Max and Min are plain properties stored on Part_RangeRule, so they cannot be binding
 * targets. The up and down buttons change Value by one and clamp it to those bounds. Up and Down
 * keys in the text box raise the matching button's Click and hold it in the pressed state until
 * the key is released.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#nullable enable

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// NumericUpDownControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericUpDownControl : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumericUpDownControl), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int Max
        {
            get { return Part_RangeRule.Max; }
            set { Part_RangeRule.Max = value; }
        }

        public int Min
        {
            get { return Part_RangeRule.Min; }
            set { Part_RangeRule.Min = value; }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public NumericUpDownControl()
        {
            InitializeComponent();

            // 初期化が呼ばれないので直に設定
            NUDTextBox.Text = Value.ToString();
        }

        private void NUDButtonUP_Click(object sender, RoutedEventArgs e)
        {
            // Clamps as well as increments. For example, with Max 10, Value 10 stays 10, and a
            // Value of 12 set from outside becomes 10.
            Value = Value < Max ? Value + 1 : Max;
        }

        private void NUDButtonDown_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the up button. For example, with Min 0, Value 0 stays 0 and Value -3 becomes
            // 0.
            Value = Value > Min ? Value - 1 : Min;
        }

        private void NUDTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Raising Click runs the same handler as a mouse click. Key auto-repeat fires this
                // again, so holding the key keeps stepping.
                NUDButtonUP.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                // IsPressed has no public setter, so it is set through reflection to show the
                // pressed look while the key is held.
                typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonUP, new object[] { true });
            }
            if (e.Key == Key.Down)
            {
                NUDButtonDown.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonDown, new object[] { true });
            }
        }

        private void NUDTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Releasing the key clears the pressed look set in PreviewKeyDown.
                typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonUP, new object[] { false });
            }
            if (e.Key == Key.Down)
            {
                typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonDown, new object[] { false });
            }
        }
    }
}
