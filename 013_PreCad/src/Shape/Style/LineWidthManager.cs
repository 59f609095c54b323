/*
 * Supplies the fixed set of line widths and, on first read, builds a cached list of CadLineWidth
 * entries from them for the UI; later reads return that same list instance.
 */
using PreCad.ViewModel;
using System.Collections.Generic;
using PreCad.Utility;
using PreCad.Properties;

namespace PreCad.Shape.Style
{
    public class LineWidthManager
    {
        public static float[] LineWidthArray { get; } = [0f, 0.13f, 0.18f, 0.25f, 0.35f, 0.5f, 0.7f, 1f, 2f];
        public static List<CadLineWidth> LineWidthListForUI
        {
            get
            {
                if (_lineWidthList == null)
                {
                    _lineWidthList = [];
                    foreach (var item in LineWidthArray)
                    {
                        _lineWidthList.Add(new CadLineWidth(item, 0));
                    }
                    // One extra entry, built with 0 and 1, follows the widths from the array.
                    _lineWidthList.Add(new CadLineWidth(0, 1));
                }
                return _lineWidthList;
            }
        }

        private static List<CadLineWidth>? _lineWidthList = null;
    }
}
