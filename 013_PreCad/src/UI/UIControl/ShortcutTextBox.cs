/*
 * Lets the user define a keyboard shortcut by pressing it. Each key press becomes a ShortcutKey,
 * which is stored in the two-way bindable Shortcut property and shown as its string form. Typed
 * characters, pasting and the input method are all suppressed, so the text changes only through
 * Shortcut or ClearShortCut.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// UI.Shotcut.ShortcutKey形式の入力を受け付けるTextBox
    /// </summary>
    internal class ShortcutTextBox : System.Windows.Controls.TextBox, INotifyPropertyChanged
    {
        /// <summary>ショートカットとして指定しないリスト</summary>
        public List<UI.Shotcut.ShortcutKey> IgnoreShortcutList { get; } = new List<UI.Shotcut.ShortcutKey>();

        /// <summary>
        /// When Shortcut changes, including through a binding, the callback rewrites Text from it
        /// and shows an empty box for null.
        /// </summary>
        public static readonly DependencyProperty ShortcutProperty = DependencyProperty.Register(
            "Shortcut", typeof(UI.Shotcut.ShortcutKey), typeof(ShortcutTextBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (s, e) =>
                {
                    ((ShortcutTextBox)s).Text = e.NewValue?.ToString() ?? "";
                }));

        static ShortcutTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ShortcutTextBox),
                new FrameworkPropertyMetadata(typeof(ShortcutTextBox)));
        }

        public ShortcutTextBox()
        {
            // IME composition and paste would otherwise insert text that bypasses the key handling
            // below.
            InputMethod.SetIsInputMethodEnabled(this, false);
            DataObject.AddPastingHandler(this, OnPaste);
        }

        public UI.Shotcut.ShortcutKey Shortcut
        {
            get => (UI.Shotcut.ShortcutKey)GetValue(ShortcutProperty);
            set => SetValue(ShortcutProperty, value);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Every key press is marked handled, so the base TextBox never edits its text from the
            // keyboard.
            e.Handled = true;

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey; Alt+F
            // arrives as Key.System with SystemKey F.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            // A modifier on its own clears the box. Pressing Ctrl then S first clears it, then the
            // S press with Control held records Ctrl+S.
            if (key == Key.LeftShift ||
                key == Key.RightShift ||
                key == Key.LeftAlt ||
                key == Key.RightAlt ||
                key == Key.LeftCtrl ||
                key == Key.RightCtrl ||
                key == Key.LWin ||
                key == Key.RWin)
            {
                this.ClearShortCut();
                return;
            }

            var shortcut = new UI.Shotcut.ShortcutKey(key, Keyboard.Modifiers);

            // This check runs before the Alt/Windows rejection, so an ignored combination is
            // reported even if it uses Alt; the previous Shortcut is kept.
            if (IgnoreShortcutList.Contains(shortcut))
            {
                MessageBox.Show($"{Properties.Resources.Err_CannotUseThisShortcut}: {shortcut}");
                return;
            }

            // Alt・Windowsキーとの組み合わせは受け付けない
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                // Combinations with Alt or Windows are dropped silently and leave the current
                // Shortcut and text unchanged.
                return;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Windows))
            {
                return;
            }

            this.Shortcut = new UI.Shotcut.ShortcutKey(key, Keyboard.Modifiers);

            this.Text = this.Shortcut.ToString();
        }


        /// <summary>
        /// Blocks every typed character, the second path besides key-down by which text could
        /// enter.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            e.Handled = true;
        }

        /// <summary>
        /// Setting Shortcut to null also empties Text through the property callback.
        /// </summary>
        public void ClearShortCut()
        {
            this.Text = "";
            this.Shortcut = null;
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
