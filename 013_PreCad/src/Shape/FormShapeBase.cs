using System.Collections.Generic;
using System.Drawing;
using CadMath2D;

namespace PreCad.Shape
{
    /// <summary>
    /// A shape drawn as a set of simple shapes (lines, arcs, texts ...) that the subclass builds
    /// from its own parameters in CreateShapes. Drawing, extent, validity, segmenting and surface
    /// points all go through those shapes, which are built anew each time, because they depend on
    /// the drawing context (units, text sizes).
    /// </summary>
    public abstract class FormShapeBase : CadShape
    {
        /// <summary>
        /// Builds the shapes that make up this shape.
        /// </summary>
        protected abstract CadShapeArray CreateShapes(DrawContext d);

        /// <inheritdoc />
        public override bool IsValid(DrawContext d)
        {
            var shapes = CreateShapes(d);
            foreach (var s in shapes)
            {
                if (s.IsValid(d))
                {
                    return true;
                }
            }
            return false;
        }

        /// <inheritdoc />
        protected override CadRect GetExtent(DrawContext d)
        {
            return CreateShapes(d).GetExtent(d);
        }

        /// <inheritdoc />
        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            return CreateShapes(d).GetExtentWithExtra(d);
        }

        /// <inheritdoc />
        public override void OnDraw(Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d))
            {
                return;
            }
            foreach (var s in CreateShapes(d))
            {
                s.OnDraw(g, d);
            }
        }

        /// <summary>
        /// Splits the shape into its parts, each split further by the same flags.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            int n = 0;
            foreach (var s in CreateShapes(d))
            {
                n += s.GetShapeSegment(d, shapes, flag);
            }
            return n;
        }

        /// <summary>
        /// The surface point of the first part that has one within radius.
        /// </summary>
        internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
        {
            foreach (var s in CreateShapes(d))
            {
                var sp = s.GetSurfacePoint(d, p, radius);
                if (sp != null)
                {
                    return sp;
                }
            }
            return null;
        }
    }
}
