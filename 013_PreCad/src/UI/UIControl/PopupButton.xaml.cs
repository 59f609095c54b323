/*
 * Opens a popup from a button and hosts a caller-supplied element inside it, with the popup's
 * placement and size limits exposed as dependency properties on the control. Each Popup* property
 * reaches the template's Part_Popup in two ways: its change callback writes straight to the popup
 * when one can be found, and the Loaded handler copies every non-default value across once the
 * template exists. PopupChild is not forwarded on change; it is placed into Part_PopupBorder each
 * time the button click handler opens the popup. ClosePopup and the handlers look up Part_Popup
 * through Template, so they rely on the template having been applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PreCad.UI.UIControl;

/// <summary>
/// Interaction logic for PopupButton.xaml
/// </summary>
internal partial class PopupButton : UserControl
{
    /// <summary>Popup表示位置(用於dependency property設定)</summary>
    public static readonly DependencyProperty PopupPlacementProperty =
        DependencyProperty.Register(
            nameof(PopupPlacementProperty),
            typeof(PlacementMode), typeof(PopupButton), new UIPropertyMetadata(PlacementMode.Bottom,
            (d, e) =>
            {
                // Each Popup* setting is pushed into the template's Part_Popup. If no such popup
                // is found yet, the value is stored on the property and pushed on Loaded.
                var ctrl = (PopupButton)d;

                if (e.NewValue != e.OldValue)

                    if (Utility.WindowHelper.GetDescendantByType(ctrl, typeof(Popup), "Part_Popup") is Popup popup)
                    {
                        // The cast holds because the property is registered as PlacementMode, and
                        // WPF refuses values of any other type before the callback runs.
                        popup.Placement = (PlacementMode)e.NewValue;
                    }
            }));

    /// <summary>Popup最低幅(用於dependency property設定)</summary>
    public static readonly DependencyProperty PopupMinWidthProperty =
        DependencyProperty.Register(
            nameof(PopupMinWidthProperty),
            typeof(double), typeof(PopupButton), new UIPropertyMetadata(0.0,
            (d, e) =>
            {
                // The size callbacks mirror the placement one: nothing is written unless a Popup
                // named Part_Popup is found among the control's descendants.
                if (e.NewValue != e.OldValue)

                    if (Utility.WindowHelper.GetDescendantByType((PopupButton)d, typeof(Popup), "Part_Popup") is Popup popup)
                    {
                        popup.MinWidth = (double)e.NewValue;
                    }
            }));

    /// <summary>Popup最大幅(用於dependency property設定)</summary>
    public static readonly DependencyProperty PopupMaxWidthProperty =
        DependencyProperty.Register(
            nameof(PopupMaxWidthProperty),
            typeof(double), typeof(PopupButton), new UIPropertyMetadata(0.0,
            (d, e) =>
            {
                if (e.NewValue != e.OldValue)

                    if (Utility.WindowHelper.GetDescendantByType((PopupButton)d, typeof(Popup), "Part_Popup") is Popup popup)
                    {
                        // The registered 0.0 default is never written by this callback, since it
                        // only runs on a change; on a Popup a MaxWidth of 0 would limit it to zero
                        // width.
                        popup.MaxWidth = (double)e.NewValue;
                    }
            }));

    /// <summary>Popup最低高さ(用於dependency property設定)</summary>
    public static readonly DependencyProperty PopupMinHeightProperty =
        DependencyProperty.Register(
            nameof(PopupMinHeightProperty),
            typeof(double), typeof(PopupButton), new UIPropertyMetadata(0.0,
            (d, e) =>
            {
                if (e.NewValue != e.OldValue)
                    if (Utility.WindowHelper.GetDescendantByType((PopupButton)d, typeof(Popup), "Part_Popup") is Popup popup)
                    {
                        popup.MinHeight = (double)e.NewValue;
                    }
            }));

    /// <summary>Popup最大高さ(用於dependency property設定)</summary>
    public static readonly DependencyProperty PopupMaxHeightProperty =
        DependencyProperty.Register(
            nameof(PopupMaxHeightProperty),
            typeof(double), typeof(PopupButton), new UIPropertyMetadata(0.0,
            (d, e) =>
            {
                if (e.NewValue != e.OldValue)

                    if (Utility.WindowHelper.GetDescendantByType((PopupButton)d, typeof(Popup), "Part_Popup") is Popup popup)
                    {
                        popup.MaxHeight = (double)e.NewValue;
                    }
            }));

    /// <summary>Popupの中身(用於dependency property設定)</summary>
    public static readonly DependencyProperty PopupChildProperty =
        DependencyProperty.Register(nameof(PopupChild),
            typeof(UIElement), typeof(PopupButton), new UIPropertyMetadata(null, null));

    public PopupButton()
    {
        this.InitializeComponent();
    }

    /// <summary>Popup側に設定するプロパティ</summary>
    public double PopupMinWidth
    {
        get => (double)GetValue(PopupMinWidthProperty);
        set => SetValue(PopupMinWidthProperty, value);
    }

    /// <summary>Popup側に設定するプロパティ</summary>
    public double PopupMaxWidth
    {
        get => (double)GetValue(PopupMaxWidthProperty);
        set => SetValue(PopupMaxWidthProperty, value);
    }

    /// <summary>Popup側に設定するプロパティ</summary>
    public double PopupMinHeight
    {
        get => (double)GetValue(PopupMinHeightProperty);
        set => SetValue(PopupMinHeightProperty, value);
    }

    /// <summary>Popup側に設定するプロパティ</summary>
    public double PopupMaxHeight
    {
        get => (double)GetValue(PopupMaxHeightProperty);
        set => SetValue(PopupMaxHeightProperty, value);
    }

    /// <summary>Popup側に設定するプロパティ</summary>
    public UIElement PopupChild
    {
        get => (UIElement)GetValue(PopupChildProperty);
        set => SetValue(PopupChildProperty, value);
    }

        /// <summary>Popup側に設定するプロパティ</summary>
    public PlacementMode PopupPlacement
    {
        get => (PlacementMode)GetValue(PopupPlacementProperty);
        set => SetValue(PopupPlacementProperty, value);
    }

    /// <summary>
    /// The template must contain Part_Popup, because the lookup result is used directly.
    /// </summary>
    public void ClosePopup()
    {
        (Template.FindName("Part_Popup", this) as Popup).IsOpen = false;
    }


    /// <summary>
    /// ボタンを押したときにPopupを表示する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Part_Button_Click(object sender, RoutedEventArgs e)
    {
        var popup = Template.FindName("Part_Popup", this) as Popup;
        popup.IsOpen = true;
        // With StaysOpen false, WPF closes the popup when the mouse is pressed outside it, so that
        // case needs no explicit ClosePopup call.
        popup.IsHitTestVisible = true;
        popup.StaysOpen = false;
        var click_popup_border = Template.FindName("Part_PopupBorder", this) as Border;
        if (click_popup_border is not null)
        {
            // PopupChild is attached only at open time; if the template has no Part_PopupBorder,
            // the popup opens without that content.
            click_popup_border.Child = this.PopupChild;
        }
    }

    /// <summary>Popupのマウス押下イベントを登録する</summary>
    /// <param name="sender">イベントの発生元へのリファレンス</param>
    /// <param name="e">イベント データ</param>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs on Loaded, when Template.FindName can see the template parts that the property
        // callbacks may have missed.
        var popup = Template.FindName("Part_Popup", this) as Popup;

        // Values set before the template was applied could not reach the popup; push them now.
        if (HasPopupValue(PopupPlacementProperty)) popup.Placement = PopupPlacement;
        if (HasPopupValue(PopupMinWidthProperty)) popup.MinWidth = PopupMinWidth;
        if (HasPopupValue(PopupMaxWidthProperty)) popup.MaxWidth = PopupMaxWidth;
        if (HasPopupValue(PopupMinHeightProperty)) popup.MinHeight = PopupMinHeight;
        if (HasPopupValue(PopupMaxHeightProperty)) popup.MaxHeight = PopupMaxHeight;

        popup.PreviewMouseDown += (a, b) =>
        {
            var point = b.GetPosition(popup);
            var popup_border = Template.FindName("Part_PopupBorder", this) as Border;
        };
    }

    /// <summary>Whether the property has a value other than its registered default.</summary>
    private bool HasPopupValue(DependencyProperty property)
    {
        // BaseValueSource is Default only when no local value, binding, style or inheritance has
        // supplied the property. For example, PopupMaxHeight left unset stays Default, so its 0.0
        // is not copied and the popup keeps its own MaxHeight.
        return DependencyPropertyHelper.GetValueSource(this, property).BaseValueSource != BaseValueSource.Default;
    }
}
