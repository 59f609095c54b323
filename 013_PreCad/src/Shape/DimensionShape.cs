/*
 * Models a linear dimension between two points, P0 and P1, on the dimension line. Each measured
 * point lies a signed distance, ExtensionLine0 or ExtensionLine1, along the unit vector Direction
 * from its end of the line. CreateOutline turns this state into ten points plus a text point, and
 * handles, snap points and the drawn lines all read from that outline. Transform, Offset, Rotate
 * and SetHandle call Invalidate before they change coordinates. Style distances live in the
 * DimensionStyle, which TransformWithParameter rescales along with the geometry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CadMath2D;

using PreCad.Shape.Style;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Snap;


namespace PreCad.Shape
{
    public class DimensionShape : DimensionShapeBase
    {
        public CadPoint P0 { get; set; } = new CadPoint();
        public CadPoint P1 { get; set; } = new CadPoint();
        /// <summary>
        /// The extension lines run along this vector. Both extension lengths are signed multiples
        /// of it, so a negative length puts the measured point on the opposite side of the
        /// dimension line.
        /// </summary>
        public CadPoint Direction { get; set; } = new CadPoint(0, 1);
        public double ExtensionLine0 { get; set; }
        public double ExtensionLine1 { get; set; }


        public override  string  Name { get => "Dimension"; }
        public override  string  ShortName { get => "Dim"; }

        /// <summary>
        /// This is created as a DimensionStyle and has no setter, so GetDimensionStyle and the
        /// other casts in this class always succeed.
        /// </summary>
        public override DimensionStyleBase DimensionStyle { get; } = new DimensionStyle();

        /// <summary>
        /// The getter returns the style's own object. The setter copies values into that object and
        /// never replaces it.
        /// </summary>
        public ArrowStyle StartArrowStyle
        {
            get => GetDimensionStyle().StartArrowStyle;

            set => GetDimensionStyle().StartArrowStyle.Set(value);
        }

        public ArrowStyle EndArrowStyle
        {
            get => GetDimensionStyle().EndArrowStyle;
            set => GetDimensionStyle().EndArrowStyle.Set(value);
        }

        public DimensionStyle GetDimensionStyle() => (DimensionStyle)DimensionStyle;

        /// <summary>
        /// The id is looked up in the dimension style first, and the base lookup is used only when
        /// that returns null.
        /// </summary>
        public override object GetAttribute(int id)
        {
            object? o = ShapeAttribute.GetAttribute(GetDimensionStyle(), id);
            if (o != null) { return o; }

            return base.GetAttribute(id);
        }

        public override object? SetAttribute(int id, object attr)
        {

            // A null value is rejected before any style sees it, so the shape is left unchanged.
            if (attr == null) { return null; }

            object? a = ShapeAttribute.SetAttribute(GetDimensionStyle(), id, attr);
            if (a != null) { return a; }

            return base.SetAttribute(id, attr);
        }

        /// <summary>
        /// Points are copied with Set into the new shape's own instances, and Copy fills in the
        /// base-class fields and styles.
        /// </summary>
        public override CadShape Clone()
        {
            DimensionShape newShape = new();

            newShape.P0.Set(P0);
            newShape.P1.Set(P1);
            newShape.Direction.Set(Direction);
            newShape.ExtensionLine0 = ExtensionLine0;
            newShape.ExtensionLine1 = ExtensionLine1;
            Copy(newShape);

            return newShape;
        }

        public override CadShape Create() { return new DimensionShape(); }

        internal override CadRect GetCachedExtentForSnap(DrawContext d)
        {
            // This works on a copy so the cached extent itself is not widened. The extension lines
            // stop ExtensionLineOffset short of the measured points, so those snap points can lie
            // outside the drawn extent.
            CadRect r = GetCachedExtent(d).Copy();
            foreach (SnapPoint p in GetCachedSnapPoints(d))
            {
                r.Spread(p.Point);
            }
            return r;
        }

        public override void Transform(TransformMatrix m)
        {
            Invalidate();
            P0.Set(m * P0);
            P1.Set(m * P1);

            // Direction is a vector, not a position, so it gets only the linear part of m with the
            // translation zeroed.
            CadPoint oldDir = Direction.Copy();
            TransformMatrix mr = new(m.A, m.B, m.C, m.D, 0, 0);
            Direction.Set(mr * Direction);

            // The extension lengths scale by how much m stretched Direction, and then Direction is
            // normalized again. For example, a uniform scale of 2 makes a unit Direction length 2,
            // so k = 2 and both lengths double. A zero-length Direction is neither normalized nor
            // used to scale the lengths.
            if (!CadMath.FloatEQ(oldDir.Hypot(), 0))
            {
                double k = Direction.Hypot() / oldDir.Hypot();
                ExtensionLine0 *= k;
                ExtensionLine1 *= k;
                Direction.Unit();
            }
        }

        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            Matrix2D m2 = new Matrix2D(m.A, m.B, m.C, m.D);

            (CadPoint textPoint, double textAngle) = ShapeHelper.GetDimensionPoint(P0, P1, TextPosition, DimensionStyle.TextOffset);
            // The text angle was read from the geometry before Transform runs further down.
            TextShape.TransformTextStyle(TextStyle, TextStyle.FontHeight, TextStyle.FontHeight, textAngle, m2);

            DimensionStyle dimensionStyle = (DimensionStyle)DimensionStyle;

            // Each style distance becomes a vector in the direction it is drawn: the offsets along
            // Direction, and the dimension-line extension along Direction turned a quarter turn.
            // That vector is transformed and its length is read back. Scaling x by 2 with
            // Direction (0,1) keeps an ExtensionLineOffset of 3 at 3 but doubles
            // DimensionLineExtension. This must run before Transform changes Direction.
            CadPoint extOffset = Direction * dimensionStyle.ExtensionLineOffset;
            CadPoint textPointOffset = Direction * dimensionStyle.TextOffset;
            CadPoint dimLineExtension0 = Direction.RotatePoint(Math.PI / 2f) * dimensionStyle.DimensionLineExtension;
            CadPoint extLine0Overshoot = Direction * dimensionStyle.ExtensionLineOvershoot;

            CadPoint extOffsetT = m2 * extOffset;
            CadPoint textPointOffsetT = m2 * textPointOffset;
            CadPoint dimLineExtension0T = m2 * dimLineExtension0;
            CadPoint extLine0OvershootT = m2 * extLine0Overshoot;

            // The results are narrowed to float and overwrite the style values in place.
            dimensionStyle.ExtensionLineOffset = (float)extOffsetT.Hypot();
            dimensionStyle.TextOffset = (float)textPointOffsetT.Hypot();
            dimensionStyle.DimensionLineExtension = (float)dimLineExtension0T.Hypot();
            dimensionStyle.ExtensionLineOvershoot = (float)extLine0OvershootT.Hypot();

            Transform(m);

            // Line, arrow and fill styles are rescaled only when withLine is set.
            if (withLine)
            {
                LineStyle.TransformWithParameter(m);
                StartArrowStyle.TransformWithParameter(m);
                EndArrowStyle.TransformWithParameter(m);
                FillStyle.TransformWithParameter(m);
            }
        }


        public override void Offset(CadPoint dp)
        {
            Invalidate();
            P0 += dp;
            P1 += dp;
        }

        public override void Rotate(CadPoint p0, double rad)
        {
            Invalidate();
            P0.Rotate(p0, rad);
            P1.Rotate(p0, rad);
            // Direction is a vector, so it turns by rad without the pivot p0.
            Direction.Rotate(rad);
        }

        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            // With SHAPESEGMENT_ALLOWDIMENSION the dimension stays whole: it is added as one clone
            // and counted as 1. Otherwise the base class handles it.
            if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWDIMENSION))
            {
                shapes.Add(Clone());
                return 1;
            }
            else
            {
                return base.GetShapeSegment(d, shapes, flag);
            }
        }

        /// <summary>
        /// Handles 0 and 1 are the measured points (outline points 4 and 7), handles 2 and 3 are
        /// the dimension-line ends (points 1 and 2), and handle 4 is the text point.
        /// </summary>
        protected override int NumHandle() { return 5; }

        /// <summary>
        /// Any index outside 1 to 4 falls to the default arm and gets handle 0's point.
        /// </summary>
        protected override CadPoint GetHandle(int i, DrawContext d)
        {
            Outline outline = CreateOutline();
            return i switch
            {
                2 => outline.Points[1],
                3 => outline.Points[2],
                4 => outline.TextPoint,
                1 => outline.Points[7],
                _ => outline.Points[4],
            };
        }


        protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
        {
            Invalidate();

            // The outline is built before anything changes, so cases 2 and 3 still see the old
            // measured points in Points[4] and Points[7].
            Outline outline = CreateOutline();

            switch (i)
            {
                // Moving a measured point slides P0 along the dimension line to where the line
                // through p parallel to Direction crosses it. The extension length becomes the
                // distance from there to p, negative when p lies against Direction.
                case 0:
                    P0 = CrossPointHelper.GetCrossPoint(P0, P1, p, p + Direction).P;
                    ExtensionLine0 = (p - P0).Hypot() * Math.Sign(CadPoint.Dot(Direction, p - P0));
                    break;

                case 1:
                    P1 = CrossPointHelper.GetCrossPoint(P0, P1, p, p + Direction).P;
                    ExtensionLine1 = (p - P1).Hypot() * Math.Sign(CadPoint.Dot(Direction, p - P1));
                    break;

                // Dragging the dimension line shifts P0 and P1 by p's offset along the extension
                // line through P0. Both extension lengths are then recomputed so the measured
                // points stay where they were.
                case 2:
                    {
                        CadPoint dp = CrossPointHelper.GetPerpPoint(P0, P0 + Direction, p).P - P0;
                        P0 += dp;
                        P1 += dp;
                        ExtensionLine0 = (outline.Points[4] - P0).Hypot() * Math.Sign(CadPoint.Dot(Direction, outline.Points[4] - P0));
                        ExtensionLine1 = (outline.Points[7] - P1).Hypot() * Math.Sign(CadPoint.Dot(Direction, outline.Points[7] - P1));
                    }
                    break;

                // This matches case 2 but projects onto the extension line through P1.
                case 3:
                    {
                        CadPoint dp = CrossPointHelper.GetPerpPoint(P1, P1 + Direction, p).P - P1;
                        P0 += dp;
                        P1 += dp;
                        ExtensionLine0 = (outline.Points[4] - P0).Hypot() * Math.Sign(CadPoint.Dot(Direction, outline.Points[4] - P0));
                        ExtensionLine1 = (outline.Points[7] - P1).Hypot() * Math.Sign(CadPoint.Dot(Direction, outline.Points[7] - P1));
                    }
                    break;

                // The text position becomes p's projection onto the P0–P1 line, as a fraction of
                // that line's length.
                case 4:
                    DimensionShapeHelper.SetDimensionTextPoint(this, P0, P1, p);
                    break;
            }

            return i;
        }

        /// <summary>
        /// The snap points are the two measured points and the two dimension-line ends. The text
        /// point is a handle but not a snap point.
        /// </summary>
        protected override SnapPoint[] GetSnapPointArray(DrawContext d)
        {
            Outline outline = CreateOutline();

            return new SnapPoint[]{
                new(outline.Points[4], SnapFlag.Vertex),
                new(outline.Points[7], SnapFlag.Vertex),
                new(outline.Points[1], SnapFlag.Vertex),
                new(outline.Points[2], SnapFlag.Vertex)
            };
        }


        /// <summary>
        /// Both short and long tag names are accepted, and false tells the caller the tag is not
        /// one of these. The points are assigned as the reader's new instances rather than copied
        /// into the existing ones.
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                case "p0":
                    P0 = r.ReadPoint();
                    return true;

                case "p1":
                    P1 = r.ReadPoint();
                    return true;

                case "d":
                case "direction":
                    Direction = r.ReadPoint();
                    return true;

                case "e0":
                case "extensionLine0":
                    ExtensionLine0 = r.ReadDouble();
                    return true;

                case "e1":
                case "extensionLine1":
                    ExtensionLine1 = r.ReadDouble();
                    return true;
            }
            return false;
        }


        internal override void WriteParams(ParSerializeWriter w)
        {
            w.WritePoint("p0", P0);
            w.WritePoint("p1", P1);
            w.WritePoint("d", Direction);
            w.WriteDouble("e0", ExtensionLine0);
            w.WriteDouble("e1", ExtensionLine1);
        }

        protected override CadShapeArray CreateShapes(DrawContext d)
        {
            DimensionStyle dims = GetDimensionStyle();

            CadShapeArray shapes = new();

            Outline outline = CreateOutline();

            TextShape textShape = CreateTextShape(d);
            shapes.Add(textShape);

            // The tolerance goes in after the main text because AddToleranceShape moves that same
            // text object, which is already in the list.
            AddToleranceShape(d, shapes, textShape);

            // The dimension line is three segments: the main one from point 1 to point 2, and
            // outer ones from 1 to 0 and from 2 to 3. The outer ones stay zero-length unless
            // CreateOutline extends them.
            LineShape arrow = new();
            arrow.LineStyle.Set(LineStyle);
            arrow.P0.Set(outline.Points[1]);
            arrow.P1.Set(outline.Points[2]);

            LineShape arrow0 = new();
            arrow0.LineStyle.Set(LineStyle);
            arrow0.P0.Set(outline.Points[1]);
            arrow0.P1.Set(outline.Points[0]);

            LineShape arrow1 = new();
            arrow1.LineStyle.Set(LineStyle);
            arrow1.P0.Set(outline.Points[2]);
            arrow1.P1.Set(outline.Points[3]);

            // Arrowheads go on the main segment when ArrowMode is Inner, or when it is Auto and
            // TextPosition is between 0 and 1. Otherwise each outer segment gets one at its inner
            // start. For example, Auto with TextPosition 1.3 puts them on 1→0 and 2→3.
            bool innerPoint = (TextPosition >= 0f) && (TextPosition <= 1.0);
            if ((dims.ArrowMode == DimensionArrowMode.Inner) || ((dims.ArrowMode == DimensionArrowMode.Auto) && innerPoint))
            {
                arrow.StartArrowStyle.Set(StartArrowStyle);
                arrow.EndArrowStyle.Set(EndArrowStyle);
            }
            else
            {
                arrow0.StartArrowStyle.Set(StartArrowStyle);
                arrow1.StartArrowStyle.Set(EndArrowStyle);
            }

            // Each segment is added only when IsValid accepts it for this context.
            if (arrow.IsValid(d)) { shapes.Add(arrow); }
            if (arrow0.IsValid(d)) { shapes.Add(arrow0); }
            if (arrow1.IsValid(d)) { shapes.Add(arrow1); }


            {
                // The extension lines run from point 5 to 6 and from point 8 to 9, that is, from
                // the gap near each measured point to the overshoot past the dimension line.
                LineShape l = new();
                l.LineStyle.Set(LineStyle);
                l.P0.Set(outline.Points[5]);
                l.P1.Set(outline.Points[6]);

                if (l.IsValid(d)) { shapes.Add(l); }
            }
            {
                LineShape l = new();
                l.LineStyle.Set(LineStyle);
                l.P0.Set(outline.Points[8]);
                l.P1.Set(outline.Points[9]);

                if (l.IsValid(d)) { shapes.Add(l); }
            }


            return shapes;
        }

        private TextShape CreateTextShape(DrawContext d)
        {
            TextShape shape = new()
            {
                Basis = ShapeBasis.BottomCenter
            };

            (CadPoint p, double a) = ShapeHelper.GetDimensionPoint(P0, P1, TextPosition, DimensionStyle.TextOffset);
            shape.Angle = a;
            shape.P0.Set(p);
            // The measured value is the P0–P1 length, converted from paper to document units in
            // the style's unit of length.
            double v = d.PaperToDoc((P1 - P0).Hypot(), GetDimensionStyle().UnitOfLength);
            // With auto dimension on, the shape's stored Text property is overwritten with the
            // formatted measurement, not just the drawn text.
            if (EnableAutoDimension)
            {
                Text = DimensionStyle.FormatStyle.Convert(v);
            }

            shape.Text = Text;
            shape.TextStyle.Set(DimensionStyle.TextStyle);
            shape.FillStyle.Set(FillStyle);
            shape.InitSize(d);
            return shape;
        }

        /// <summary>
        /// Points 0 to 3 are the dimension line (outer start, P0, P1, outer end). Points 4 and 7
        /// are the measured points. Points 5–6 and 8–9 are the two extension lines.
        /// </summary>
        public Outline CreateOutline()
        {
            Outline o = new();

            DimensionStyle dim = (DimensionStyle)DimensionStyle;

            {
                o.Points[0] = P0.Copy();
                o.Points[1] = P0.Copy();
                o.Points[2] = P1.Copy();
                o.Points[3] = P1.Copy();
                o.Points[4] = P0 + Direction * ExtensionLine0;
                // An extension line starts ExtensionLineOffset short of its measured point, on the
                // same side. When the length is within the offset it starts at P0 instead. For
                // example, ExtensionLine0 = -10 with an offset of 2 gives P0 - 8·Direction.
                o.Points[5] = P0 + Direction * (((Math.Abs(ExtensionLine0) - dim.ExtensionLineOffset) <= 0) ? 0 : (Math.Abs(ExtensionLine0) - dim.ExtensionLineOffset) * Math.Sign(ExtensionLine0));
                o.Points[7] = P1 + Direction * ExtensionLine1;
                o.Points[8] = P1 + Direction * (((Math.Abs(ExtensionLine1) - dim.ExtensionLineOffset) <= 0) ? 0 : (Math.Abs(ExtensionLine1) - dim.ExtensionLineOffset) * Math.Sign(ExtensionLine1));
                // The overshoot lies past P0 on the side away from the measured point. With a zero
                // extension length Math.Sign returns 0, so points 5 and 6 both fall on P0.
                o.Points[6] = P0 - Direction * dim.ExtensionLineOvershoot * Math.Sign(ExtensionLine0);
                o.Points[9] = P1 - Direction * dim.ExtensionLineOvershoot * Math.Sign(ExtensionLine1);

            }

            {
                // TextPoint uses the unnormalized span so that TextPosition is a fraction of
                // P0–P1. dir is normalized only afterwards, for the extensions.
                CadPoint dir = P1 - P0;
                o.TextPoint.Set(dir * TextPosition + P0);
                dir.Unit();


                // Text beyond one end stretches that outer segment out to the text, and unless
                // ArrowMode is Inner, the other end is extended by DimensionLineExtension. With P0
                // (0,0), P1 (10,0), TextPosition -0.2 and an extension of 3, this gives Points[0]
                // (-2,0) and Points[3] (13,0).
                if (TextPosition < 0.0f)
                {
                    o.Points[0] = o.TextPoint;
                    if (dim.ArrowMode != DimensionArrowMode.Inner)
                    {
                        o.Points[3] = P1 + dir * dim.DimensionLineExtension;
                    }
                }
                else if (TextPosition > 1.0)
                {
                    o.Points[3] = o.TextPoint;
                    if (dim.ArrowMode != DimensionArrowMode.Inner)
                    {
                        o.Points[0] = P0 - dir * dim.DimensionLineExtension;
                    }
                }
                else if (dim.ArrowMode == DimensionArrowMode.Outer)
                {
                    // When the text lies between the ends, only Outer mode extends both sides.
                    // Inner and Auto leave the outer segments at zero length.
                    o.Points[0] = P0 - dir * dim.DimensionLineExtension;
                    o.Points[3] = P1 + dir * dim.DimensionLineExtension;
                }
            }


            return o;
        }

        /// <summary>
        /// This is the result of CreateOutline, which fills all ten slots of Points.
        /// </summary>
        public class Outline
        {
            public CadPoint[] Points = new CadPoint[10];
            public CadPoint TextPoint = new CadPoint();
        }
    }
}
