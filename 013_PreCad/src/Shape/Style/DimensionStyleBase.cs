using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 寸法系スタイルの基底。Holds what every dimension, leader and balloon style shares; each
    /// subclass adds its own values through ReadParams and WriteParams and compares everything in
    /// Equals.
    /// </summary>
    public abstract class DimensionStyleBase : ShapeStyle
    {
        /// <summary>
        /// 文字のスタイル. The instance belongs to this style; change it with Set.
        /// </summary>
        public TextStyle TextStyle { get; } = new TextStyle();

        /// <summary>
        /// 寸法線と文字の間隔
        /// </summary>
        public float TextOffset { get; set; } = 1;

        /// <summary>
        /// 外側矢印のとき寸法線を延ばす長さ
        /// </summary>
        public float DimensionLineExtension { get; set; } = 3;

        /// <summary>
        /// 矢印の内外
        /// </summary>
        public DimensionArrowMode ArrowMode { get; set; } = DimensionArrowMode.Auto;

        /// <summary>
        /// Two-line tolerances are drawn at this fraction of the text height, so 0.5 stacks both
        /// rows in the height of one.
        /// </summary>
        public float Tolerance2LinesTextScale { get; set; } = 0.5f;

        /// <summary>
        /// 数値の書式
        /// </summary>
        public abstract DimensionFormat FormatStyle { get; set; }

        /// <summary>
        /// A fresh instance of the same subclass: the baseline for Write(w, tag).
        /// </summary>
        internal abstract DimensionStyleBase DefaultStyle { get; }

        /// <summary>
        /// Reads one tag of the subclass's own values; false for a tag it does not know.
        /// </summary>
        internal abstract bool ReadParams(ParSerializeReader r, string tag);

        /// <summary>
        /// Writes the subclass's own values that differ from s, which is of the same subclass.
        /// </summary>
        internal abstract void WriteParams(ParSerializeWriter w, DimensionStyleBase s);

        /// <summary>
        /// Copies the shared values from any dimension style; the subclasses copy their own after
        /// calling this.
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            if (src is DimensionStyleBase s)
            {
                TextStyle.Set(s.TextStyle);
                TextOffset = s.TextOffset;
                DimensionLineExtension = s.DimensionLineExtension;
                ArrowMode = s.ArrowMode;
                Tolerance2LinesTextScale = s.Tolerance2LinesTextScale;
                var f = s.FormatStyle;
                FormatStyle = new DimensionFormat(f.Precision, f.TrimEnabled, f.PreFix, f.PostFix, f.Scale, f.Point, f.AutoUnit, f.Tolerance, f.ToleranceScale);
            }
            else
            {
                DebugLog.Log(this, "Set() : src is not DimensionStyleBase");
            }
        }

        /// <summary>
        /// Whether the shared values equal those of s; the subclasses' Equals compare their own
        /// values after this.
        /// </summary>
        protected bool EqualsBase(DimensionStyleBase s)
        {
            return DimensionLineExtension == s.DimensionLineExtension &&
                   ArrowMode == s.ArrowMode &&
                   TextStyle.Equals(s.TextStyle) &&
                   TextOffset == s.TextOffset &&
                   Tolerance2LinesTextScale == s.Tolerance2LinesTextScale &&
                   FormatStyle.Equals(s.FormatStyle);
        }

        //-------------------------
        internal override void Write(ParSerializeWriter w, string tag) => Write(w, tag, DefaultStyle);

        /// <summary>
        /// Writes only the values that differ from lastStyle, a style of the same subclass, and
        /// nothing (returning false) when the two are equal.
        /// </summary>
        internal bool Write(ParSerializeWriter w, string tag, DimensionStyleBase lastStyle)
        {
            if (Equals(lastStyle))
            {
                return false;
            }
            w.WriteBody(tag, pw =>
            {
                TextStyle.Write(pw, "ts", lastStyle.TextStyle);
                pw.WriteFloat("to", TextOffset, lastStyle.TextOffset);
                pw.WriteFloat("le", DimensionLineExtension, lastStyle.DimensionLineExtension);
                pw.WriteInt("am", (int)ArrowMode, (int)lastStyle.ArrowMode);
                pw.WriteFloat("t2", Tolerance2LinesTextScale, lastStyle.Tolerance2LinesTextScale);
                WriteFormat(pw, "fmt", lastStyle.FormatStyle);
                WriteParams(pw, lastStyle);
            });
            return true;
        }

        internal override void Read(ParSerializeReader r)
        {
            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "ts":
                    case "textStyle":
                        TextStyle.Read(r);
                        return true;
                    case "to":
                    case "textOffset":
                        TextOffset = r.ReadFloat();
                        return true;
                    case "le":
                    case "dimensionLineExtension":
                        DimensionLineExtension = r.ReadFloat();
                        return true;
                    case "am":
                    case "arrowMode":
                        ArrowMode = (DimensionArrowMode)r.ReadEnum<DimensionArrowMode>((int)DimensionArrowMode.Auto);
                        return true;
                    case "t2":
                    case "tolerance2LinesTextScale":
                        Tolerance2LinesTextScale = r.ReadFloat();
                        return true;
                    case "fmt":
                    case "format":
                        ReadFormat(r);
                        return true;
                    default:
                        return ReadParams(r, tag);
                }
            });
        }

        /// <summary>
        /// fmt(p(2) tr(1) pre("R") post("") sc(1) pt(2) au(0) tol(0) tols(1)), each value only when
        /// it differs from last.
        /// </summary>
        private void WriteFormat(ParSerializeWriter w, string tag, DimensionFormat last)
        {
            var f = FormatStyle;
            if (f.Equals(last))
            {
                return;
            }
            w.WriteBody(tag, pw =>
            {
                pw.WriteInt("p", f.Precision, last.Precision);
                pw.WriteBoolean("tr", f.TrimEnabled, last.TrimEnabled);
                pw.WriteString("pre", f.PreFix, last.PreFix);
                pw.WriteString("post", f.PostFix, last.PostFix);
                pw.WriteDouble("sc", f.Scale, last.Scale);
                pw.WriteInt("pt", (int)f.Point, (int)last.Point);
                pw.WriteBoolean("au", f.AutoUnit, last.AutoUnit);
                pw.WriteDouble("tol", f.Tolerance, last.Tolerance);
                pw.WriteDouble("tols", f.ToleranceScale, last.ToleranceScale);
            }, false, false);
        }

        private void ReadFormat(ParSerializeReader r)
        {
            var f = FormatStyle;
            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "p":
                    case "precision":
                        f.Precision = r.ReadInt();
                        break;
                    case "tr":
                    case "trim":
                        f.TrimEnabled = r.ReadBoolean();
                        break;
                    case "pre":
                    case "prefix":
                        f.PreFix = r.ReadString();
                        break;
                    case "post":
                    case "postfix":
                        f.PostFix = r.ReadString();
                        break;
                    case "sc":
                    case "scale":
                        f.Scale = r.ReadDouble();
                        break;
                    case "pt":
                    case "point":
                        f.Point = (DimensionFormat.POINT)r.ReadEnum<DimensionFormat.POINT>((int)DimensionFormat.POINT.OUT);
                        break;
                    case "au":
                    case "autoUnit":
                        f.AutoUnit = r.ReadBoolean();
                        break;
                    case "tol":
                    case "tolerance":
                        f.Tolerance = r.ReadDouble();
                        break;
                    case "tols":
                    case "toleranceScale":
                        f.ToleranceScale = r.ReadDouble();
                        break;
                    default:
                        return false;
                }
                return true;
            });
        }
    }
}
