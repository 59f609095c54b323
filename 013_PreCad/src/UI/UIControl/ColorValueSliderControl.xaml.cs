/*
 * Pairs a slider with a text element, both bound to one integer Value. The control forwards its
 * range, step sizes, text width and track brush to the inner parts through property callbacks.
 * Changing ValueMin or ValueMax updates the slider's range and pulls Value back inside the new
 * bound. Every change to Value raises a bubbling ValueChanged routed event carrying the old and
 * new integers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using PreCad.Utility;

namespace PreCad.UI.UIControl;

public partial class ColorValueSliderControl : UserControl
{
    /// <summary>
    /// Like every property here, this one binds two-way by default. Its callback doesn't run for
    /// the int.MaxValue default, so the inner slider keeps its own Maximum until ValueMax is set.
    /// </summary>
    public static readonly DependencyProperty ValueMaxProperty = DependencyProperty.Register(
            nameof(ValueMax),
            typeof(int),
            typeof(ColorValueSliderControl),
            new FrameworkPropertyMetadata(
                defaultValue: int.MaxValue,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnValueMaxChanged
                ));
    public static readonly DependencyProperty ValueMinProperty = DependencyProperty.Register(
            nameof(ValueMin),
            typeof(int),
            typeof(ColorValueSliderControl),
            new FrameworkPropertyMetadata(
                defaultValue: 0,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnValueMinChanged
                ));
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value),
            typeof(int),
            typeof(ColorValueSliderControl),
            new FrameworkPropertyMetadata(
                defaultValue: 0,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnValueChanged
                ));
    public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(
            nameof(SmallChange),
            typeof(int),
            typeof(ColorValueSliderControl),
            new FrameworkPropertyMetadata(
                defaultValue: 1,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnSmallChangePropertyChanged
                ));
    public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register(
            nameof(LargeChange),
            typeof(int),
            typeof(ColorValueSliderControl),
            new FrameworkPropertyMetadata(
                defaultValue: 1,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnLargeChangePropertyChanged
                ));
    /// <summary>
    /// NaN is WPF's auto size, so by default the text element sizes to its content.
    /// </summary>
    public static readonly DependencyProperty TextBoxWidthProperty = DependencyProperty.Register(
            nameof(TextBoxWidth),
            typeof(double),
            typeof(ColorValueSliderControl),
            new FrameworkPropertyMetadata(
                defaultValue: double.NaN,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnTextBoxWidthChanged
                ));
    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent(
            "ValueChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<int>),
            typeof(ColorValueSliderControl));
    /// <summary>
    /// Forwarded to the inner slider's Background, for example the channel gradients
    /// ColorRGBControl builds.
    /// </summary>
    public static readonly DependencyProperty SliderBackgroundProperty = DependencyProperty.Register(
            nameof(SliderBackground),
            typeof(Brush),
            typeof(ColorValueSliderControl),
            new FrameworkPropertyMetadata(
                defaultValue: Brushes.Transparent,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnSliderBackgroundChanged
                ));
    public int ValueMax { get => (int)GetValue(ValueMaxProperty); set => SetValue(ValueMaxProperty, value); }
    public int ValueMin { get => (int)GetValue(ValueMinProperty); set => SetValue(ValueMinProperty, value); }
    public int Value { get => (int)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public int SmallChange { get => (int)GetValue(SmallChangeProperty); set => SetValue(SmallChangeProperty, value); }
    public int LargeChange { get => (int)GetValue(LargeChangeProperty); set => SetValue(LargeChangeProperty, value); }
    public double TextBoxWidth { get => (double)GetValue(TextBoxWidthProperty); set => SetValue(TextBoxWidthProperty, value); }
    public Brush SliderBackground { get => (Brush)GetValue(SliderBackgroundProperty); set => SetValue(SliderBackgroundProperty, value); }


    public ColorValueSliderControl()
    {
        InitializeComponent();

        {
            // The text element shows Value, and with PropertyChanged as the trigger, any
            // write-back happens on every change rather than on focus loss.
            var b = new Binding(nameof(Value)) { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            Part_Text.SetBinding(TextBlock.TextProperty, b);
        }
        {
            // The slider's Value binds two-way by default, so moving the thumb writes the new
            // position back into this control's Value.
            var b = new Binding(nameof(Value)); b.Source = this;
            Part_Slider.SetBinding(RangeBase.ValueProperty, b);
        }
    }

    private static void OnValueMaxChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var control = (ColorValueSliderControl)obj;
        var value = (int)args.NewValue;
        {
            control.Part_Slider.Maximum = value;
        }

        // Value is clamped down to the new maximum. Example: Value 300 with ValueMax set to 255
        // becomes 255, which raises ValueChanged.
        if (value < control.Value)
        {
            control.Value = value;
        }
    }

    private static void OnValueMinChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var control = (ColorValueSliderControl)obj;
        var value = (int)args.NewValue;
        {
            control.Part_Slider.Minimum = value;
        }

        // Value is clamped up to the new minimum. This mirrors the maximum case.
        if (control.Value < value)
        {
            control.Value = value;
        }
    }

    private static void OnSliderBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var control = (ColorValueSliderControl)obj;
        var value = (Brush)args.NewValue;
        control.Part_Slider.Background = value;
    }

    /// <summary>
    /// The step sizes are copied straight to the inner slider with no range check.
    /// </summary>
    private static void OnSmallChangePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        ((ColorValueSliderControl)obj).Part_Slider.SmallChange = (int)args.NewValue;
    }

    private static void OnLargeChangePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        ((ColorValueSliderControl)obj).Part_Slider.LargeChange = (int)args.NewValue;
    }
    private static void OnTextBoxWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        ((ColorValueSliderControl)obj).Part_Text.Width = (double)args.NewValue;
    }
    /// <summary>
    /// Wraps the dependency-property change as typed old and new integers and raises the routed
    /// event.
    /// </summary>
    private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var control = (ColorValueSliderControl)obj;
        var e = new RoutedPropertyChangedEventArgs<int>((int)args.OldValue, (int)args.NewValue, ValueChangedEvent);
        control.OnValueChanged(e);
    }

    public event RoutedPropertyChangedEventHandler<int> ValueChanged
    {
        add { AddHandler(ValueChangedEvent, value); }
        remove { RemoveHandler(ValueChangedEvent, value); }
    }

    /// <summary>
    /// Derived classes can override this to react before or instead of raising ValueChanged.
    /// </summary>
    protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<int> args)
    {
        RaiseEvent(args);
    }

}
