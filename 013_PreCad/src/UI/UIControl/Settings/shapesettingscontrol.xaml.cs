/*
 * Edits display and shape-approximation preferences: marker size, dashed lines, substitute font,
 * circle and spline division limits, fast bitmap display and the construction color. Every
 * property starts from Properties.Settings.Default when the control is created and is bound
 * through DataContext = this. OnOk copies the values back into the settings object, and nothing in
 * it calls Save. The construction color is not a property of this class; it lives in the
 * Part_ConstructionColor child control, which the constructor seeds and OnOk reads.
 */
using PreCad.Shape.Style;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.UIControl.Settings
{
    /// <summary>
    /// ShapeSettingsControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class ShapeSettingsControl : UserControl, ISettingsControl
    {
        //マーカーサイズ
        public double MarkerDotSize { get; set; } = Properties.Settings.Default.MarkerDotRadius;

        //画面にズーム比率に関わらないかどうか
        public bool MarkerDotSizeConstant { get; set; } = Properties.Settings.Default.MarkerDotSizeConstant;

        //一点鎖線間隔
        public float DashedLineScale { get; set; } = Properties.Settings.Default.DashedLineScale;

        //画面外になっても一点鎖線を表示するかどうか
        public bool IsDashedLineStillVisibleInZoomOut { get; set; } = Properties.Settings.Default.DashedLineVisibleInStillZoomOut;

        //代替フォントを使用するかどうか
        public bool UseSubstituteFont { get; set; } = Properties.Settings.Default.UseSubstituteFont;

        /// <summary>
        /// This is the backing field for SubstituteFont, and it may start as the empty string taken
        /// from settings.
        /// </summary>
        private string mSubstituteFont = Properties.Settings.Default.SubstituteFont;

        //円の分割数の最大値
        public int CircleDivMax { get; set; } = Properties.Settings.Default.CircleToLineDivMax;

        //円の誤差量
        public double CircleDivError { get; set; } = Properties.Settings.Default.CircleToLineDivError;

        //スプラインの分割数の最大値
        public int SplineDivMax { get; set; } = Properties.Settings.Default.SplineToLineDivMax;

        //画像を高速表示するかどうか
        public bool DisplayBitmapFast { get; set; } = Properties.Settings.Default.DisplayBitmapFast;

        public ShapeSettingsControl()
        {
            InitializeComponent();

            DataContext = this;

            // This must come after InitializeComponent, because Part_ConstructionColor only exists
            // once the XAML has been loaded.
            Part_ConstructionColor.CadColor = CadColor.FromColor(Properties.Settings.Default.ConstructionColor);
        }

        /// <summary>
        /// 代替フォント
        /// なぜこのようになっているかというと空文字が返されてくるため、空文字の場合は代替フォントを取るようにしている
        /// </summary>
        public string SubstituteFont 
        { 
            get
            {
                // For an empty name, a System.Drawing Font is built and the name of the family it
                // actually uses is stored. Later reads and OnOk therefore get a real font name and
                // not an empty one.
                if(mSubstituteFont == "")
                {
                    // 和文がなくても文字が見えるようにデフォルトのフォントを取得する

                    Font f = new Font(mSubstituteFont, 12);
                    mSubstituteFont = f.Name;
                }
                return mSubstituteFont;
            }
            set
            {
                // Assigning the same name is ignored, and no change notification is raised either
                // way.
                if (value == mSubstituteFont) return;
                mSubstituteFont = value;
            }
        }

        /// <summary>
        /// プロパティをプロパティに格納する
        /// </summary>
        public void OnOk()
        {
            Properties.Settings.Default.MarkerDotRadius = MarkerDotSize;
            Properties.Settings.Default.MarkerDotSizeConstant = MarkerDotSizeConstant;
            Properties.Settings.Default.ConstructionColor = Part_ConstructionColor.CadColor.Color;
            Properties.Settings.Default.DashedLineScale = DashedLineScale;
            Properties.Settings.Default.DashedLineVisibleInStillZoomOut = IsDashedLineStillVisibleInZoomOut;
            Properties.Settings.Default.UseSubstituteFont = UseSubstituteFont;
            // This goes through the getter, so an empty stored name is saved as the resolved font
            // name.
            Properties.Settings.Default.SubstituteFont = SubstituteFont;
            Properties.Settings.Default.CircleToLineDivMax = CircleDivMax;
            Properties.Settings.Default.CircleToLineDivError = CircleDivError;
            Properties.Settings.Default.SplineToLineDivMax = SplineDivMax;
            Properties.Settings.Default.DisplayBitmapFast = DisplayBitmapFast;
        }
    }
}
