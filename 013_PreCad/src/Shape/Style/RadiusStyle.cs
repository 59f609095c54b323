/*
 * Adds radius-specific settings to the dimension style base: an arrow style, the FromText flag, a
 * length unit and its own default number format. Set, ReadParams, WriteParams and Equals handle
 * the base's part through the base or its fields, then these extra ones. WriteParams writes each
 * value together with the matching value of the style it is given.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;
using System;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 半径スタイル
    /// </summary>
    /// <remarks>実装されていないオプションもあり</remarks>
    public class RadiusStyle : DimensionStyleBase
    {
        // Field
        static readonly private RadiusStyle mDefaultStyle = new RadiusStyle();

        // Property
        /// <summary>
        /// 矢印スタイル
        /// </summary>
        public ArrowStyle ArrowStyle { get; set; } = new ArrowStyle(ArrowType.OpenArrow, 3);

        /// <summary>
        /// 数値の書式
        /// </summary>
        public override DimensionFormat FormatStyle { get; set; } = new DimensionFormat(1, false, "R", "");

        /// <summary>
        /// 参照オブジェクトから取得
        /// </summary>
        public bool FromText { get; set; }

        /// <summary>
        /// 長さの単位
        /// </summary>
        public UnitOfLength UnitOfLength {get;set;}
        
        /// <summary>
        /// Every instance returns the same static default, built once with the property defaults.
        /// </summary>
        internal override RadiusStyle DefaultStyle { get { return mDefaultStyle; } }

        // Metthods

        /// <summary>
        /// スタイルを設定
        /// </summary>
        /// <param name="src"></param>
        public override void Set(ShapeStyle src)
        {
            // base.Set runs before the type check, so it is called for any src; only the
            // radius-specific fields depend on src being a RadiusStyle.
            base.Set(src);
            if (src is RadiusStyle s)
            {
                // ArrowStyle is copied into the existing instance rather than replaced, so this
                // style keeps its own ArrowStyle object.
                ArrowStyle.Set(s.ArrowStyle);
                FromText = s.FromText;
                UnitOfLength = s.UnitOfLength;
            }
            else
            {
                DebugLog.Log(this, "set invalid style");
            }
        }

        /// <summary>
        /// Returns true when the tag was one of these and was consumed, false otherwise; the unit
        /// has only the short tag "ul".
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                case "as":
                case "arrowStyle":
                    ArrowStyle.Read(r);
                    break;
                case "ft":
                case "fromText":
                    this.FromText = r.ReadBoolean();
                    break;
                case "ul":
                    this.UnitOfLength = (UnitOfLength)r.ReadEnum<UnitOfLength>(0);
                    break;
                default:
                    return false;
            }
            return true;
        }
        internal override void WriteParams(ParSerializeWriter w, DimensionStyleBase s)
        {
            // Only another RadiusStyle can serve as the comparison style; anything else throws.
            if (s is not RadiusStyle s0)
            {
                throw new Exception("RadiusStyle.WriteParams(): Not RadiusStyle");
            }
            ArrowStyle.Write(w, "as", s0.ArrowStyle);
            w.WriteBoolean("ft", FromText, s0.FromText);
            // The unit is stored as its int value.
            w.WriteInt("ul", (int)UnitOfLength, (int)s0.UnitOfLength);
        }

        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object? obj)
        {
            // Compares the base fields named here together with the radius-specific ones.
            return obj is RadiusStyle d &&
                   this.DimensionLineExtension == d.DimensionLineExtension &&
                   this.ArrowMode == d.ArrowMode &&
                   this.TextStyle.Equals(d.TextStyle) &&
                   this.TextOffset == d.TextOffset &&
                   this.Tolerance2LinesTextScale == d.Tolerance2LinesTextScale &&
                   FromText == d.FromText &&
                   this.ArrowStyle.Equals(d.ArrowStyle) &&
                   FormatStyle.Equals(d.FormatStyle) &&
                   UnitOfLength == d.UnitOfLength;
        }
        public RadiusStyle() { }
    }
}
