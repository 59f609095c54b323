/*
 * Hosts a text box for entering one floating-point number, plus a button that opens a calculator
 * dialog. Every text change goes through SetText, which parses and validates the text, then either
 * writes Value or marks the box red with the error as its tooltip. Writes to Value from outside
 * come back through the Value property callback, which rewrites the text only when the number
 * really differs. The button can also be reached with the Space key, and its context menu copies
 * or pastes the text through the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CadMath2D;


namespace PreCad.UI.UIControl;

public partial class CalculatorTextBox : UserControl
{
    /// <summary>
    /// The flags expression keeps only BindsTwoWayByDefault, because that bit and AffectsRender are
    /// separate flags. A binding on Value therefore writes back without being told to.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value),
            typeof(double),
            typeof(CalculatorTextBox),
            new FrameworkPropertyMetadata(
                defaultValue: 0.0,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: static (d, e) => {
                    var v = (CalculatorTextBox)d;
                    var newValue = (double)e.NewValue;
                    // The text is left alone when it already parses to the same number, within the
                    // CadMath.FloatEQ tolerance, as the new value. This keeps what the user typed,
                    // for example "1.50" stays as it is for 1.5. Rewriting Text would also fire
                    // TextChanged and run SetText a second time.
                    if (double.TryParse(v.Part_Value.Text, out var oldValue) && CadMath.FloatEQ(oldValue, newValue))
                        return;

                    v.Part_Value.Text = newValue.ToString();
                }));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(
            nameof(IsReadOnly),
            typeof(bool),
            typeof(CalculatorTextBox),
            new FrameworkPropertyMetadata(
                defaultValue: false,
                flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault & ~FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: static (d, e) => {
                    var v = (CalculatorTextBox)d;
                    // The inner text box's read-only state simply mirrors this property.
                    v.Part_Value.IsReadOnly = (bool)e.NewValue;
                }));
    /// <summary>
    /// Called after every text change with the parsed number and the error message, or null when
    /// the input was accepted.
    /// </summary>
    public System.Action<double, string>? OnChangeValue { get; set; }

    /// <summary>
    /// The text box's original foreground and tooltip, captured in the constructor so they can be
    /// restored once an error clears.
    /// </summary>
    private Brush textColor;
    private object? textToolTip;
    private Func<double, string>? valueValidator;

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

    public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

    /// <summary>
    /// Receives a parsed, finite number and returns an error message, or null to accept it. When no
    /// validator is set, every finite number is accepted.
    /// </summary>
    public Func<double, string>? ValueValidator
    {
        get => valueValidator;
        set
        {
            if (valueValidator == value) return;

            valueValidator = value;
        }
    }

    public CalculatorTextBox()
    {
        InitializeComponent();

        textColor = Part_Value.Foreground;
        textToolTip = Part_Value.ToolTip;
        // Every edit goes through SetText, including typing, paste and text set by the Value
        // callback.
        Part_Value.TextChanged += (sender, e) => {
            this.SetText(Part_Value.Text);
        };
        Part_Value.PreviewKeyDown += (sender, e) => {
            // Space opens the calculator by raising Click on the button. Marking the key handled
            // keeps the space out of the text.
            if (e.Key == Key.Space)
            {
                Part_Button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                e.Handled = true;
            }
        };
    }

    private void SetText(string s)
    {
        try
        {
            // This message stays as the error whenever the text doesn't parse or parses to
            // infinity or NaN.
            var err = "Please input a value.";
            if (double.TryParse(s, out var d) && double.IsFinite(d))
            {
                if (ValueValidator != null)
                    err = ValueValidator.Invoke(d);
                else
                    err = null;
                // Value changes only for accepted input, so invalid text leaves the last good
                // Value in place.
                if (err == null)
                    this.Value = d;
            }

            if (err != null)
            {
                Part_Value.Foreground = Brushes.Red;
                Part_Value.ToolTip = err;
            }
            else
            {
                Part_Value.Foreground = this.textColor;
                Part_Value.ToolTip = this.textToolTip;
            }
            // When parsing fails, d is 0 and err holds the default message, so listeners must
            // check err before trusting d.
            OnChangeValue?.Invoke(d, err);
        }
        catch (Exception ex)
        {
            Utility.DebugLog.Log(this, ex.ToString() ?? "");
        }
    }

    /// <summary>
    /// Opens the calculator dialog beside the button's top-right corner, seeded with the current
    /// Value. Value is copied back only when the dialog returns true.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        var w = new CalculatorDialog()
        {
            Owner = Window.GetWindow(this),
        };
        var b = (Button)sender;
        w.WindowStartupLocation = WindowStartupLocation.Manual;
        var screenP = b.PointToScreen(new Point(b.ActualWidth, 0));
        // The dialog is normally centred on the button's top edge. Example: with a work area 1000
        // high, a button top at 950 and a dialog 200 high, 950 + 100 > 1000, so Top = 750 and the
        // dialog sits above the button.
        if (SystemParameters.WorkArea.Height < screenP.Y + w.Height / 2)
        {
            w.Top = screenP.Y - w.Height;
        }
        else if (screenP.Y - w.Height / 2 < 0)
        {
            // If centring would push the dialog above the screen top, its top is aligned with the
            // button instead.
            w.Top = screenP.Y;
        }
        else
        {
            w.Top = screenP.Y - w.Height / 2;
        }
        w.Left = screenP.X;
        w.Value = this.Value;
        var r = w.ShowDialog();
        if (r == true)
        {
            this.Value = w.Value;
        }
    }

    private void root_GotFocus(object sender, RoutedEventArgs e)
    {
        // Focus landing on the user control is passed on to the inner text box, both logically and
        // as keyboard focus.
        Part_Value.Focus();
        Keyboard.Focus(Part_Value);
    }

    private void Part_Value_GotFocus(object sender, RoutedEventArgs e)
    {
        var self = (TextBox)sender;
        // SelectAll is queued through the dispatcher so it runs after the current focus event has
        // finished, rather than inside it.
        self.Dispatcher.BeginInvoke(() => {
            self.SelectAll();
        });
    }

    private void Menu_CalcCopy_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Clipboard.Clear();
            // Passing false means the data is not kept on the clipboard after the application
            // exits.
            Clipboard.SetDataObject(new DataObject(Part_Value.Text), false);
        }
        catch (Exception ex)
        {
            Utility.DebugLog.Log(this, ex.ToString() ?? "");
        }
    }

    private void Menu_CalcPaste_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var s = Clipboard.GetText();
            // Pasted text is only assigned to Text, so it goes through the same TextChanged and
            // SetText validation as typing.
            this.Part_Value.Text = s;
        }
        catch (Exception ex)
        {
            Utility.DebugLog.Log(this, ex.ToString() ?? "");
        }
    }

    /// <summary>
    /// Before the button's menu appears, Paste is enabled only when the clipboard text parses to a
    /// finite number, and Copy only when the box has text.
    /// </summary>
    private void Part_Button_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        try
        {
            foreach (MenuItem item in Part_Button.ContextMenu.Items)
            {
                switch (item.Name)
                {
                    case "Menu_CalcPaste":
                        var s = Clipboard.GetText();
                        item.IsEnabled = double.TryParse(s, out var d) && double.IsFinite(d);
                        break;

                    case "Menu_CalcCopy":
                        item.IsEnabled = Part_Value.Text != "";
                        break;

                    default:
                        break;
                }
            }

        }
        catch (Exception ex)
        {
            Utility.DebugLog.Log(this, ex.ToString() ?? "");
        }
    }
}
