/*
 * A ToggleButton whose static constructor redirects default style lookup to its own type, so its
 * look comes from a style keyed by ToolCommandButton.
 */
using PreCad.Tool;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.UIControl
{
    public class ToolCommandButton : System.Windows.Controls.Primitives.ToggleButton
    {
        static ToolCommandButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolCommandButton), new FrameworkPropertyMetadata(typeof(ToolCommandButton)));
        }
    }
}
