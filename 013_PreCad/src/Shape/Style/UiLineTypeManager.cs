/*
 * Builds, on first read, two cached line type lists. One, for general UI, holds the catalog
 * followed by the construction and by-layer types; the other, for layers, holds the catalog alone.
 */
using CadMath2D;
using PreCad.Properties;

using System.Collections.Generic;

namespace PreCad.Shape.Style
{
    static internal class UiLineTypeManager
    {
        public static List<LineType> LineTypeListForUI
        {
            get
            {
                if (_lineTypeListForUI == null)
                {
                    _lineTypeListForUI = [];
                    // AddRange copies the catalog's entries at first read, so later changes to
                    // LineTypeManager.LineTypeList do not reach this cached list.
                    _lineTypeListForUI.AddRange(LineTypeManager.LineTypeList);
                    _lineTypeListForUI.Add(LineTypeManager.ConstructionLineType);
                    _lineTypeListForUI.Add(LineTypeManager.ByLayerLineType);
                }

                return _lineTypeListForUI;
            }
        }


        static List<LineType>? _lineTypeListForLayer;
        public static List<LineType> LineTypeListForLayer
        {
            get
            {
                if (_lineTypeListForLayer == null)
                {
                    _lineTypeListForLayer = [];
                    _lineTypeListForLayer.AddRange(LineTypeManager.LineTypeList);
                }
                return _lineTypeListForLayer;
            }
        }
        
        static List<LineType>? _lineTypeListForUI;
    }
}
