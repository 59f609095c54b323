/*
 * A WPF user control that shows the current CadColor as a swatch and lets the user pick another
 * one from a popup palette or from a color dialog. OnLoaded finds the template parts, builds the
 * palette and pushes the current color into the swatch and tooltip. Every later change to the
 * CadColor dependency property, including ones made by a palette click or a confirmed dialog, goes
 * through SetCadColor, which refreshes the swatch and the tooltip. Colors set before the template
 * parts are found are ignored by SetCadColor and applied when OnLoaded calls it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PreCad.Shape.Style;
using PreCad.UI.Dialog;
using PreCad.Utility;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// 色選択ボタンを提供します
    /// </summary>
    /// <example>
    /// <code>&lt;uic:CadColorButton CadColor="{Binding MyProperty}" ToolTip="色" /&gt;</code>
    /// </example>
    internal partial class CadColorButton : UserControl
    {
        /// <summary>
        /// 選択されていない場合に色の反転を行わないかどうかのプロパティ
        /// </summary>
        public static readonly DependencyProperty NotInvertProperty = DependencyProperty.Register(
            "NotInvert", typeof(bool), typeof(CadColorButton),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (s, e) => ((CadColorButton)s).InvalidateVisual()));

        /// <summary>
        /// 選択されている色のプロパティ
        /// </summary>
        public static readonly DependencyProperty CadColorProperty = DependencyProperty.Register(
            "CadColor", typeof(CadColor), typeof(CadColorButton),
            new FrameworkPropertyMetadata(null, (d, e) =>
            {
                // A null new value is passed on as is, and SetCadColor ignores it, so the swatch
                // and tooltip keep showing the previous color.
                CadColorButton cadColorButton = ((d as CadColorButton)!);
                CadColor color = (CadColor)e.NewValue;

                cadColorButton.SetCadColor(color);
            }));

        /// <summary>
        /// ByLayerを選択できるかどうか
        /// </summary>
        public static readonly DependencyProperty EnableByLayerProperty = DependencyProperty.Register(
            "EnableByLayer", typeof(bool), typeof(CadColorButton),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// このボタンを押した時の動作のプロパティ
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(CadColorButton));

        /// <summary>
        /// コマンド実行時に提供するパラメータのプロパティ
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(CadColor), typeof(CadColorButton));

        /// <summary>
        /// ボタンを押した時の動作
        /// </summary>
        public ICommand Command
        {
            get => ((ICommand)GetValue(CommandProperty));
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// command実行時に提供するパラメータ
        /// </summary>
        public object CommandParameter => GetValue(CommandParameterProperty);

        /// <summary>
        /// CadColorButtonのコンストラクタ
        /// </summary>
        public CadColorButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 静的なコンストラクタ
        /// </summary>
        static CadColorButton()
        {
            // Makes the default style lookup use this control's own type as its key, rather than
            // the UserControl style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CadColorButton),
                new FrameworkPropertyMetadata(typeof(CadColorButton)));
        }

        /// <summary>
        /// ByLayerを選択できるかどうか
        /// </summary>
        public bool EnableByLayer
        {
            get => (bool)GetValue(EnableByLayerProperty);
            set => SetValue(EnableByLayerProperty, value);
        }

        /// <summary>
        /// 現在選択されているCadColorを取得・設定します
        /// </summary>
        public CadColor CadColor
        {
            get => (CadColor)GetValue(CadColorProperty);
            set => SetValue(CadColorProperty, value);
        }

        /// <summary>
        /// 選択状態のときに色を反転しないかどうか
        /// </summary>
        public bool NotInvert
        {
            get => (bool)GetValue(NotInvertProperty);
            set => SetValue(NotInvertProperty, value);
        }

        /// <summary>
        /// Holds the tooltip text given in XAML. It is captured on the first SetCadColor call so
        /// later calls append the color to that text and not to the previous color line. Null means
        /// it has not been captured yet.
        /// </summary>
        private string mToolTipText;

        private void SetCadColor(CadColor? cadColor)
        {
            // Before OnLoaded has found the swatch part this does nothing, and OnLoaded applies
            // the color again later.
            if (cadColor != null && cadColorControl != null)
            {
                // ツールチップの既存テキストを保存する(初回の時のみ)
                if (mToolTipText == null)
                {
                    // A tooltip that is not a string is treated as empty, so only the color line
                    // is shown.
                    mToolTipText = ToolTip as string ?? "";
                }

                cadColorControl.Item = cadColor;
                // Example: a tooltip of "色" with color 0xFF0000FF gives "色\n#FF0000FF". With an
                // empty tooltip it gives just "#FF0000FF".
                var prefix = (mToolTipText == "") ? "" : mToolTipText + "\n";

                if (cadColor.IsByLayer)
                {
                    ToolTip = prefix + "ByLayer";
                }
                else
                {
                    // X8 prints the int as eight hex digits, so a negative int such as 0xFF0000FF
                    // still shows as FF0000FF.
                    ToolTip = $"{prefix}#{cadColor.Color:X8}";
                }
            }
        }

        CadColorControl cadColorControl;
        Popup popup;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The parts are looked up by name in the applied template, which exists by the time
            // Loaded is raised.
            cadColorControl = (Template.FindName("PART_CadColor", this) as CadColorControl)!;
            popup = (Template.FindName("PART_Popup", this) as Popup)!;
            var palleteElement = (Template.FindName("PART_Pallete", this) as ItemsControl);

            // The palette is rebuilt each time Loaded is raised, and EnableByLayer is only read at
            // that moment.
            List<PaletteItem> items = CreatePalette();
            if (palleteElement != null)
            {
                palleteElement.ItemsSource = items;
            }

            // Applies a CadColor that was bound before the swatch part existed.
            SetCadColor(CadColor);
        }

        private List<PaletteItem> CreatePalette()
        {
            List<PaletteItem> items = new List<PaletteItem>();
            // Each bit of c turns one channel fully on: bit 1 sets the first ColorHelper.Rgb
            // argument, bit 2 the second and bit 0 the third. For example, c = 5 gives (0, 255,
            // 255).
            for (int c = 0; c < 8; c++)
            {
                items.Add(new(0, c, CadColor.FromColor(ColorHelper.Rgb((c & 2) == 0 ? 0 : 255, (c & 4) == 0 ? 0 : 255, (c & 1) == 0 ? 0 : 255))));
            }
            // Row 1 puts gray at column 0 and silver at column 7. Columns 1 to 6 hold the
            // half-intensity versions of row 0's colors, for example c = 3 gives (128, 0, 128).
            items.Add(new(1, 0, CadColor.FromColor(ColorHelper.Rgb(128, 128, 128))));
            for (int c = 1; c < 7; c++)
            {
                items.Add(new(1, c, CadColor.FromColor(ColorHelper.Rgb((c & 2) == 0 ? 0 : 128, (c & 4) == 0 ? 0 : 128, (c & 1) == 0 ? 0 : 128))));
            }
            items.Add(new(1, 7, CadColor.FromColor(ColorHelper.Rgb(192, 192, 192))));
            // Column 8 of row 0 takes transparent (white with zero alpha), and row 1 column 8 is left
            // for ByLayer; the XAML grid has exactly 2 rows and 9 columns, so more cells need more
            // definitions there.
            items.Add(new(0, 8, CadColor.FromColor(ColorHelper.Transparent)));

            // Without EnableByLayer the cell at row 1, column 8 stays empty.
            if (EnableByLayer)
            {
                items.Add(new(1, 8, CadColor.ByLayer()));
            }

            return items;
        }

        /// <summary>
        /// One palette cell. Row and Column place it in the palette grid, and ToolTip describes its
        /// color.
        /// </summary>
        private class PaletteItem
        {
            public int Row { get; set; }
            public int Column { get; set; }
            public CadColor PaletteColor { get; set; }

            public string ToolTip
            {
                get
                {
                    // Flag 1 marks a ByLayer color, the same test CadColorControl uses to draw its
                    // "L" mark.
                    if (PaletteColor.Flag == 1)
                    {
                        return "ByLayer";
                    }
                    else
                    {
                        // Prints alpha, red, green and blue as two hex digits each, so the
                        // transparent cell shows "#00FFFFFF".
                        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", PaletteColor.Color.A(), PaletteColor.Color.R(), PaletteColor.Color.G(), PaletteColor.Color.B());
                    }
                }
            }

            public PaletteItem(int myRow, int myColumn, CadColor item)
            {
                this.Row = myRow;
                this.Column = myColumn;
                this.PaletteColor = item;
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // The clicked cell is a Border whose DataContext is the PaletteItem it was generated
            // from.
            var item = ((sender as Border)!.DataContext as PaletteItem)!;

            // Setting the property runs its change callback, which updates the swatch and tooltip.
            CadColor = item.PaletteColor;
            popup.IsOpen = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With StaysOpen false, a click outside the popup closes it without changing the
            // color.
            popup.IsOpen = true;
            popup.IsHitTestVisible = true;
            popup.StaysOpen = false;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed before the modal dialog opens. The dialog is then placed at the
            // screen position of the popup's top-left corner.
            popup.IsOpen = false;

            CadColor colorData = CadColor;
            Point point = popup.PointToScreen(new Point(0.0, 0.0));

            ColorSelectDialog colorSelectDialog = new ColorSelectDialog();
            colorSelectDialog.Owner = Window.GetWindow(this);
            colorSelectDialog.SelectedColor = System.Drawing.Color.FromArgb(colorData.Color.A(), colorData.Color.R(), colorData.Color.G(), colorData.Color.B());
            colorSelectDialog.Left = point.X;
            colorSelectDialog.Top = point.Y;

            // A canceled or closed dialog returns false or null, which GetValueOrDefault treats as
            // false, so CadColor is left unchanged.
            if (colorSelectDialog.ShowDialog().GetValueOrDefault())
            {
                // ToArgb packs the chosen color back into the int form that CadColor.FromColor
                // takes.
                CadColor = CadColor.FromColor(colorSelectDialog.SelectedColor.ToArgb());
            }
        }

        private void Dummy_Click(object sender, RoutedEventArgs e)
        {
            // Marking the routed click as handled stops it from bubbling to handlers on ancestor
            // elements.
            e.Handled = true;
        }
    }
}
