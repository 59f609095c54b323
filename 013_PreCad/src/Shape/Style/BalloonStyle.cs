/*
 * Balloon style: the shared dimension-style values plus an arrow for the leader's start point and
 * a circle radius. Set, Equals and the ReadParams/WriteParams hooks each handle the shared values
 * first through the base class, then the arrow and radius under the tags "as" and "r".
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 吹き出し（バルーン）のスタイル
    /// </summary>
    public class BalloonStyle : DimensionStyleBase
    {
        /// <summary>
        /// One instance serves as the baseline for every Write(w, tag), so values equal to its
        /// defaults are left out of the output.
        /// </summary>
        private static readonly BalloonStyle mDefaultStyle = new BalloonStyle();

        internal override BalloonStyle DefaultStyle => mDefaultStyle;

        /// <summary>
        /// 矢印スタイル（引出線の始点）
        /// </summary>
        public ArrowStyle ArrowStyle { get; } = new ArrowStyle(ArrowType.OpenArrow, 3);

        /// <summary>
        /// 円の半径
        /// </summary>
        public float Radius { get; set; } = 5;

        /// <summary>
        /// A balloon shows no measured value; the format is kept only because every dimension
        /// style has one.
        /// </summary>
        public override DimensionFormat FormatStyle { get; set; } = new DimensionFormat(1, false, "", "");

        public override void Set(ShapeStyle src)
        {
            base.Set(src);
            // The base call has already copied the shared values from any dimension style, so a
            // non-balloon source is only partly applied before this log.
            if (src is BalloonStyle s)
            {
                // ArrowStyle has no setter, so the source's values are copied into this style's
                // own instance.
                ArrowStyle.Set(s.ArrowStyle);
                Radius = s.Radius;
            }
            else
            {
                DebugLog.Log(this, "set invalid style");
            }
        }

        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                case "as":
                case "arrowStyle":
                    ArrowStyle.Read(r);
                    return true;
                case "r":
                case "radius":
                    Radius = r.ReadFloat();
                    return true;
                default:
                    return false;
            }
        }

        internal override void WriteParams(ParSerializeWriter w, DimensionStyleBase s)
        {
            // The base Write passes its lastStyle straight through, so that baseline must also be
            // a BalloonStyle.
            if (s is not BalloonStyle s0)
            {
                throw new Exception("BalloonStyle.WriteParams(): Not BalloonStyle");
            }
            ArrowStyle.Write(w, "as", s0.ArrowStyle);
            w.WriteFloat("r", Radius, s0.Radius);
        }

        public override bool Equals(object? obj)
        {
            return obj is BalloonStyle d &&
                   EqualsBase(d) &&
                   ArrowStyle.Equals(d.ArrowStyle) &&
                   Radius == d.Radius;
        }

        public override int GetHashCode()
        {
            // Hashes fewer values than Equals compares, which is still consistent: equal styles
            // give equal hashes.
            return HashCode.Combine(TextStyle, TextOffset, ArrowStyle, Radius);
        }
    }
}
