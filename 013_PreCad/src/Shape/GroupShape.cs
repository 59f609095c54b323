using System.Collections.Generic;
using System.Drawing;
using CadMath2D;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Snap;

namespace PreCad.Shape
{
    /// <summary>
    /// A group of shapes handled as one. The group owns its members: Shapes and GetShapes give the
    /// members themselves, so changing them changes the group, while Clone copies every member.
    /// </summary>
    public class GroupShape : CadShape, IComposedShape
    {
        private readonly CadShapeArray mShapes = new();

        ///<inheritdoc/>
        public override string Name => "Group";
        ///<inheritdoc/>
        public override string ShortName => "G";

        /// <summary>
        /// The members in drawing order.
        /// </summary>
        public IReadOnlyList<CadShape> Shapes => mShapes;

        /// <summary>
        /// Adds a member at the end (drawn last).
        /// </summary>
        public void Add(CadShape shape)
        {
            mShapes.Add(shape);
            Invalidate();
        }

        /// <summary>
        /// The members; the same list as Shapes whatever the context.
        /// </summary>
        public IReadOnlyList<CadShape> GetShapes(DrawContext d)
        {
            return mShapes;
        }

        public override string ToString()
        {
            return $"Group({mShapes.Count})";
        }

        ///<inheritdoc/>
        public override CadShape Create()
        {
            return new GroupShape();
        }

        ///<inheritdoc/>
        public override CadShape Clone()
        {
            var g = new GroupShape();
            foreach (var s in mShapes)
            {
                g.mShapes.Add(s.Clone());
            }
            return g;
        }

        /// <summary>
        /// The first member that knows the attribute answers.
        /// </summary>
        public override object? GetAttribute(int id)
        {
            foreach (var s in mShapes)
            {
                var a = s.GetAttribute(id);
                if (a != null)
                {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// The attribute is set on every member that takes it; the last result is returned, or
        /// null when no member took it.
        /// </summary>
        public override object? SetAttribute(int id, object attr)
        {
            object? ret = null;
            foreach (var s in mShapes)
            {
                var a = s.SetAttribute(id, attr);
                if (a != null)
                {
                    ret = a;
                }
            }
            Invalidate();
            return ret;
        }

        ///<inheritdoc/>
        public override void Invalidate()
        {
            base.Invalidate();
            foreach (var s in mShapes)
            {
                s.Invalidate();
            }
        }

        ///<inheritdoc/>
        public override bool IsValid(DrawContext d)
        {
            foreach (var s in mShapes)
            {
                if (s.IsValid(d))
                {
                    return true;
                }
            }
            return false;
        }

        ///<inheritdoc/>
        public override void OnDraw(Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d))
            {
                return;
            }
            foreach (var s in mShapes)
            {
                s.OnDraw(g, d);
            }
        }

        ///<inheritdoc/>
        protected override CadRect GetExtent(DrawContext d)
        {
            return mShapes.GetExtent(d);
        }

        ///<inheritdoc/>
        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            return mShapes.GetExtentWithExtra(d);
        }

        /// <summary>
        /// Passes a copy of the whole group when groups are allowed, otherwise the members split by
        /// the same flags.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWGROUP))
            {
                shapes.Add(Clone());
                return 1;
            }
            int n = 0;
            foreach (var s in mShapes)
            {
                n += s.GetShapeSegment(d, shapes, flag);
            }
            return n;
        }

        ///<inheritdoc/>
        internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
        {
            foreach (var s in mShapes)
            {
                var sp = s.GetSurfacePoint(d, p, radius);
                if (sp != null)
                {
                    return sp;
                }
            }
            return null;
        }

        ///<inheritdoc/>
        protected override IReadOnlyList<SnapPoint> GetSnapPointArray(DrawContext d)
        {
            var list = new List<SnapPoint>();
            foreach (var s in mShapes)
            {
                list.AddRange(s.GetCachedSnapPoints(d));
            }
            return list;
        }

        /// <summary>
        /// Lengths and areas of the members added up; other measures are not defined.
        /// </summary>
        public override double Measure(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.Length:
                case MeasureType.Area:
                    double sum = 0;
                    foreach (var s in mShapes)
                    {
                        sum += s.Measure(measureType);
                    }
                    return sum;
                default:
                    return base.Measure(measureType);
            }
        }

        ///<inheritdoc/>
        public override void Transform(TransformMatrix m)
        {
            foreach (var s in mShapes)
            {
                s.Transform(m);
            }
            Invalidate();
        }

        ///<inheritdoc/>
        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            foreach (var s in mShapes)
            {
                s.TransformWithParameter(m, withLine);
            }
            Invalidate();
        }

        ///<inheritdoc/>
        public override void Offset(CadPoint dp)
        {
            foreach (var s in mShapes)
            {
                s.Offset(dp);
            }
            Invalidate();
        }

        ///<inheritdoc/>
        public override void Scale(CadPoint p0, double mx, double my)
        {
            foreach (var s in mShapes)
            {
                s.Scale(p0, mx, my);
            }
            Invalidate();
        }

        ///<inheritdoc/>
        public override void Rotate(CadPoint p0, double rad)
        {
            foreach (var s in mShapes)
            {
                s.Rotate(p0, rad);
            }
            Invalidate();
        }

        /// <summary>
        /// The members are written in a body of their own; each writes its styles through the
        /// context as it would outside a group.
        /// </summary>
        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            mShapes.Write(w, SerializeName, ctx);
        }

        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            mShapes.Read(r, ctx);
            Invalidate();
        }
    }
}
