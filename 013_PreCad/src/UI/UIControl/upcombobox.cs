/*
 * A ComboBox whose drop-down opens above the box: after the template is applied, its PART_Popup
 * placement is set to Top.
 */
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.UIControl
{
    internal class UpComboBox : ComboBox
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var popup = ((System.Windows.Controls.Primitives.Popup)Template.FindName("PART_Popup", this));
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
        }
    }
}
