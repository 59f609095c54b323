/*
 * Combines a toggle button that runs Command with an arrow part that either runs MenuButtonCommand
 * or opens the main button's context menu. The template parts mainButton and menuButton are looked
 * up on Loaded. Command is copied to mainButton at that point, and after it by the Command change
 * callback whenever Command changes. CommandParameter is copied only in the Loaded step, together
 * with a non-null Command. IsChecked is a two-way bindable flag that this code only stores.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// SplitToggleButton.xaml の相互作用ロジック
    /// </summary>
    internal partial class SplitToggleButton : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(SplitToggleButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitToggleButton),
                new UIPropertyMetadata(null, (d, e) =>
                {
                    // Before Loaded, mainButton is still null, so a Command set then is applied by
                    // SplitToggleButton_OnLoaded instead.
                    if (e.NewValue != e.OldValue)
                        if (d is SplitToggleButton ctrl && ctrl.mainButton is not null)
                        {
                            ctrl.mainButton.Command = e.NewValue as ICommand;
                        }
                }));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(SplitToggleButton));

        public static readonly DependencyProperty MenuButtonCommandProperty =
            DependencyProperty.Register("MenuButtonCommand", typeof(ICommand), typeof(SplitToggleButton), new UIPropertyMetadata(null, null));

        /// <summary>
        /// Exposed through MenuItemsSource; its item count decides whether the arrow may open the
        /// context menu.
        /// </summary>
        private readonly ObservableCollection<object> menuItemsSource = new ObservableCollection<object>();
        private ToggleButton mainButton;
        private Button menuButton;

        public SplitToggleButton()
        {
            this.InitializeComponent();
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public Collection<object> MenuItemsSource
        {
            get => menuItemsSource;
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
        public ICommand MenuButtonCommand
        {
            get => (ICommand)GetValue(MenuButtonCommandProperty);
            set => SetValue(MenuButtonCommandProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        private void OnArrowClick(object sender, RoutedEventArgs e)
        {
            if (this.MenuButtonCommand is not null)
            {
                // MenuButtonCommand takes precedence over the context menu and receives this
                // control as its parameter.
                this.MenuButtonCommand.Execute(this);
            }
            else
            {
                var ctxMenu = ContextMenuService.GetContextMenu(mainButton);
                // The menu toggles only when there is at least one item and mainButton has a
                // context menu; otherwise the arrow click does nothing. The menu is placed below
                // mainButton.
                if (this.menuItemsSource.Count > 0 && ctxMenu is not null)
                {
                    ctxMenu.IsOpen = !ctxMenu.IsOpen;
                    ctxMenu.PlacementTarget = mainButton;
                    ctxMenu.Placement = PlacementMode.Bottom;
                }
            }
        }

        private void SplitToggleButton_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Template parts exist only once the template is applied, which is why they are
            // resolved here and not in the constructor.
            this.mainButton = this.Template.FindName("mainButton", this) as ToggleButton;

            if (this.Command is not null && this.mainButton is not null)
            {
                this.mainButton.Command = this.Command;
                this.mainButton.CommandParameter = this.CommandParameter;
            }
            this.menuButton = this.Template.FindName("menuButton", this) as Button;
        }
    }
}
