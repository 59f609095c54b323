/*
 * Fills the tool palette's drop-down menus from the tool manager's registered tools and funnels
 * every button and menu click into the single Click event. On load, each category button gets one
 * menu item per tool in its category. Each item is bound to the controller's SimpleCommand, with
 * that tool's selection command as the parameter.
 */
using PreCad.Tool;
using PreCad.UI.UIControl;
using PreCad.Utility;
using PreCad.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.ToolControl
{
    /// <summary>
    /// ToolTabControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class ToolTabControl : UserControl
    {
        public event RoutedEventHandler Click;

        public ToolTabControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Tools appear in ToolManager list order. A tool with a null or empty tooltip gets no
        /// tooltip. The method is static and fills whatever collection it is given.
        /// </summary>
        public static void SetupToolMenuItems(DrawController dc, Collection<object> menues, ToolCategory category)
        {
            foreach (var item in ToolManager.GetInstance().ToolList)
            {
                if (item.Category == category)
                {
                    var m = new MenuItem
                    {
                        Header = item.DisplayName,
                        Icon = BitmapUtility.BitmapToControlsImage(item.Icon),
                        Command = dc.SimpleCommand,
                        CommandParameter = DrawTool.GetToolSelectCommand(item.Tool.ToolID)
                    };

                    if (!string.IsNullOrEmpty(item.ToolTip))
                    {
                        m.ToolTip = item.ToolTip;
                    }

                    menues.Add(m);
                }
            }
        }

        /// <summary>
        /// If DataContext is not a DrawController, no menu items are added and no click forwarding
        /// is set up.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is DrawController dc)
            {
                InitToolSelectButton(dc, btnToolLine);
                InitToolSelectButton(dc, btnToolCircle);
                InitToolSelectButton(dc, btnToolText);
                InitToolSelectButton(dc, btnToolDimension);
                InitToolSelectButton(dc, btnToolTransform);
                InitToolSelectButton(dc, btnToolCopy);
                InitToolSelectButton(dc, btnToolMeasure);
                InitToolSelectButton(dc, btnToolUncategorized);
            }
        }

        private void InitToolSelectButton(DrawController dc, ToolSelectButton btn)
        {
            SetupToolMenuItems(dc, btn.MenuItemsSource, btn.Category);

            // A button click is forwarded with the button itself as the sender.
            btn.Click += (object sender, RoutedEventArgs e) =>
            {
                Click?.Invoke(sender, e);
            };

            // This loop walks every MenuItem in the source, including any that were already there
            // before SetupToolMenuItems ran.
            foreach (var item in btn.MenuItemsSource)
            {
                if (item is MenuItem mt)
                {
                    // A menu-item click is forwarded with the owning category button as the sender
                    // rather than the menu item. Listeners therefore see the button in both cases.
                    mt.Click += (object sender, RoutedEventArgs e) =>
                    {
                        Click?.Invoke(btn, e);
                    };
                }
            }
        }

        /// <summary>
        /// Forwards the click unchanged, keeping the original sender.
        /// </summary>
        private void ToolItemButton_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(sender, e);
        }
    }
}
