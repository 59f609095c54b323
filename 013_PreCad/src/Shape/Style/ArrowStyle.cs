using System.Drawing;
using System.Drawing.Drawing2D;
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style.Arrow;
using PreCad.Utility;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 矢印のスタイル。The arrow is drawn at a tip point, pointing in the direction given in
    /// radians; Size is its length in paper millimetres.
    /// </summary>
    public class ArrowStyle : ShapeStyle
    {
        public ArrowStyle(ArrowType arrowType, float size)
        {
            ArrowType = arrowType;
            Size = size;
        }

        public ArrowType ArrowType { get; set; }

        public float Size { get; set; }

        /// <summary>
        /// No arrow, as lines are created. A new instance each time, so no caller can change it
        /// for the others.
        /// </summary>
        public static ArrowStyle DefaultArrow => new ArrowStyle(ArrowType.None, 3);

        /// <summary>
        /// The baseline that Write(w, tag) compares against.
        /// </summary>
        internal static readonly ArrowStyle DefaultStyle = DefaultArrow;

        /// <summary>
        /// A source that is not an ArrowStyle is logged and ignored.
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            if (src is ArrowStyle s)
            {
                ArrowType = s.ArrowType;
                Size = s.Size;
            }
            else
            {
                DebugLog.Log(this, "Set() : src is not ArrowStyle");
            }
        }

        /// <summary>
        /// Scales the size by the length of a 45-degree unit vector mapped through the linear part
        /// of the matrix, as LineStyle does for its width.
        /// </summary>
        public void TransformWithParameter(TransformMatrix m)
        {
            var v = m.ToMatrix2D() * CadPoint.Pole(Math.PI / 4.0);
            Size = (float)(Size * v.Hypot());
        }

        /// <summary>
        /// Draws the arrow with the context's pen, which the line drawn before it has set up; the
        /// head is always drawn solid, even on a dashed line.
        /// </summary>
        public void DrawArrow(Graphics g, DrawContext d, CadPoint p, double rad)
        {
            if (ArrowType == ArrowType.None)
            {
                return;
            }
            var state = g.Save();
            try
            {
                var cp = DrawContext.PaperToCanvas(p);
                g.TranslateTransform(cp.X, cp.Y);
                g.RotateTransform(DrawContext.PaperToCanvasAngle(CadMath.RadToDeg(rad)));
                using var pen = (Pen)d.Pen.Clone();
                pen.DashStyle = DashStyle.Solid;
                GetDrawer().Draw(g, pen, Size, ColorHelper.ToFormsColor(d.PaperColor));
            }
            finally
            {
                g.Restore(state);
            }
        }

        public CadRect GetExtent(CadPoint p, double rad)
        {
            return GetDrawer().GetExtent(p, Size, rad);
        }

        /// <summary>
        /// Adds the arrow as shapes drawn with the line style ls and returns how many were added.
        /// </summary>
        public int GetShapeSegment(DrawContext d, CadPoint p, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag)
        {
            return GetDrawer().GetShapeSegment(d, p, Size, rad, ls, shapes, flag);
        }

        private ArrowDrawer GetDrawer()
        {
            return ArrowType switch
            {
                ArrowType.OpenArrow => OpenArrowDrawer,
                ArrowType.UnfilledArrow => UnfilledArrowDrawer,
                ArrowType.FilledArrow => FilledArrowDrawer,
                ArrowType.Circle => CircleDrawer,
                ArrowType.FilledCircle => FilledCircleDrawer,
                ArrowType.Box => BoxDrawer,
                ArrowType.FilledBox => FilledBoxDrawer,
                ArrowType.Slash => SlashDrawer,
                ArrowType.Integral => IntegralDrawer,
                _ => NoneDrawer,
            };
        }

        //-------------------------
        internal override void Write(ParSerializeWriter w, string tag) => Write(w, tag, DefaultStyle);

        /// <summary>
        /// Writes only the values that differ from lastStyle, and nothing (returning false) when the
        /// two are equal.
        /// </summary>
        internal bool Write(ParSerializeWriter w, string tag, ArrowStyle lastStyle)
        {
            if (Equals(lastStyle))
            {
                return false;
            }
            w.WriteBody(tag, pw =>
            {
                pw.WriteInt("t", (int)ArrowType, (int)lastStyle.ArrowType);
                pw.WriteFloat("s", Size, lastStyle.Size);
            }, false, false);
            return true;
        }

        internal override void Read(ParSerializeReader r)
        {
            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "t":
                    case "type":
                        // An unknown type number falls back to no arrow.
                        ArrowType = (ArrowType)r.ReadEnum<ArrowType>((int)ArrowType.None);
                        break;
                    case "s":
                    case "size":
                        Size = r.ReadFloat();
                        break;
                    default:
                        return false;
                }
                return true;
            });
        }

        public override bool Equals(object? obj)
        {
            return obj is ArrowStyle a && ArrowType == a.ArrowType && Size == a.Size;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ArrowType, Size);
        }

        //-------------------------
        private static readonly ArrowDrawer NoneDrawer = new NoneArrowDrawer();
        private static readonly ArrowDrawer OpenArrowDrawer = new SimpleArrowDrawer(SimpleArrowDrawer.Style.Open);
        private static readonly ArrowDrawer UnfilledArrowDrawer = new SimpleArrowDrawer(SimpleArrowDrawer.Style.Unfilled);
        private static readonly ArrowDrawer FilledArrowDrawer = new SimpleArrowDrawer(SimpleArrowDrawer.Style.Filled);
        private static readonly ArrowDrawer CircleDrawer = new CircleArrowDrawer(CircleArrowDrawer.Style.Unfilled);
        private static readonly ArrowDrawer FilledCircleDrawer = new CircleArrowDrawer(CircleArrowDrawer.Style.Filled);
        private static readonly ArrowDrawer BoxDrawer = new BoxArrowDrawer(BoxArrowDrawer.Style.Unfilled);
        private static readonly ArrowDrawer FilledBoxDrawer = new BoxArrowDrawer(BoxArrowDrawer.Style.Filled);
        private static readonly ArrowDrawer SlashDrawer = new SlashArrowDrawer();
        private static readonly ArrowDrawer IntegralDrawer = new IntegralArrowDrawer();
    }
}
