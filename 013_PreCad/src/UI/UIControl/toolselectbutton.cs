/*
 * A tool button that shows one tool of a category, marks whether that tool is active and offers a
 * drop-down menu. Setting Category picks the first tool of that category from ToolManager's list
 * and applies its icon, tooltip and command parameter. Setting CurrentTool looks up a tool with
 * that ID within the same category and, if one is found, switches the button to it and checks it;
 * otherwise the button is unchecked. Because of this, Category has to be set before CurrentTool
 * for the lookup to match. OnLoaded fetches the template parts and anchors the menu, the menu
 * handlers block the arrow toggle while the menu is open, and clicks on the icon button are
 * re-raised as Click.
 */
using PreCad.Tool;
using PreCad.Utility;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;
using ToolItem = PreCad.Tool.ToolItem;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// ToolSelectButton.xaml の相互作用ロジック
    /// </summary>
    partial class ToolSelectButton : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event RoutedEventHandler Click;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static readonly DependencyProperty CurrentToolProperty =
            DependencyProperty.Register(nameof(CurrentTool), typeof(string), typeof(ToolSelectButton), new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.None,
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e){
                    // The match uses btn.Category. A tool ID from another category, or an ID set
                    // before Category, therefore finds nothing and leaves the button unchecked.
                    if (d is not ToolSelectButton btn) return;
                    string toolName = (string)e.NewValue;

                    //選択された項目により、ボタンのアイコンを変更。ツールチップ更新。
                    ToolItem? t = PreCad.Tool.ToolManager.GetInstance().ToolList.Find(x => x.Category == btn.Category && x.Tool.ToolID == toolName);
                    if(t != null)
                    {
                        // The command receives ToolSelectID, while matching above uses ToolID; the
                        // two are separate fields of the tool.
                        btn.CommandParameter = t.Tool.ToolSelectID;
                        btn.SetIcon(t.Icon);
                        btn.IsChecked = true;
                        SetToolTip(btn, t);
                    }
                    else btn.IsChecked = false;
                }));

        public static readonly DependencyProperty CategoryProperty =
            DependencyProperty.Register(nameof(Category), typeof(ToolCategory), typeof(ToolSelectButton), new FrameworkPropertyMetadata(ToolCategory.NONE,
                FrameworkPropertyMetadataOptions.None,
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e){
                    //変更元のカテゴリから最初に出てくるツールを作成
                    ToolCategory cat = (ToolCategory)e.NewValue;
                    if (d is not ToolSelectButton b) return;

                    // Enumerable.First throws InvalidOperationException when no tool has this
                    // category, so every category assigned here must have at least one tool in the
                    // list. This callback leaves IsChecked unchanged.
                    var t = PreCad.Tool.ToolManager.GetInstance().ToolList.First(x => x.Category == cat);
                    if (t != null)
                    {
                        b.CommandParameter = t.Tool.ToolSelectID;
                        b.SetIcon(t.Icon);
                        SetToolTip(b,t);
                    }

                }));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(ToolSelectButton), new UIPropertyMetadata(false));

        //コマンドを実行するボタン
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ToolSelectButton), new UIPropertyMetadata(null));

        //コマンドパラメータ
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(ToolSelectButton), new UIPropertyMetadata(null));

        /// <summary>
        /// This is exposed as MenuItemsSource; the reference never changes, but callers may add or
        /// remove items.
        /// </summary>
        private readonly ObservableCollection<object> menuItemsSource = new ObservableCollection<object>();

        /// <summary>
        /// These three template parts stay null until OnLoaded has run, so the menu handlers rely
        /// on it having happened first.
        /// </summary>
        private Button btnIcon;
        private Button btnMain;
        private ToggleButton btnArrow;

        public ToolSelectButton()
        {
            InitializeComponent();
            // This trace switch is static, so it lowers data-binding trace output for the whole
            // application, not only for this control.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
        }

        /// <summary>
        /// 運用してるコントロールからのアイテムソース
        /// </summary>
        public Collection<object> MenuItemsSource
        {
            get
            {
                return menuItemsSource;
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ToolCategory Category
        {
            get { return (ToolCategory)GetValue(CategoryProperty); }
            set { SetValue(CategoryProperty, value); }
        }

        public string CurrentTool
        {
            get { return (string)GetValue(CurrentToolProperty); }
            set { SetValue(CurrentToolProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Replaces the Content with a 16x16 WPF Image converted from the GDI bitmap; each call
        /// builds a new image.
        /// </summary>
        public void SetIcon(System.Drawing.Bitmap icon)
        {
            var image = BitmapUtility.BitmapToControlsImage(icon);
            image.Width = 16;
            image.Height = 16;

            this.Content = image;
        }

        private void OnLoaded(object? sender, RoutedEventArgs e)
        {
            // The template must define a btnMain that has a ContextMenu. With the as-casts, a
            // missing part gives null, and the next line throws.
            btnMain = Template.FindName("btnMain", this) as Button;
            btnIcon = Template.FindName("btnIcon", this) as Button;
            btnArrow = Template.FindName("btnArrow", this) as ToggleButton;

            var contextMenu = btnMain.ContextMenu;
            // The menu belonging to btnMain opens directly below the icon button rather than below
            // btnMain itself.
            contextMenu.PlacementTarget = this.btnIcon;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }

        private static void SetToolTip(ToolSelectButton btn, ToolItem t)
        {
            btn.ToolTip = t.ToolTipWithDisplayName;
        }

        private void Menu_Closed(object sender, RoutedEventArgs e)
        {
            btnArrow.IsHitTestVisible = true;
        }

        private void Menu_Opened(object sender, RoutedEventArgs e)
        {
            // While the menu is open, the arrow toggle ignores mouse hits; Menu_Closed restores
            // them.
            btnArrow.IsHitTestVisible = false;
        }

        private void btnIcon_Click(object sender, RoutedEventArgs e)
        {
            // This is re-raised with the ToolSelectButton as sender instead of the inner button,
            // passing the original event args.
            Click?.Invoke(this, e);
        }
    }
}
