/*
 * Holds the settings of a leader line on top of the dimension style base: its start arrow, where
 * the text sits against the line, the line's orientation, the text offset and the text angle. Set
 * copies these from another style, and ReadParams and WriteParams map them to serialize tags.
 * Equals compares them together with the base part. One static instance built from the property
 * defaults is returned as DefaultStyle. WriteParams writes each value next to the matching value
 * of a baseline style, which must itself be a LeaderStyle.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 引出線のスタイル
    /// </summary>
    public class LeaderStyle : DimensionStyleBase
    {
        /// <summary>
        /// Built only from the property initializers, so it holds an open arrow of size 3, Above
        /// text, Horizontal orientation and zero offset and angle.
        /// </summary>
        private static readonly LeaderStyle mDefaultStyle = new LeaderStyle();

        internal override LeaderStyle DefaultStyle => mDefaultStyle;

        /// <summary>
        /// 矢印スタイル（引出線の始点）
        /// </summary>
        public ArrowStyle ArrowStyle { get; } = new ArrowStyle(ArrowType.OpenArrow, 3);

        /// <summary>
        /// 引出線に対する文字の位置
        /// </summary>
        public LeaderBasis LeaderBasis { get; set; } = LeaderBasis.Above;

        /// <summary>
        /// 引き出し線の向き
        /// </summary>
        public LeaderOrientation LeaderOrientation { get; set; } = LeaderOrientation.Horizontal;

        /// <summary>
        /// 最後の点から文字までの、引出線方向の距離
        /// </summary>
        public float LeaderOffset { get; set; }

        /// <summary>
        /// 文字の角度（度）
        /// </summary>
        public float TextAngle { get; set; }

        /// <summary>
        /// A leader shows no measured value; the format is kept only because every dimension style
        /// has one.
        /// </summary>
        public override DimensionFormat FormatStyle { get; set; } = new DimensionFormat(1, false, "", "");

        public override void Set(ShapeStyle src)
        {
            // The base copy runs for any source style, so a source that is not a leader style
            // still updates the shared part before the log entry below.
            base.Set(src);
            if (src is LeaderStyle s)
            {
                ArrowStyle.Set(s.ArrowStyle);
                LeaderBasis = s.LeaderBasis;
                LeaderOrientation = s.LeaderOrientation;
                LeaderOffset = s.LeaderOffset;
                TextAngle = s.TextAngle;
            }
            else
            {
                DebugLog.Log(this, "set invalid style");
            }
        }

        /// <summary>
        /// Each field answers to a short and a long tag; returning false tells the caller the tag
        /// is not a leader field.
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                case "as":
                case "arrowStyle":
                    ArrowStyle.Read(r);
                    return true;
                case "lb":
                case "leaderBasis":
                    // Above is the fallback value handed to ReadEnum, matching the property's
                    // default.
                    LeaderBasis = (LeaderBasis)r.ReadEnum<LeaderBasis>((int)LeaderBasis.Above);
                    return true;
                case "lor":
                case "leaderOrientation":
                    LeaderOrientation = (LeaderOrientation)r.ReadEnum<LeaderOrientation>((int)LeaderOrientation.Horizontal);
                    return true;
                case "lo":
                case "leaderOffset":
                    LeaderOffset = r.ReadFloat();
                    return true;
                case "ta":
                case "textAngle":
                    TextAngle = r.ReadFloat();
                    return true;
                default:
                    return false;
            }
        }

        internal override void WriteParams(ParSerializeWriter w, DimensionStyleBase s)
        {
            // A baseline of another type has no leader fields to pair with, so the method throws.
            if (s is not LeaderStyle s0)
            {
                throw new Exception("LeaderStyle.WriteParams(): Not LeaderStyle");
            }
            // Only the short tags are written; ReadParams accepts them as well as the long ones.
            ArrowStyle.Write(w, "as", s0.ArrowStyle);
            w.WriteInt("lb", (int)LeaderBasis, (int)s0.LeaderBasis);
            w.WriteInt("lor", (int)LeaderOrientation, (int)s0.LeaderOrientation);
            w.WriteFloat("lo", LeaderOffset, s0.LeaderOffset);
            w.WriteFloat("ta", TextAngle, s0.TextAngle);
        }

        public override bool Equals(object? obj)
        {
            // EqualsBase compares the part shared with other dimension styles before the leader
            // fields are checked.
            return obj is LeaderStyle d &&
                   EqualsBase(d) &&
                   ArrowStyle.Equals(d.ArrowStyle) &&
                   LeaderBasis == d.LeaderBasis &&
                   LeaderOrientation == d.LeaderOrientation &&
                   LeaderOffset == d.LeaderOffset &&
                   TextAngle == d.TextAngle;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(TextStyle, TextOffset, ArrowStyle, LeaderBasis, LeaderOrientation, LeaderOffset, TextAngle);
        }
    }
}
