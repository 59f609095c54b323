using System.Windows;
using PreCad.Shape.Style;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// Preview of a fill (solid, by layer or gradation) over the transparency pattern. The fill is
    /// drawn as it is when the control renders, so a caller that edits the same FillColor object
    /// calls InvalidateVisual.
    /// </summary>
    /// <example>
    /// <code>&lt;uic:FillColorControl FillColor="{Binding FillColor}" Width="32" Height="18" /&gt;</code>
    /// </example>
    public class FillColorControl : ColorControl
    {
        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register(
            nameof(FillColor), typeof(FillColor), typeof(FillColorControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        static FillColorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FillColorControl), new FrameworkPropertyMetadata(typeof(FillColorControl)));
        }

        public FillColor? FillColor
        {
            get => (FillColor?)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        protected override void OnDraw(System.Drawing.Graphics g, System.Drawing.Brush bg, System.Drawing.Rectangle r)
        {
            g.FillRectangle(bg, r);
            // Preview draws from the origin, so the graphics is moved to the rectangle first.
            var state = g.Save();
            g.TranslateTransform(r.X, r.Y);
            FillColor?.Preview(g, r.Width, r.Height);
            g.Restore(state);
        }
    }
}
