/*
 * Shows and edits the text style (width scale, spacing, slant) of the current tool of the
 * DrawController set as DataContext. Each getter reads the tool's TextStyle, or this control's own
 * default TextStyle when the tool has none. Setters write only when the tool has a style, so edits
 * made without one are dropped. The OK button closes the parent window.
 */
using System.Windows;
using System.Windows.Controls;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.ViewModel;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// TextStyleSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TextStyleSettingControl : UserControl
    {
        #region フィールド

        /// <summary>
        /// A separate TextStyle owned by this control. Its values are shown when the current tool
        /// has no text style.
        /// </summary>
        private TextStyle? _ts = new TextStyle();

        #endregion

        #region コンストラクタ

        public TextStyleSettingControl()
        {
            InitializeComponent();
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// This is looked up on every access, so the properties follow whichever tool is current.
        /// DataContext must be a DrawController or null for the cast to succeed. The result is null
        /// when there is no current tool or the attribute is not a TextStyle.
        /// </summary>
        private TextStyle? TextStyle => ((DrawController)DataContext)?.CurrentTool?.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE) as TextStyle;

        public double TextWidthScale
        {
            get => (TextStyle ?? _ts)!.FontWidthScale;
            // The style stores floats, so the double coming from the binding is narrowed here.
            set { if (TextStyle is { } ts) ts.FontWidthScale = (float)value; }
        }

        public double TextSpace
        {
            get => (TextStyle ?? _ts)!.FontSpace;
            set { if (TextStyle is { } ts) ts.FontSpace = (float)value; }
        }

        public double TextSlantAngle
        {
            get => (TextStyle ?? _ts)!.FontSlantAngle;
            set { if (TextStyle is { } ts) ts.FontSlantAngle = (float)value; }
        }

        public bool SlantOnlyCharacter
        {
            get => (TextStyle ?? _ts)!.SlantOnlyCharacter;
            set { if (TextStyle is { } ts) ts.SlantOnlyCharacter = value; }
        }
        #endregion

        #region コールバック

        /// <summary>
        /// OKボタンが押されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((Window)Parent).Close();
        }
        #endregion
    }
}
