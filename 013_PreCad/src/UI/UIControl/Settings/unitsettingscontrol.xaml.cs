/*
 * A settings page made of its XAML layout only. OnOk fulfils ISettingsControl and writes nothing
 * to the settings.
 */
using PreCad.Shape.Style;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.UIControl.Settings
{
    /// <summary>
    /// UnitSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class UnitSettingsControl : UserControl, ISettingsControl
    {
        public UnitSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// プロパティをプロパティに格納する
        /// </summary>
        public void OnOk()
        {
        }
    }
}
