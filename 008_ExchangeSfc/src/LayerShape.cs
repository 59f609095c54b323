/*
 * Pairs a converted CadShape with the numeric layer id it belongs to.
 */
using PreCad.Shape;

namespace ExchangeSfc;
internal class LayerShape
{
    public int Layer;
    public CadShape Shape;
    public LayerShape(int layer, CadShape shape)
    {
        Layer = layer;
        Shape = shape;
    }
}
