/*
 * An integer spinner: a text box with up and down buttons that step Value by one, bounded by Min
 * and Max. Those bounds live in Part_RangeRule, which comes from the XAML. Value is a dependency
 * property with a default of 1 that binds two-way by default. The Up and Down keys in the text box
 * fire the matching button's Click, and the button looks pressed until the key is released.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// UpDownControl.xaml の相互作用ロジック
    /// </summary>
    public partial class UpDownControl : UserControl
    {
        public UpDownControl()
        {
            InitializeComponent();
            // This seeds the text with the default Value of 1, and nothing in this file writes
            // Part_Text again.
            Part_Text.Text = Value.ToString();
        }

        /// <summary>
        /// 最大値
        /// </summary>
        public int Max
        {
            // The bounds are kept in Part_RangeRule, so Max and Min can only be used after
            // InitializeComponent has created it.
            get => Part_RangeRule.Max;
            set => Part_RangeRule.Max = value;
        }

        /// <summary>
        /// 最小値
        /// </summary>
        public int Min
        {
            get => Part_RangeRule.Min;
            set => Part_RangeRule.Min = value;
        }

        /// <summary>
        /// 値
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(UpDownControl),
            new FrameworkPropertyMetadata(1,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Because the metadata binds two-way by default, a binding on Value sends each step back
        /// to its source without needing Mode to be set.
        /// </summary>
        public int Value { 
            get { return (int)GetValue(ValueProperty); } 
            set { SetValue(ValueProperty, value); }
        }

        private void Part_Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Raising Click runs Part_ButtonUP_Click exactly as a mouse click would. The
                // IsPressed setter is not public, so reflection sets it to give the button its
                // pressed look.
                Part_ButtonUP.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                typeof(Button).GetMethod("set_IsPressed",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic)
                .Invoke(Part_ButtonUP, new object[] { true });
            }
            if (e.Key == Key.Down)
            {
                // This works the same way for the down button, stepping through
                // Part_ButtonDown_Click.
                Part_ButtonDown.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                typeof(Button).GetMethod("set_IsPressed",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic)
                .Invoke(Part_ButtonDown, new object[] { true });
            }
        }

        private void Part_Text_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing the key clears the pressed look that PreviewKeyDown set through the same
            // non-public setter.
            if (e.Key == Key.Up)
            {
                typeof(Button).GetMethod("set_IsPressed",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic)
                .Invoke(Part_ButtonUP, new object[] { false });
            }
            if (e.Key == Key.Down)
            {
                typeof(Button).GetMethod("set_IsPressed",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic)
                .Invoke(Part_ButtonDown, new object[] { false });
            }
        }

        private void Part_ButtonUP_Click(object sender, RoutedEventArgs e)
        {
            // With Max 10: a Value of 3 becomes 4, 10 stays 10, and a Value of 12 that came in
            // through a binding is pulled back to 10.
            Value = Value < Max ? Value + 1 : Max;
        }

        private void Part_ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            // With Min 0: a Value of 5 becomes 4, 0 stays 0, and -3 is raised to 0.
            Value = Value > Min ? Value - 1 : Min;
        }
    }
}
