using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// Toggle button that drops its ContextMenu down below itself when clicked; it stays pressed
    /// while the menu is open.
    /// </summary>
    /// <example>
    /// <code>&lt;uic:DropDownMenuButton Content="▼"&gt;&lt;uic:DropDownMenuButton.ContextMenu&gt;...&lt;/uic:DropDownMenuButton.ContextMenu&gt;&lt;/uic:DropDownMenuButton&gt;</code>
    /// </example>
    public class DropDownMenuButton : ToggleButton
    {
        protected override void OnClick()
        {
            base.OnClick();

            var menu = ContextMenu;
            if (menu == null)
            {
                IsChecked = false;
                return;
            }
            // Opened from code the menu gets no DataContext of its own, so the button's is given to
            // it for the items' command bindings.
            menu.DataContext = DataContext;
            menu.PlacementTarget = this;
            menu.Placement = PlacementMode.Bottom;
            menu.Closed -= Menu_Closed;
            menu.Closed += Menu_Closed;
            menu.IsOpen = IsChecked == true;
        }

        private void Menu_Closed(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
        }
    }
}
