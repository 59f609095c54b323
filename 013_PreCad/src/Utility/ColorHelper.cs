/*
 * Works with colors packed as 32-bit ARGB ints, with alpha in the top byte followed by red, green
 * and blue. It converts them to and from GDI+ colors, WPF colors, HTML strings and HSV. The
 * display path is ColorConvert and its solid and gradient variants. Each leaves transparent colors
 * unchanged, maps to grayscale or black/white when the draw context requests black-and-white
 * output, and otherwise may swap pure black and pure white against a black background. The
 * background choice comes from the BlackBackgroundON setting.
 */
using System;
using System.Linq;

namespace PreCad.Utility
{
    public static class ColorHelper
    {
        /// <summary>
        /// These constants are written as uint literals and reinterpreted with unchecked casts.
        /// Values with alpha 0xff exceed int.MaxValue, so they become negative ints.
        /// </summary>
        public const int Black = unchecked((int)0xff000000);
        public const int White = unchecked((int)0xffffffff);
        public const int Gray = unchecked((int)0xff808080);
        public const int LightGray = unchecked((int)0xffd3d3d3);
        public const int DarkGray = unchecked((int)0xffa9a9a9);

        /// <summary>
        /// Alpha zero marks transparency. IsTransparent tests only the alpha byte, so any RGB value
        /// with alpha 0 counts as transparent.
        /// </summary>
        public const int Transparent = unchecked((int)0x00ffffff);

        public const int Blue = unchecked((int)0xff0000ff);
        public const int Red = unchecked((int)0xffff0000);
        public const int Magenta = unchecked((int)0xffff00ff);
        public const int Green = unchecked((int)0xff00ff00);
        public const int Cyan = unchecked((int)0xff00ffff);
        public const int Yellow = unchecked((int)0xffffff00);

        /// <summary>
        /// Right shift is arithmetic on negative ints, so the &amp; 0xff mask is what keeps each
        /// channel in 0..255. For example, Black &gt;&gt; 24 is -1, which the mask turns into 255.
        /// </summary>
        public static int A(this int c) { return (c >> 24) & 0xff; }
        public static int R(this int c) { return (c >> 16) & 0xff; }
        public static int G(this int c) { return (c >> 8) & 0xff; }
        public static int B(this int c) { return (c) & 0xff; }

        public static bool IsTransparent(this int c) { return (c.A()) == 0; }

        public static System.Drawing.Color ToFormsColor(this int c)
        {
            return System.Drawing.Color.FromArgb(c);
        }
        public static System.Windows.Media.Color ToWpfColor(this int c)
        {
            return System.Windows.Media.Color.FromArgb((byte)c.A(), (byte)c.R(), (byte)c.G(), (byte)c.B());
        }

        /// <summary>
        /// Each channel is masked to its low 8 bits, so out-of-range inputs wrap instead of
        /// spilling into neighbouring channels. For example, r = 256 yields red 0.
        /// </summary>
        public static int Argb(int a, int r, int g, int b)
        {
            return (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }
        public static int Rgb(int r, int g, int b)
        {
            // ORing with Black forces alpha to 0xff, which gives an opaque color.
            return Black | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public static int GetBackgroundColor()
        {
            return Properties.Settings.Default.BlackBackgroundON ? Black : White;
        }
        public static bool IsTransparent(this System.Drawing.Color color)
        {
            return color.A == 0;
        }

        /// <summary>
        /// Two by-layer colors count as equal whatever their values. A by-layer color never equals
        /// an explicit one. Two explicit colors compare by exact ARGB value.
        /// </summary>
        internal static bool IsColorEqual(int color1, bool byLayer1, int color2, bool byLayer2)
        {
            if (byLayer1 && byLayer2) return true;
            if ((!byLayer1) && (!byLayer2) && color1 == color2) return true;
            return false;
        }
        // 2つの色の中間の色を返す
        public static int MixedColor(int color1, int color2)
        {
            // Integer division truncates each channel; for example, red 255 and red 0 mix to 127.
            int a = (color1.A() + color2.A()) / 2;
            int r = (color1.R() + color2.R()) / 2;
            int g = (color1.G() + color2.G()) / 2;
            int b = (color1.B() + color2.B()) / 2;
            return Argb(a, r, g, b);
        }

        /// <summary>
        /// 背景色と文字・図形色に応じて、
        /// 文字・図形色を反転する
        /// </summary>
        /// <param name="col">文字・図形色</param>
        /// <param name="bg">背景色</param>
        /// <returns></returns>
        static internal int InvertColorByBG(int col, int bg)
        {
            // Only an opaque black background, exactly 0xff000000, triggers the swap. Any other
            // background returns col unchanged.
            if (bg == Black)
            {
                // 文字・図形の色が白に変換されて地の色に近づいて見えなくなってしまうのを防ぐ
                if ((col & 0xFFFFFF) == 0)
                {
                    // Only the RGB bits are compared, so alpha is kept. Pure black becomes white,
                    // pure white becomes black, and every other color passes through unchanged.
                    return Argb(col.A(), 0xFF, 0xFF, 0xFF);
                }
                if ((col & 0xFFFFFF) == 0xFFFFFF)
                {
                    return Argb(col.A(), 0x0, 0x0, 0x0);
                }
            }
            return col;
        }
        static internal int InvertColorByBG(int col, DrawContext d)
        {
            return InvertColorByBG(col, d.BackgroundColor);
        }
        /// <summary>
        /// 背景色と文字・図形設定色に応じて、
        /// 文字・図形の表示色を調整する
        /// </summary>
        /// <param name="col">文字・図形色</param>
        /// <param name="d">描画コンテキスト</param>
        /// <returns></returns>
        static internal int ColorConvert(int col, DrawContext d)
        {
            // Transparent colors return first because ColorBlackAndWhite would otherwise replace
            // them with opaque Black or White.
            if (IsTransparent(col)) return col;
            if (d.DrawBlackAndWhite)
            {
                // In black-and-white output every color becomes black or white depending on its
                // luminance relative to the background.
                return ColorBlackAndWhite(col, d.BackgroundColor);
            }
            return InvertColorByBG(col, d);
        }
        // 中実図形用色変換(白黒印刷のとき黒を白に変換しない)
        internal static int ColorConvertSolid(int col, DrawContext d)
        {
            if (IsTransparent(col)) return col;
            if (d.DrawBlackAndWhite)
            {
                // Luminance ranges from 0 to 1785 (255 × 7), so dividing by 7 maps it to a 0..255
                // gray level, and the original alpha is kept. For example, pure red gives 510 / 7
                // = 72.
                var c = ColorLuminocity(col) / 7;
                return Argb(col.A(), c, c, c);
            }
            else
            {
                return InvertColorByBG(col, d);
            }
        }
        // グラデーション用色変換(白黒印刷のみするが、黒白反転は行わない)
        internal static int ColorConvertGradient(int col, DrawContext d)
        {
            if (IsTransparent(col)) return col;
            if (d.DrawBlackAndWhite)
            {
                // Uses the same grayscale mapping as ColorConvertSolid. The other branch returns
                // col without passing it through InvertColorByBG.
                var c = ColorLuminocity(col) / 7;
                return Argb(col.A(), c, c, c);
            }
            else
            {
                return col;
            }
        }
        /// <summary>
        /// 2色のうちどちらか暗い方に設定する
        /// </summary>
        /// <param name="col"></param>
        /// <returns>暗色</returns>
        private static int ColorBlackAndWhite(int col, int bg)
        {
            // Returns Black when the background is brighter than the color, White when it is
            // darker, and col itself when both luminances are equal. For example, on a white
            // background (1785) every non-white color becomes Black.
            int bgl = ColorLuminocity(bg);
            int cl = ColorLuminocity(col);
            if (bgl > cl)
            {
                return Black;
            }
            if (bgl < cl)
            {
                return White;
            }
            return col;
        }
        /// <summary>
        /// 色の輝度を求める
        /// 単純にR,G,Bの値を足したのでは、計算が速い代りに
        /// 精度が低い
        /// </summary>
        /// <param name="c"></param>
        /// <returns>輝度</returns>
        private static int ColorLuminocity(int c)
        {
            // Weights red by 2, green by 4 and blue by 1, giving a range of 0..1785. Alpha is
            // ignored.
            return (c.R() * 2) + (c.G() * 4) + c.B();
        }

        public static System.Windows.Media.Color ToWpfColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        public static System.Drawing.Color ToWinFormsColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static void RGBtoHSV(float r, float g, float b, out float h, out float s, out float v)
        {
            // Inputs are expected in 0..1. Hue is computed in sextants and then divided by 6, so
            // all three outputs are also in 0..1. A gray (max == min) yields h = 0 and s = 0, and
            // black (max 0) skips the division by max.
            float min = Math.Min(Math.Min(r, g), b);
            float max = Math.Max(Math.Max(r, g), b);
            h = max - min;
            if (0 < h)
            {
                if (max == r)
                {
                    h = (g - b) / h;
                    // A red-dominant hue with blue above green gives a negative value, which is
                    // wrapped by adding 6. For example, r 1, g 0, b 0.5 gives -0.5 + 6 = 5.5, so h
                    // = 5.5 / 6 ≈ 0.917.
                    if (h < 0) { h += 6; }
                }
                else if (max == g)
                {
                    h = 2 + (b - r) / h;
                }
                else
                {
                    h = 4 + (r - g) / h;
                }
            }
            h /= 6;
            s = max - min;
            if (0 < max) { s /= max; }
            v = max;
        }

        public static void HSVtoRGB(float h, float s, float v, out float r, out float g, out float b)
        {
            r = v;
            g = v;
            b = v;
            // When s is 0 the result is the gray (v, v, v) and h is ignored.
            if (0 < s)
            {
                h *= 6;
                int i = (int)h;
                float f = h - i;
                // i is the sextant index (0..5) and f is the fraction within it. An input of h = 1
                // gives i = 6, which falls to default and is handled as sextant 0 with f = 0, the
                // same as h = 0.
                switch (i)
                {
                    default:
                    case 0:
                        g *= 1 - s * (1 - f);
                        b *= 1 - s;
                        break;
                    case 1:
                        r *= 1 - s * f;
                        b *= 1 - s;
                        break;
                    case 2:
                        r *= 1 - s;
                        b *= 1 - s * (1 - f);
                        break;
                    case 3:
                        r *= 1 - s;
                        g *= 1 - s * f;
                        break;
                    case 4:
                        r *= 1 - s * (1 - f);
                        g *= 1 - s;
                        break;
                    case 5:
                        g *= 1 - s;
                        b *= 1 - s * f;
                        break;
                }
            }
        }

        /// <summary>
        /// System.Drawing.ColorをHTMLに変換
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>

        public static string ColorToHtml(int color)
        {
            // The color is built by Color.FromArgb, so ColorTranslator.ToHtml emits #RRGGBB and
            // the alpha channel is not included.
            return System.Drawing.ColorTranslator.ToHtml(color.ToFormsColor());
        }
        /// <summary>
        /// HTMLをsystem.Drawing.Color
        /// </summary>
        /// <param name="htmlColor"></param>
        /// <returns></returns>
        public static int HtmlToColor(string htmlColor)
        {
            // The input is lower-cased and trimmed, so the prefix tests and hex parsing ignore
            // case. The form is chosen by prefix: rgb(...), then #hex, and otherwise a color name
            // read by ColorTranslator.FromHtml.
            htmlColor = htmlColor.ToLower().Trim();
            System.Drawing.Color color;
            try
            {
                if (htmlColor.StartsWith("rgb"))
                {
                    color = ArgbToColor(htmlColor);
                }
                else if (htmlColor.StartsWith("#"))
                {
                    color = HexToColor(htmlColor);
                }
                else
                {
                    color = System.Drawing.ColorTranslator.FromHtml(htmlColor);
                }
            }
            catch
            {
                // Any parse failure, such as a bad number or too few rgb components, yields opaque
                // black. An unrecognised length or missing parentheses returns Color.Empty without
                // throwing, and its ToArgb is 0, which is fully transparent.
                color = System.Drawing.Color.Black;
            }
            return color.ToArgb();
        }
        private static System.Drawing.Color HexToColor(string htmlLowerCase)
        {
            int length = htmlLowerCase.Length;
            // 3桁+#
            if (length == 4)
            {
                // Each single hex digit d expands to d × 17; for example, #f80 gives 255, 136, 0.
                // Alpha defaults to opaque.
                int r = System.Convert.ToInt32(htmlLowerCase.Substring(1, 1), 16);
                int g = System.Convert.ToInt32(htmlLowerCase.Substring(2, 1), 16);
                int b = System.Convert.ToInt32(htmlLowerCase.Substring(3, 1), 16);
                return System.Drawing.Color.FromArgb(r + (r * 16), g + (g * 16), b + (b * 16));
            }
            // 4桁+#
            if (length == 5)
            {
                int r = System.Convert.ToInt32(htmlLowerCase.Substring(1, 1), 16);
                int g = System.Convert.ToInt32(htmlLowerCase.Substring(2, 1), 16);
                int b = System.Convert.ToInt32(htmlLowerCase.Substring(3, 1), 16);
                // In the four- and eight-digit forms the alpha digits come last, as #rgba and
                // #rrggbbaa.
                int a = System.Convert.ToInt32(htmlLowerCase.Substring(4, 1), 16);
                return System.Drawing.Color.FromArgb(a + (a * 16), r + (r * 16), g + (g * 16), b + (b * 16));
            }
            // 6桁+#
            if (length == 7)
            {
                int r = System.Convert.ToInt32(htmlLowerCase.Substring(1, 2), 16);
                int g = System.Convert.ToInt32(htmlLowerCase.Substring(3, 2), 16);
                int b = System.Convert.ToInt32(htmlLowerCase.Substring(5, 2), 16);
                return System.Drawing.Color.FromArgb(r, g, b);
            }
            // 8桁+#
            if (length == 9)
            {
                int r = System.Convert.ToInt32(htmlLowerCase.Substring(1, 2), 16);
                int g = System.Convert.ToInt32(htmlLowerCase.Substring(3, 2), 16);
                int b = System.Convert.ToInt32(htmlLowerCase.Substring(5, 2), 16);
                int a = System.Convert.ToInt32(htmlLowerCase.Substring(7, 2), 16);
                return System.Drawing.Color.FromArgb(a, r, g, b);
            }
            return System.Drawing.Color.Empty;
        }
        private static System.Drawing.Color ArgbToColor(String htmlLowerCase)
        {
            // rgb(r,g,b)　 or rgb(r,g,b,a)
            int iStart = htmlLowerCase.IndexOf('(');
            int iEnd = htmlLowerCase.IndexOf(')');
            if ((iStart < 0) || (iEnd < 0)) return System.Drawing.Color.Empty;
            // The components between the first '(' and the first ')' are split on commas.
            // int.Parse accepts surrounding spaces, so rgb(10, 20, 30) parses.
            var p = htmlLowerCase.Substring(iStart + 1, iEnd - iStart - 1).Split(',');
            var r = int.Parse(p[0]);
            var g = int.Parse(p[1]);
            var b = int.Parse(p[2]);
            if (p.Length == 3) return System.Drawing.Color.FromArgb(r, g, b);
            if (p.Length == 4)
            {
                // The fourth component is an opacity fraction; for example, 0.5 gives (int)127.5 =
                // 127. A value above 1 gives an alpha above 255, which FromArgb rejects and
                // HtmlToColor turns into black.
                var alpha = float.Parse(p[3]);
                return System.Drawing.Color.FromArgb((int)(alpha * 255), r, g, b);
            }
            return System.Drawing.Color.Empty;
        }
    }
}
