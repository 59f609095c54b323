/*
 * A copy handler receives the shapes to copy, grouped by layer, together with their bounding
 * rectangle.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.ViewModel;
using System.Collections.Generic;

namespace PreCad.CopyPaste
{
    interface ICopyer: ICopyPaste
    {
        public void Copy(DrawController dc, Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds);
    }


}
