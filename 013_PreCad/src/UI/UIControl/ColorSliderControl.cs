/*
 * A Slider preset for one byte-sized color channel: range 0 to 255, arrow step 1, page step 8, and
 * a black-to-white background. The static constructor makes styles keyed on this type apply to it.
 */
using System.Windows;
using System.Windows.Media;

namespace PreCad.UI.UIControl;

public class ColorSliderControl : System.Windows.Controls.Slider
{
    public ColorSliderControl() {
        this.Minimum = 0;
        this.Maximum = 255;
        this.LargeChange = 8;
        this.SmallChange = 1;

        var list = new GradientStopCollection();
        list.Add(new GradientStop(Colors.Black, 0.0));
        list.Add(new GradientStop(Colors.White, 1.0));
        this.Background = new LinearGradientBrush(list);
    }

    static ColorSliderControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSliderControl), new FrameworkPropertyMetadata(typeof(ColorSliderControl)));
    }
}
