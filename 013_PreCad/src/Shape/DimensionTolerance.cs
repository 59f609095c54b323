/*
 * Describes a dimension tolerance: its type (none, one line or two lines), two values, and the
 * digits and suffix used to format them. ToString builds the tolerance text drawn beside a
 * dimension. Write and Read store the fields under short tags inside their own body.
 */
using System;
using System.Text;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;

namespace PreCad.Shape
{
    public class DimensionTolerance
    {
        public DimensionToleranceType ToleranceType { get; set; }
        public double Value0 { get; set; }
        public double Value1 { get; set; }
        /// <summary>
        /// Digits and suffix are kept in the private DimensionFormat that ToString formats with.
        /// The field initializer creates it before the constructor's setters reach it.
        /// </summary>
        public int FractionDigits { get => mFormatStyle.FractionDigits; set => mFormatStyle.FractionDigits = value; }
        public string Suffix { get => mFormatStyle.Suffix; set => mFormatStyle.Suffix = value; }

        private DimensionFormat mFormatStyle = new(2, false, "", "");

        public DimensionTolerance(DimensionToleranceType toleranceType = DimensionToleranceType.None, double value0 = 0, double value1 = 0, int fractionDigits = 2, string suffix = "")
        {
            ToleranceType = toleranceType;
            Value0 = value0;
            Value1 = value1;
            FractionDigits = fractionDigits;
            Suffix = suffix;
        }

        /// <summary>
        /// Copy builds a new object, while Set overwrites this one in place.
        /// </summary>
        public DimensionTolerance Copy() { return new DimensionTolerance(ToleranceType, Value0, Value1, FractionDigits, Suffix); }
        public void Set(DimensionTolerance src)
        {
            ToleranceType = src.ToleranceType;
            Value0 = src.Value0;
            Value1 = src.Value1;
            FractionDigits = src.FractionDigits;
            Suffix = src.Suffix;
        }

        public override string ToString()
        {
            switch (ToleranceType)
            {
                case DimensionToleranceType.OneLine:
                    // One line shows ± and the magnitude of Value0, and Value1 is ignored.
                    return "±" + mFormatStyle.Convert(Math.Abs(Value0));

                case DimensionToleranceType.TwoLines:
                    {
                        // Two lines put Value0 first, signed '+' when it is zero or more, then a
                        // line break and Value1, signed '+' only when above zero. A zero lower
                        // value therefore shows '-'. For example, 0.1 and -0.05 give a '+' row for
                        // 0.1 and a '-' row for 0.05.
                        StringBuilder st = new();
                        st.Append(Value0 >= 0 ? '+' : '-');
                        st.AppendLine(mFormatStyle.Convert(Math.Abs(Value0)));
                        st.Append(Value1 > 0 ? '+' : '-');
                        st.Append(mFormatStyle.Convert(Math.Abs(Value1)));

                        return st.ToString();
                    }

                case DimensionToleranceType.None:
                default:
                    return "";
            }
        }

        internal void Write(ParSerializeWriter w, string tag)
        {
            w.WriteBody(tag, pw =>
            {
                // Each value is passed along with its default, and the suffix tag is written only
                // when it is not empty.
                pw.WriteInt("tt", (int)ToleranceType, 0);
                pw.WriteDouble("v0", Value0, 0);
                pw.WriteDouble("v1", Value1, 0);
                pw.WriteInt("fd", FractionDigits, 2);
                if (Suffix != "")
                {
                    pw.WriteString("s", Suffix);
                }
            });
        }

        internal void Read(ParSerializeReader r)
        {
            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "tt":
                    case "toleranceType":
                        {
                            // ReadEnum is given None as its fallback value.
                            int v = r.ReadEnum<DimensionToleranceType>((int)DimensionToleranceType.None);
                            ToleranceType = (DimensionToleranceType)v;
                        }
                        break;

                    case "v0":
                    case "value0":
                        Value0 = r.ReadDouble();
                        break;

                    case "v1":
                    case "value1":
                        Value1 = r.ReadDouble();
                        break;

                    case "fd":
                    case "fractionDigits":
                        FractionDigits = r.ReadInt();
                        break;

                    case "suffix":
                    case "s":
                        Suffix = r.ReadString();
                        break;

                    default:
                        // Unknown tags return false to the reader.
                        return false;
                }

                return true;
            });
        }
    }
}
