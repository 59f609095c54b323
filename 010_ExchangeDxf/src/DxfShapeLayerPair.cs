/*
 * Pairs a shape of any type with its DXF layer and an integer flag, and wraps a CadLayer together
 * with a line type name.
 */
using PreCad.Document;

namespace ExchangeDxf
{
    internal class DxfShapeLayerPair
    {
        public object Shape;
        public DxfLayer Layer;
        public int Flag;

        public DxfShapeLayerPair(object shape, DxfLayer layer, int flag)
        {
            Shape = shape;
            Layer = layer;
            Flag = flag;
        }
    }

    internal class DxfLayer
    {
        public readonly string LType;
        public readonly CadLayer Layer;

        /// <summary>
        /// Name and Color read the wrapped CadLayer on each access rather than being copied.
        /// </summary>
        public string Name => Layer.Name;

        public int Color => Layer.Color;

        public DxfLayer(CadLayer layer, string lType)
        {
            LType = lType;
            Layer = layer;
        }
    }
}
