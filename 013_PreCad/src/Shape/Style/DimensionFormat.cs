/*
 * Turns a measured number into dimension text. When PenTableON is set the value is first
 * multiplied by AutoScaleRatio. It is then multiplied by Scale, passed through UTIL.UnitFactory.To
 * with a unit chosen from AutoUnit, and rounded to Precision decimals without its sign. It is
 * optionally trimmed, can get a "± tolerance" part, and is wrapped in PreFix and PostFix. Equals
 * and GetHashCode use all nine settings, so two formats built with the same arguments are
 * interchangeable as keys.
 */
using PreCad.Properties;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 寸法書式指定クラス
    /// </summary>
    public class DimensionFormat
    {
        public enum POINT { NONE, CENTER, OUT, IN }

        /// <summary>
        /// Defaults give scale 1.0, arrows outside, no unit conversion and Tolerance 0, which turns
        /// the "±" part off in Convert.
        /// </summary>
        public DimensionFormat(int precision, bool trimEnabled, string preFix, string postFix, double scale = 1.0, POINT pnt = POINT.OUT, bool autoUnit = false, double tol = 0.0, double tolScale = 1.0)
        {
            Precision = precision;
            TrimEnabled = trimEnabled;
            PreFix = preFix;
            PostFix = postFix;
            Scale = scale;
            Point = pnt;
            AutoUnit = autoUnit;
            Tolerance = tol;
            ToleranceScale = tolScale;
        }

        /// <summary>精度</summary>
        internal int Precision;

        /// <summary>小数点以下の桁数（Precision）</summary>
        public int FractionDigits { get => Precision; set => Precision = value; }

        /// <summary>不要な0,ドットを削除する</summary>
        internal bool TrimEnabled;

        /// <summary>寸法の追加テキスト（前方）</summary>
        internal string PreFix;

        /// <summary>寸法の追加テキスト（後方）</summary>
        internal string PostFix;

        /// <summary>寸法の追加テキスト（後方, PostFix）</summary>
        public string Suffix { get => PostFix; set => PostFix = value; }

        /// <summary>スケール</summary>
        internal double Scale;

        /// <summary>矢印の位置</summary>
        internal POINT Point;

        /// <summary>
        /// 単位の統一
        /// </summary>
        internal bool AutoUnit;

        /// <summary>
        /// 寸法値のトレランス
        /// </summary>
        internal double Tolerance;

        /// <summary>
        /// 寸法値のトレランスの倍率
        /// </summary>
        internal double ToleranceScale;

        /// <summary>
        /// Each setting is compared with ==, so the strings are compared by value and the doubles
        /// exactly.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is DimensionFormat f &&
                   Precision == f.Precision && TrimEnabled == f.TrimEnabled &&
                   PreFix == f.PreFix && PostFix == f.PostFix && Scale == f.Scale &&
                   Point == f.Point && AutoUnit == f.AutoUnit &&
                   Tolerance == f.Tolerance && ToleranceScale == f.ToleranceScale;
        }

        public override int GetHashCode()
        {
            // HashCode.Combine takes at most eight values, so the two tolerance fields are first
            // combined into one hash to fit in the ninth setting's slot.
            return HashCode.Combine(Precision, TrimEnabled, PreFix, PostFix, Scale, Point, AutoUnit, HashCode.Combine(Tolerance, ToleranceScale));
        }

        /// <summary>
        /// 寸法文字列を作る
        /// </summary>
        /// <param name="value"></param>
        /// <param name="tol"></param>
        /// <param name="asFeet"></param>
        /// <returns></returns>
        public string Convert(double value, double? tol = null, bool asFeet = false)
        {
            if (Settings.Default.PenTableON)
            {
                value = value * Settings.Default.AutoScaleRatio;
            }
            double v;
            // AutoUnit false always uses ZERO; when it is true, asFeet picks FEET and otherwise
            // UM.
            var unit = AutoUnit ? (asFeet ? UTIL.UNIT_TYPE.FEET : UTIL.UNIT_TYPE.UM) : UTIL.UNIT_TYPE.ZERO;
            v = UTIL.UnitFactory.To(unit, value * Scale);
            // Math.Abs drops the sign, and "F" plus Precision fixes the decimal count, so -12.3456
            // with Precision 2 gives "12.35".
            var val = Math.Round(Math.Abs(v), Precision).ToString("F" + Precision);

            // "12.50" becomes "12.5" and "3.00" becomes "3." and then "3". The Precision > 0 guard
            // keeps integer text such as "100" from losing its zeros.
            if (TrimEnabled && Precision > 0)
            {
                val = val.TrimEnd('0');
                val = val.TrimEnd('.');
            }
            if (tol == null)
            {
                return PreFix + val + PostFix;
            }
            // Tolerance only switches the feature on. The amount shown is the tol argument times
            // ToleranceScale. A product of zero adds nothing. The tolerance uses the same unit,
            // Scale and Precision but is not trimmed, and AutoScaleRatio is not applied to it.
            if (Tolerance > 0)
            {
                tol = tol.Value * ToleranceScale;
                if (tol.Value != 0)
                {
                    v = UTIL.UnitFactory.To(unit, tol.Value * Scale);
                    var tolStr = Math.Round(Math.Abs(v), Precision).ToString("F" + Precision);
                    val = val + " ± " + tolStr;
                }
            }
            return PreFix + val + PostFix;
        }
    }
}
