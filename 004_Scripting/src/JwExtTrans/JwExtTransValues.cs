using PreCad.Shape.Style;
using PreCad.Utility;

namespace Scripting.JwExtTrans
{
    // 外部トランスレータ拡張用
    //  Windows-12月号・４ページの記事（WindowsでのAutoCAD VBA入門回より）
    //  にでていたもの。
    //
    // 線種と線色
    //   Pen  線色 線色
    //     0   白   White
    //     1   水   Cyan
    //     2   黒   Black
    //     3   緑   Green
    //     4   黄   Yellow
    //     5   桃   Magenta
    //     6   青   Blue
    //     7   橙   Oenge
    //     8   紫   Purple
    //     9   灰   Garay
    //
    //  Style   線種 線種
    //   0    通常  CONTINUOUS
    //   1    細点線 DOT
    //   2    長い破線　DASHED
    //   3    短い破線　DASHED
    //   4    一点鎖線　CENTER
    //   5    二点鎖線　CENTER2
    //   6    一点鎖線　PHANTOM
    //   7    二点鎖線　PHANTOM2
    //   8    点線    DOT2

    //Win-12月号より

    internal static class JwExtTransValues
    {
        /// <summary>
        /// The four font tables are parallel and indexed by the same font number, so each must keep
        /// exactly ten entries in step with the others.
        /// </summary>
        public static float[] JwFontWidths = { 2, 2.5f, 3, 4, 5, 6, 7, 8, 9, 10 };
        public static float[] JwFontHeights = { 2, 2.5f, 3, 4, 5, 6, 7, 8, 9, 10 };
        public static float[] JwFontSpaces = { 0, 0, 0.5f, 0.5f, 0.5f, 0.5f, 1, 1, 1, 1 };
        public static int[] JwFontPens = { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 };

        public static string JwFontName = "ＭＳ ゴシック";
        public static int JwFontSel = 2;
        public static int JwLineColor = 2; // 2:黒色
        public static int JwLineType = 1; // 1:細点線

        /// <summary>
        /// JW-UNDERのカラー設定からPreCadのカラー設定を返します
        /// </summary>
        /// <param name="jwwPen"></param>
        /// <returns></returns>
        public static int ConvertColor(int jwwPen)
        {
            // Pens 1 to 9 map to entries 0 to 8; pen 0 and any out-of-range pen fall back to entry
            // 0, the same colour as pen 1.
            if (jwwPen >= 1 && jwwPen <= 9)
            {
                return JwwToPreLineColors[jwwPen - 1];
            }
            return JwwToPreLineColors[0];
        }

        /// <summary>
        /// Indexed by the line-type number 0 to 8, so the nine entries must stay in that order;
        /// pairs such as 2 and 3 share one PreCad type.
        /// </summary>
        public static LineType[] JwwToPreLineTypes =
        {
            LineTypeManager.LineTypeSolid,
            LineTypeManager.LineTypeDot,
            LineTypeManager.LineTypeDashSpaced,
            LineTypeManager.LineTypeDashSpaced,
            LineTypeManager.LineTypeCenter,
            LineTypeManager.LineTypeCenter,
            LineTypeManager.LineTypePhantom,
            LineTypeManager.LineTypePhantom,
            LineTypeManager.LineTypeDot
        };

        /// <summary>
        /// Nine entries for pens 1 to 9, offset by one; for example pen 2 reads index 1, the value
        /// given by 0xff000000.
        /// </summary>
        public static int[] JwwToPreLineColors =
        {
            ColorHelper.Rgb(0, 192, 192),
            unchecked ((int)0xff000000),
            ColorHelper.Rgb(0, 192, 0),
            ColorHelper.Rgb(192, 192, 0),
            ColorHelper.Rgb(192, 0, 192),
            ColorHelper.Rgb(0, 0, 255),
            ColorHelper.Rgb(0, 128, 128),
            ColorHelper.Rgb(255, 0, 128),
            ColorHelper.Rgb(255, 128, 255)
        };
    }
}
