/*
 * Edits an opaque RGB color with three channel sliders. Setting Value copies its channels into the
 * Red/Green/Blue properties and raises a bubbling ValueChanged routed event. Moving any slider
 * rebuilds Value from the three slider positions with alpha fixed at 255. ApplyColor pushes the
 * channels into the sliders and repaints each slider's track as a gradient. The control is its own
 * DataContext and reports channel changes through INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PreCad.Utility;

namespace PreCad.UI.UIControl;

internal partial class ColorRGBControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// The flags keep only two-way binding by default. Because the callback doesn't run for the
    /// Transparent default, the channels stay at 127 until Value is first set.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value),
        typeof(Color),
        typeof(ColorRGBControl),
        new FrameworkPropertyMetadata(
            defaultValue: Colors.Transparent,
            flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
            propertyChangedCallback: OnValueChanged));
    public Color Value { get => (Color)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent(
            "ValueChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>),
            typeof(ColorRGBControl));

    private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var control = (ColorRGBControl)obj;
        var oldValue = (Color)args.OldValue;
        var newValue = (Color)args.NewValue;
        // Holds the old and new colors for the routed event, raised after the channels have been
        // updated.
        var e = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue, ValueChangedEvent);

        var value = (Color)args.NewValue;
        // Only R, G and B are copied; the incoming alpha is dropped from the channel properties.
        control.Red = value.R;
        control.Green = value.G;
        control.Blue = value.B;

        control.OnValueChanged(e);
    }

    public event RoutedPropertyChangedEventHandler<Color> ValueChanged
    {
        add { AddHandler(ValueChangedEvent, value); }
        remove { RemoveHandler(ValueChangedEvent, value); }
    }

    protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<Color> args)
    {
        DebugLog.Log(this, "OnValueChanged");

        RaiseEvent(args);
    }

    /// <summary>
    /// Each channel setter raises PropertyChanged only when the byte actually changes.
    /// </summary>
    byte _red = 127;
    public byte Red
    {
        get => _red;
        set
        {
            if (_red != value)
            {
                _red = value;
                OnPropertyChanged("Red");
            }
        }
    }
    byte _green = 127;
    public byte Green
    {
        get => _green;
        set
        {
            if (_green != value) {
                _green = value;
                OnPropertyChanged("Green");
            }
        }
    }
    byte _blue = 127;
    public byte Blue
    {
        get => _blue;
        set
        {
            if (_blue != value)
            {
                _blue = value;
                OnPropertyChanged("Blue");
            }
        }
    }

    public ColorRGBControl()
    {
        InitializeComponent();

        // Bindings in the control's markup that have no explicit source resolve against this
        // control itself.
        DataContext = this;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ApplyColor();
    }

    private void ColorSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
    {
        DebugLog.Log(this, "ColorSlider_ValueChanged");
        ApplyColor();

        // Setting Value runs OnValueChanged, which copies the channels back into Red/Green/Blue
        // and raises ValueChanged.
        this.Value = Color.FromArgb(255, (byte)Part_Red.Value, (byte)Part_Green.Value, (byte)Part_Blue.Value);
    }

    /// <summary>
    /// Syncs the sliders from Red/Green/Blue, then gives each slider a track that runs from 0 to
    /// 255 in its own channel, with the other two channels held at their current values. Example:
    /// with Red=0, Green=128, Blue=255, the green track runs from (0,0,255) to (0,255,255).
    /// </summary>
    private void ApplyColor()
    {
        DebugLog.Log(this, "ApplyColor");
        Part_Red.Value = this.Red;
        Part_Green.Value = this.Green;
        Part_Blue.Value = this.Blue;

        {
            var c = Part_Red;
            var list = new GradientStopCollection();
            list.Add(new GradientStop(Color.FromArgb(255, 0, this.Green, this.Blue), 0));
            list.Add(new GradientStop(Color.FromArgb(255, 255, this.Green, this.Blue), 1));
            c.SliderBackground = new LinearGradientBrush(list);
        }
        {
            var c = Part_Green;
            var list = new GradientStopCollection();
            list.Add(new GradientStop(Color.FromArgb(255, this.Red, 0, this.Blue), 0));
            list.Add(new GradientStop(Color.FromArgb(255, this.Red, 255, this.Blue), 1));
            c.SliderBackground = new LinearGradientBrush(list);
        }
        {
            var c = Part_Blue;
            var list = new GradientStopCollection();
            list.Add(new GradientStop(Color.FromArgb(255, this.Red, this.Green, 0), 0));
            list.Add(new GradientStop(Color.FromArgb(255, this.Red, this.Green, 255), 1));
            c.SliderBackground = new LinearGradientBrush(list);
        }

    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

}
