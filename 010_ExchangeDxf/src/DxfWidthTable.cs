/*
 * Converts between DXF line-weight codes in hundredths of a millimetre and line widths, with
 * unknown codes falling back to the default width.
 */
using System;
using System.Linq;

namespace ExchangeDxf
{
    internal static class DxfWidthTable
    {
        private static int[] mDxfLineWidthTable =
        {
            0, 5, 9, 13, 15, 18, 20, 25, 30, 35, 40, 50, 53, 60, 70, 80, 90, 100, 106, 120, 140, 158, 200, 211
        };

        public static float DxfDefaultLineWidth = 0.25f;

        public static float CodeToLineWidth(int c)
        {
            // The table value equal to c is found, or -1 if none, so 25 gives 0.25f and 27 gives
            // the default.
            var code = mDxfLineWidthTable.FirstOrDefault(x => x == c, -1);

            if (code == -1)
            {
                return DxfDefaultLineWidth;
            }

            return code / 100f;
        }

        /// <summary>
        /// The nearest code by absolute difference is returned, for example 0.27 gives 25; strict
        /// comparison keeps the earlier entry on ties, and NaN returns -3.
        /// </summary>
        public static int GetNearWidthCode(float w)
        {
            int ret = -3;
            float diff = float.MaxValue;

            foreach (var i in mDxfLineWidthTable)
            {
                var d = Math.Abs(w - (i / 100f));

                if (d < diff)
                {
                    diff = d;
                    ret = i;
                }
            }

            return ret;
        }
    }
}
