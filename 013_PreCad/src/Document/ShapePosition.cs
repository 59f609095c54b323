/*
 * Pairs a shape with the layer it sits on. Equality and hashing use both parts, so instances can
 * key sets and dictionaries. Copy keeps the layer while replacing the shape.
 */
using CadMath2D;
using PreCad.Shape;

namespace PreCad.Document;

public class ShapePosition
{
    public readonly CadShape Shape;
    public readonly CadLayer Layer;

    public ShapePosition(CadShape shape, CadLayer layer)
    {
        Shape = shape;
        Layer = layer;
    }

    public ShapePosition Copy(CadShape shape) => new ShapePosition(shape, Layer);

    public override bool Equals(object? obj)
    {
        return obj is ShapePosition position &&
               EqualityComparer<CadShape>.Default.Equals(Shape, position.Shape) &&
               EqualityComparer<CadLayer>.Default.Equals(Layer, position.Layer);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Shape, Layer);
    }

    public override string ToString()
    {
        return "shape=" + Shape.Name + ", layer=" + Layer.Name;
    }
}
