/*
 * Measures a distance or angle between a base point and a second point, shows it live, and copies
 * it on confirmation. SetBasisPoint chooses the mode and sets both points. SetPoint moves the
 * second point, and when apply is true it copies the value to the clipboard, shows a toast and
 * ends the mode. Cancel ends the mode without copying. Draw, only while a mode is active, draws a
 * magenta line and a value label at the base point.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using CadMath2D;
using PreCad.Properties;
using PreCad.Shape.Style;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad.UI.ShapeEditor;

/// <summary>
/// 2点から距離、角度を求めて、クリップボードに張り付け＋フローティングラベルを表示する処理のクラス
/// </summary>
internal class Length2Pointer
{
    public enum ValueType
    {
        None,
        Distance,
        Angle,
    }

    public bool IsEnable => mValueType != ValueType.None;

    public void Cancel(DrawController dc)
    {
        mValueType = ValueType.None;
        dc.InvalidateView(false);
    }

    /// <summary>
    /// Both points start at p, so the first value shown is zero.
    /// </summary>
    public void SetBasisPoint(CadPoint p, ValueType valueType)
    {
        mValueType = valueType;
        mP0.Set(p);
        mP1.Set(p);
    }
    public void SetPoint(DrawController dc, CadPoint p, bool apply)
    {
        mP1.Set(p);
        if (apply)
        {
            // The clipboard gets the raw double text, while the on-screen label is formatted to
            // two decimals.
            var val = GetValue(dc);
            try
            {
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetText(val.ToString());
                switch (mValueType)
                {
                case ValueType.Distance:
                    dc.UIManager.ShowToast($"{Resources.Message_DistanceCopied} {val}");
                    break;
                case ValueType.Angle:
                    dc.UIManager.ShowToast($"{Resources.Message_AngleCopied} {val}");
                    break;
                }
            }
            finally
            {
                // The mode is cleared even if a clipboard call throws. The exception still
                // propagates and the redraw below is then skipped.
                mValueType = ValueType.None;
            }
        }
        dc.InvalidateView(false);
    }
    private CadPoint mP0 = new CadPoint();
    private CadPoint mP1 = new CadPoint();
    private ValueType mValueType;

    /// <summary>
    /// Distance is the vector length passed through PaperToDoc. Angle is GetAngle360 passed through
    /// ConvertToGridAngle. None returns 0.
    /// </summary>
    private double GetValue(DrawController dc)
    {
        var v = mP1 - mP0;
        return mValueType switch
        {
            ValueType.Distance => dc.PaperToDoc(v.Hypot(), true),
            ValueType.Angle => dc.ConvertToGridAngle(v.GetAngle360()),
            _ => 0
        };
    }

    internal void Draw(Graphics g, DrawController dc)
    {
        if (!IsEnable)
        {
            return;
        }
        // Two fixed decimals with no trimming, so 12.5 shows as "12.50". Convert still applies the
        // PenTableON ratio, for angles too.
        var format = new DimensionFormat(2, false, "", "");
        PointF p0 = DrawContext.PaperToCanvas(mP0);
        PointF p1 = DrawContext.PaperToCanvas(mP1);
        PointF pos = p0;
        using (Pen pen = new Pen(Color.Magenta))
        {
            pen.DashStyle = DashStyle.Solid;
            pen.Width = 0;
            g.DrawLine(pen, p0.X, p0.Y, p1.X, p1.Y);
            using (Font font = CrossCursor.GetInfoFont(dc))
            {
                var bgColor = Settings.Default.BlackBackgroundON ? Color.FromArgb(96, 0, 0, 0) : Color.FromArgb(96, 255, 255, 255);
                using (SolidBrush br = new SolidBrush(Settings.Default.BlackBackgroundON ? Color.FromArgb(255, 255, 255, 0) : Color.FromArgb(255, 0, 0, 255)))
                using (SolidBrush brb = new SolidBrush(bgColor))
                {
                    var scale = dc.TranslateScale;
                    GraphicsState state = g.Save();
                    string s = format.Convert(GetValue(dc)).ToString();
                    if (mValueType == ValueType.Angle)
                    {
                        s += "°";
                    }
                    // The label is anchored at the base point. Scaling by 1 / TranslateScale
                    // cancels dc.TranslateScale, so the text and its box keep the same size at any
                    // zoom.
                    g.TranslateTransform(pos.X, pos.Y);
                    g.ScaleTransform(1 / scale, 1 / scale);
                    var size = g.MeasureString(s, font);
                    // A box at alpha 96, sized to the measured text, is filled behind the label so
                    // it stays readable over the drawing.
                    g.FillRectangle(brb, 0, 0, size.Width, size.Height);
                    g.DrawString(s, font, br, 0, 0);
                    g.Restore(state);
                }
            }
        }
    }
}
