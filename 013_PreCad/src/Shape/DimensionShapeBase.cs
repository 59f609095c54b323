/*
 * Holds what every dimension shape shares: text position, text, the auto-dimension switch, line
 * and fill styles, an optional tolerance, and a DimensionStyle supplied by the subclass. That
 * style's TextStyle also serves as this shape's text style. Read and Write handle these common
 * fields and pass any other tag to the subclass's ReadParams and WriteParams inside the same body.
 * AddToleranceShape places the tolerance text beside the main text a subclass has built.
 */
using System.Xml.Serialization;

using CadMath2D;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;


namespace PreCad.Shape
{
    public abstract class DimensionShapeBase: FormShapeBase, ITextShape
    {
        /// <summary>
        /// This is the fraction along the measured span where the text sits. 0.5 is the middle, and
        /// values below 0 or above 1 put the text outside the ends.
        /// </summary>
        public float TextPosition { get; set; } = 0.5f;

        public string Text { get; set; } = "";
        public bool EnableAutoDimension = true;

        public LineStyle LineStyle { get; set; } = new(-16777216, 0.0f, LineTypeManager.LineTypeList[0], 0);
        public FillStyle FillStyle { get; set; } = new();
        public abstract DimensionStyleBase DimensionStyle { get; }
        /// <summary>
        /// This is not stored separately. It reads DimensionStyle.TextStyle and copies into it on
        /// set.
        /// </summary>
        public TextStyle TextStyle { get => DimensionStyle.TextStyle; set => DimensionStyle.TextStyle.Set(value); }

        public DimensionTolerance? Tolerance { get; set; }

        internal abstract void WriteParams(ParSerializeWriter w);

        internal abstract bool ReadParams(ParSerializeReader r, string tag);

        /// <summary>
        /// Lookups go to the line, fill and text styles in that order, and the first non-null
        /// answer wins. An id known to more than one style therefore resolves to the earlier one.
        /// </summary>
        public override object? GetAttribute(int id)
        {
            object? o = ShapeAttribute.GetAttribute(LineStyle, id);
            if (o != null) { return o; }

            o = ShapeAttribute.GetAttribute(FillStyle, id);
            if (o != null) { return o; }

            o = ShapeAttribute.GetAttribute(TextStyle, id);
            if (o != null)
            {
                return o;
            }

            return base.GetAttribute(id);
        }

        public override object? SetAttribute(int id, object attr)
        {
            object? o = ShapeAttribute.SetAttribute(LineStyle, id, attr);
            if (o != null) { return o; }

            o = ShapeAttribute.SetAttribute(FillStyle, id, attr);
            if (o != null) { return o; }

            o = ShapeAttribute.SetAttribute(TextStyle, id, attr);
            if (o != null)
            {
                return o;
            }

            return base.SetAttribute(id, attr);
        }

        /// <summary>
        /// Styles are copied into dst's existing objects with Set. Tolerance gets its own copy, or
        /// null.
        /// </summary>
        internal void Copy(DimensionShapeBase dst)
        {
            dst.TextPosition = TextPosition;
            dst.Text = Text;
            dst.EnableAutoDimension = EnableAutoDimension;
            dst.DimensionStyle.Set(DimensionStyle);
            dst.LineStyle.Set(LineStyle);
            dst.FillStyle.Set(FillStyle);
            dst.Tolerance = Tolerance?.Copy();
        }

        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            ctx.Write(w, LineStyle);
            ctx.Write(w, FillStyle);
            ctx.Write(w, DimensionStyle);

            w.WriteBody(SerializeName, pw =>
            {
                // tp and ed are written with 0.5 and true as defaults, the same values the
                // property initializers give.
                w.WriteFloat("tp", TextPosition, 0.5f);
                w.WriteString("t", Text);
                w.WriteBoolean("ed", EnableAutoDimension, true);

                if (Tolerance != null)
                {
                    Tolerance.Write(w, "to");
                }

                WriteParams(w);
            });
        }


        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            // The styles from ctx are applied first, so any style tags in the body override them.
            LineStyle.Set(ctx.LineStyle);
            FillStyle.Set(ctx.FillStyle);
            ctx.Apply(DimensionStyle);

            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "ls":
                    case "lineStyle":
                        LineStyle.Read(r);
                        break;

                    case "fs":
                    case "fillStyle":
                        FillStyle.Read(r);
                        break;

                    case "ds":
                    case "dimensionStyle":
                        DimensionStyle.Read(r);
                        break;

                    case "tp":
                        TextPosition = (float)r.ReadDouble();
                        break;

                    case "t":
                    case "text":
                        Text = r.ReadString();
                        break;

                    case "ed":
                    case "enableAutoDimension":
                        EnableAutoDimension = r.ReadBoolean();
                        break;

                    case "to":
                    case "tolerance":
                        // A tolerance is created only when its tag is present.
                        Tolerance = new DimensionTolerance();
                        Tolerance.Read(r);
                        break;

                    case "solidStyle":
                        FillStyle.FillColor = FillColorManager.ReadSolidColor(r);
                        break;

                    default:
                        // Unknown tags go to the subclass, and its true or false result is
                        // returned to the reader.
                        return ReadParams(r, tag);
                }
                return true;
            });
        }

        protected virtual void AddToleranceShape(DrawContext d, CadShapeArray shapes, TextShape t)
        {
            // Nothing is added when there is no tolerance, or when it formats to an empty string,
            // as the None type does.
            if (Tolerance == null) { return; }

            string s = Tolerance.ToString();
            if (string.IsNullOrEmpty(s))
            {
                return;
            }

            TextShape tolText = new()
            {
                Text = s
            };
            tolText.TextStyle.Set(DimensionStyle.TextStyle);

            if (Tolerance.ToleranceType == DimensionToleranceType.TwoLines)
            {
                // A two-line tolerance stacks two rows, so its font height is scaled by
                // Tolerance2LinesTextScale.
                tolText.TextStyle.FontHeight *= DimensionStyle.Tolerance2LinesTextScale;
            }

            tolText.Basis = ShapeBasis.BottomLeft;
            tolText.Angle = t.Angle;

            // The main text t is moved back by half the vector from the tolerance text's first
            // corner to its second. The tolerance text is then anchored at the moved main text's
            // second corner. t is changed in place, so it must already be positioned.
            CadPoint[] corner = tolText.GetTextPoints(d);
            CadPoint offset = (corner[1] - corner[0]) * 0.5;
            t.Offset(-offset);

            tolText.P0 = t.GetTextPoints(d)[1];

            shapes.Add(tolText);
        }
    }
}
