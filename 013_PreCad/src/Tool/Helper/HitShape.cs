/*
 * Pairs a hit shape and its layer with a point; the search code uses the point for the shape's
 * extent center. The second constructor has no point, so it stores a default CadPoint.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;

namespace PreCad.Tool.Helper
{
    /// <summary>
    /// 図形と当たり位置の組
    /// </summary>
    public class HitShape
    {
        public ShapePosition Hit { get; }
        public CadPoint P { get; }
        public CadShape Shape { get => Hit.Shape; }

        public HitShape(ShapePosition hit, CadPoint p)
        {
            this.Hit = hit;
            this.P = p;
        }
        public HitShape(CadShape shape, CadLayer layer)
        {
            this.Hit = new ShapePosition(shape, layer);
            this.P = new CadMath2D.CadPoint();
        }

        public override string ToString()
        {
            return $"{Hit}, {P}";
        }
    }
}
