/*
 * Defines four dimension style classes (linear, angle, diameter and arc), each extending
 * DimensionStyleBase with arrow ends, optional extension line sizes and, for most, a unit of
 * length and a default format. Each follows the same cycle. Set copies the base part, then the
 * class's own fields, from another style. ReadParams maps one serialized tag to a field.
 * WriteParams emits the fields under short tags beside the matching values of a second style, and
 * Equals compares both the inherited and the own fields. Each class keeps one static instance
 * built from its initializers and returns it through DefaultStyle.
 */
using System;
using PreCad.Document;
using PreCad.Utility;
using PreCad.Document.Serialize.ParSerialize;

#nullable disable

namespace PreCad.Shape.Style;

    /// <summary>
    /// 寸法のスタイル
    /// </summary>
    public class DimensionStyle : DimensionStyleBase{
        /// <summary>
        /// Returns a per-class shared instance built by the parameterless constructor, so its
        /// values are the initializers below: OpenArrow size 3 at both ends, offset 1, overshoot 2.
        /// The override narrows the return type to DimensionStyle.
        /// </summary>
        internal override DimensionStyle DefaultStyle => mDefaultStyle;

        #region Properties
        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle StartArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);
        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle EndArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);
        /// <summary>
        /// 単位
        /// </summary>
        public UnitOfLength UnitOfLength { get; set; }

        /// <summary>
        /// 寸法補助線のオフセット
        /// </summary>
        public float ExtensionLineOffset { get; set; } = 1;
        /// <summary>
        /// 寸法補助線から線がはみだす長さ
        /// </summary>
        public float ExtensionLineOvershoot { get; set; } = 2;
        /// <summary>
        /// The default formats of the four classes differ only in their symbol strings: empty here,
        /// a degree sign for AngleStyle, Φ for DiameterStyle and an arc mark for ArcDimensionStyle.
        /// The first two arguments are the same in all of them.
        /// </summary>
        public override DimensionFormat FormatStyle { get; set; } = new (1, false, "", "");
    #endregion

    #region Methods
        /// <summary>
        /// DimensionStyle 　の設定
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            // Base fields are copied first and in every case, so a src of another style class
            // still updates the shared part before the mismatch is logged.
            base.Set(src);
            if (src is DimensionStyle dim) {
                // Arrows are updated through ArrowStyle.Set on this style's own instances, not by
                // assigning src's references.
                StartArrowStyle.Set(dim.StartArrowStyle);
                EndArrowStyle.Set(dim.EndArrowStyle);
                ExtensionLineOffset = dim.ExtensionLineOffset;
                ExtensionLineOvershoot = dim.ExtensionLineOvershoot;
                UnitOfLength = dim.UnitOfLength;
            } else {
                // A mismatched type raises no exception; only this log entry records it.
                DebugLog.Log(this, "set invalid style");
            }
        }

        /// <summary>
        /// Handles one tag of a serialized style and returns true when the tag names a field of
        /// this class. Any other tag returns false without reading from r. Most fields accept both
        /// a long and a short name, while WriteParams emits only the short ones.
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                // A single arrowStyle tag sets both ends: the value is read into the start arrow
                // and then copied to the end arrow, so a later sa or ea tag can still change one
                // end.
                case "arrowStyle":
                    StartArrowStyle.Read(r);
                    EndArrowStyle.Set(StartArrowStyle);
                    return true;
                case "startArrow":
                case "sa":
                    StartArrowStyle.Read(r);
                    return true;
                case "endArrow":
                case "ea":
                    EndArrowStyle.Read(r);
                    return true;
                case "eo" : 
                case "extensionLineOffset":
                    // The value is read as a double and narrowed to float; for example 1.5 stays
                    // exact, while 0.1 becomes the nearest float.
                    ExtensionLineOffset = (float) r.ReadDouble();
                    return true;
                case "ev" : 
                case "extensionLineOvershoot" :
                    ExtensionLineOvershoot = (float) r.ReadDouble();
                    return true;
                case "ul":
                    // Unlike the arrow and extension line tags, ul has no long-name alias.
                    UnitOfLength = (UnitOfLength)r.ReadEnum<UnitOfLength>(0);
                    return true;
                default:
                    return false;
            }
        }

    /// <summary>
    /// s supplies the comparison value written beside each field, under the same short tag that
    /// ReadParams accepts. The direct cast throws InvalidCastException if s is another style class,
    /// whereas the sibling classes throw a plain Exception with a message.
    /// </summary>
    internal override void WriteParams (ParSerializeWriter w, DimensionStyleBase s) {
        DimensionStyle d = (DimensionStyle)s;
        // Tags are written in the order sa, ea, eo, ev, ul. ReadParams matches by tag name, so it
        // does not depend on this order.
        StartArrowStyle.Write (w, "sa", d.StartArrowStyle);
        EndArrowStyle.Write (w, "ea", d.EndArrowStyle);
        w.WriteFloat ("eo", ExtensionLineOffset, d.ExtensionLineOffset);
        w.WriteFloat ("ev", ExtensionLineOvershoot, d.ExtensionLineOvershoot);
        w.WriteInt ("ul", (int)UnitOfLength, (int)d.UnitOfLength);
    }

        /// <summary>
        /// Equality is by value over the inherited fields and this class's fields. Float members
        /// use exact ==, so values that differ by one rounding step are unequal, and NaN never
        /// matches. The is pattern also accepts an instance of a class derived from DimensionStyle.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not DimensionStyle d) return false;
            return ExtensionLineOffset == d.ExtensionLineOffset &&
                   ExtensionLineOvershoot == d.ExtensionLineOvershoot &&
                   DimensionLineExtension == d.DimensionLineExtension &&
                   TextStyle.Equals(d.TextStyle) &&
                   TextOffset == d.TextOffset &&
                   FormatStyle.Equals(d.FormatStyle) &&
                   Tolerance2LinesTextScale == d.Tolerance2LinesTextScale &&
                   StartArrowStyle.Equals(d.StartArrowStyle) &&
                   EndArrowStyle.Equals(d.EndArrowStyle) &&
                   ArrowMode == d.ArrowMode &&
                   UnitOfLength == d.UnitOfLength;
        }
        #endregion
        /// <summary>
        /// Built once per class during type initialization and returned by DefaultStyle. Changing
        /// its properties therefore changes the default that every DefaultStyle read sees.
        /// </summary>
        private static readonly DimensionStyle mDefaultStyle = new ();
}

/// <summary>
/// AngleStyle
/// </summary>
public class AngleStyle : DimensionStyleBase {
        /// <summary>
        /// Same shared-default pattern as DimensionStyle, with the return type narrowed to
        /// AngleStyle.
        /// </summary>
        internal override AngleStyle DefaultStyle => mDefaultStyle;
        #region Properties
        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle StartArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);
        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle EndArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);
        /// <summary>
        /// 寸法補助線のオフセット
        /// </summary>
        public float ExtensionLineOffset = 1;
        /// <summary>
        /// 寸法補助線から線がはみだす長さ
        /// </summary>
        public float ExtensionLineOvershoot = 2;

        /// <summary>
        /// (DimensionFormat)整形スタイル
        /// </summary>
        public override DimensionFormat FormatStyle { get; set; } = new (1, false, "", "°");
    #endregion
    #region Methods
        /// <summary>
        /// StyleAngle　の設定
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            // Like DimensionStyle.Set, but there is no unit of length to copy because this class
            // has none. The extension values here are public fields, not properties.
            base.Set(src);
            if (src is AngleStyle a) {
                StartArrowStyle.Set(a.StartArrowStyle);
                EndArrowStyle.Set(a.EndArrowStyle);
                ExtensionLineOffset = a.ExtensionLineOffset;
                ExtensionLineOvershoot = a.ExtensionLineOvershoot;
            } else {
                DebugLog.Log(this, "set invalid style");
            }
        }

        /// <summary>
        /// Same tag handling as DimensionStyle.ReadParams without the ul tag. The or patterns
        /// behave like stacked case labels.
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                // One arrowStyle value fills the start arrow and is copied to the end arrow, so
                // both ends match after this tag alone.
                case "arrowStyle":
                    StartArrowStyle.Read(r);
                    EndArrowStyle.Set(StartArrowStyle);
                    return true;
                case "startArrow" or "sa":
                    StartArrowStyle.Read(r);
                    return true;
                case "endArrow" or "ea":
                    EndArrowStyle.Read(r);
                    return true;
                case "eo" or "extensionLineOffset" : 
                    // The value is narrowed from double to float, as in DimensionStyle.
                    ExtensionLineOffset = (float) r.ReadDouble();
                    return true;
                case "ev" or "extensionLineOvershoot" :
                    ExtensionLineOvershoot = (float) r.ReadDouble();
                    return true;
                default:
                    return false;
            }
        }  
        
        /// <summary>
        /// The type is checked before anything is written, so a wrong s throws without partial
        /// output from this method.
        /// </summary>
        internal override void WriteParams (ParSerializeWriter w, DimensionStyleBase s) {
            if (s is not AngleStyle a) {
                throw new Exception("AngleStyle.WriteParams(): Not AngleStyle");
            }
            // Four tags are written (sa, ea, eo, ev); there is no ul because the class has no
            // unit.
            StartArrowStyle.Write (w, "sa", a.StartArrowStyle);
            EndArrowStyle.Write (w, "ea", a.EndArrowStyle);
            w.WriteFloat ("eo", ExtensionLineOffset, a.ExtensionLineOffset);
            w.WriteFloat ("ev", ExtensionLineOvershoot, a.ExtensionLineOvershoot);
        }

        
         /// <summary>
         /// Compares six inherited values and four of its own; float members use exact equality.
         /// </summary>
         public override bool Equals(object obj)
        {
            if (obj is not AngleStyle d) return false;
            return DimensionLineExtension == d.DimensionLineExtension &&
                   ArrowMode == d.ArrowMode &&
                   TextStyle.Equals(d.TextStyle) &&
                   TextOffset == d.TextOffset &&
                   Tolerance2LinesTextScale == d.Tolerance2LinesTextScale &&
                   StartArrowStyle.Equals(d.StartArrowStyle) &&
                   EndArrowStyle.Equals(d.EndArrowStyle) &&
                   ExtensionLineOffset == d.ExtensionLineOffset &&
                   ExtensionLineOvershoot == d.ExtensionLineOvershoot &&
                   FormatStyle.Equals(d.FormatStyle);
        }

        #endregion
    /// <summary>
    /// Shared default instance returned by DefaultStyle.
    /// </summary>
    private static readonly AngleStyle mDefaultStyle = new ();
}

/// <summary>
/// 直径スタイル
/// </summary>
public class DiameterStyle : DimensionStyleBase {
    /// <summary>
    /// Shared default as in the other styles. DiameterStyle has no extension line offset or
    /// overshoot of its own.
    /// </summary>
    internal override DiameterStyle DefaultStyle => mDefaultStyle;
    #region Properties
        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle StartArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);

        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle EndArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);
        /// <summary>
        /// 単位
        /// </summary>
        public UnitOfLength UnitOfLength { get; set; }
        /// <summary>
        /// 整形スタイル
        /// </summary>
        public override DimensionFormat FormatStyle { get; set; } = new (1, false, "Φ", "");
    #endregion
    #region Methods
        /// <summary>
        /// StyleDiameter　の設定
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            // Copies the base fields, then both arrows and the unit of length; this class has no
            // extension line values.
            base.Set(src);
            if (src is DiameterStyle dim) {
                StartArrowStyle.Set(dim.StartArrowStyle);
                EndArrowStyle.Set(dim.EndArrowStyle);
                UnitOfLength = dim.UnitOfLength;
            } else {
                DebugLog.Log(this, "set invalid style");
            }
        }
        /// <summary>
        /// Accepts arrowStyle, startArrow/sa, endArrow/ea and ul. Extension line tags return false
        /// here because the class lacks those fields.
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                // As in the other classes, one arrowStyle value sets both ends.
                case "arrowStyle":
                    StartArrowStyle.Read(r);
                    EndArrowStyle.Set(StartArrowStyle);
                    return true;
                case "startArrow" or "sa":
                    StartArrowStyle.Read(r);
                    return true;
                case "endArrow" or "ea":
                    EndArrowStyle.Read(r);
                    return true;
                case "ul":
                    UnitOfLength = (UnitOfLength)r.ReadEnum<UnitOfLength>(0);
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// The type is checked first, then three tags are written (sa, ea and ul), each beside the
        /// matching value from s.
        /// </summary>
        internal override void WriteParams (ParSerializeWriter w, DimensionStyleBase s) {
            if (s is not DiameterStyle a) {
                throw new Exception("DiameterStyle.WriteParams(): Not DiameterStyle");
            }
            StartArrowStyle.Write (w, "sa", a.StartArrowStyle);
            EndArrowStyle.Write (w, "ea", a.EndArrowStyle);
            w.WriteInt ("ul", (int)UnitOfLength, (int)a.UnitOfLength);
        }

        /// <summary>
        /// Equality covers the six inherited values, both arrows and the unit of length.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not DiameterStyle d) return false;
            return DimensionLineExtension == d.DimensionLineExtension &&
                   ArrowMode == d.ArrowMode &&
                   TextStyle.Equals(d.TextStyle) &&
                   TextOffset == d.TextOffset &&
                   Tolerance2LinesTextScale == d.Tolerance2LinesTextScale &&
                   StartArrowStyle.Equals(d.StartArrowStyle) &&
                   EndArrowStyle.Equals(d.EndArrowStyle) &&
                   FormatStyle.Equals(d.FormatStyle) &&
                   UnitOfLength == d.UnitOfLength;
        }
    #endregion
    /// <summary>
    /// Shared default instance; its format carries the Φ symbol string.
    /// </summary>
    private static readonly DiameterStyle mDefaultStyle = new ();
}

/// <summary>
/// アークスタイル
/// </summary>
public class ArcDimensionStyle : DimensionStyleBase {
    /// <summary>
    /// Shared default as in the other styles. This class adds ExtensionLineMode, which defaults to
    /// the enum's zero value.
    /// </summary>
    internal override ArcDimensionStyle DefaultStyle => mDefaultStyle;
    #region Properties
        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle StartArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);
        /// <summary>
        /// 矢印の形
        /// </summary>
        public ArrowStyle EndArrowStyle { get; set; } = new (ArrowType.OpenArrow,3);
        /// <summary>
        /// 単位
        /// </summary>
        public UnitOfLength UnitOfLength { get; set; }
        /// <summary>
        /// 寸法補助線のオフセット
        /// </summary>
        public float ExtensionLineOffset = 1;
        /// <summary>
        /// 寸法補助線から線がはみだす長さ
        /// </summary>
        public float ExtensionLineOvershoot = 2;
        /// <summary>
        /// 寸法補助線のスタイル
        /// </summary>
        public ArcExtensionLineMode ExtensionLineMode;

        /// <summary>
        /// 整形スタイル
        /// </summary>
        public override DimensionFormat FormatStyle { get; set; } = new (1, false, "⌒", "");
    #endregion
    #region Methods
        /// <summary>
        /// DimensionStyle 　の設定
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            // Copies the most fields of the four classes: the base values, both arrows, offset,
            // overshoot, extension line mode and unit.
            base.Set(src);
            if (src is ArcDimensionStyle dim) {
                StartArrowStyle.Set(dim.StartArrowStyle);
                EndArrowStyle.Set(dim.EndArrowStyle);
                ExtensionLineOffset = dim.ExtensionLineOffset;
                ExtensionLineOvershoot = dim.ExtensionLineOvershoot;
                ExtensionLineMode = dim.ExtensionLineMode;
                UnitOfLength = dim.UnitOfLength;
            } else {
                DebugLog.Log(this, "set invalid style");
            }
        }

        /// <summary>
        /// There is no arrowStyle case here, so that tag returns false for this class, and the two
        /// arrows are set only through their own tags.
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                case "startArrow" or "sa":
                    StartArrowStyle.Read(r);
                    return true;
                case"endArrow" or "ea":
                    EndArrowStyle.Read(r);
                    return true;
                case "eo" or "extensionLineOffset" : 
                    ExtensionLineOffset = (float) r.ReadDouble();
                    return true;
                case "ev" or "extensionLineOvershoot" :
                    ExtensionLineOvershoot = (float) r.ReadDouble();
                    return true;
                // em has no long alias; the value read is cast to ArcExtensionLineMode.
                case "em":
                    ExtensionLineMode = (ArcExtensionLineMode)r.ReadEnum<ArcExtensionLineMode>(0);
                    return true;
                case "ul":
                    UnitOfLength = (UnitOfLength)r.ReadEnum<UnitOfLength>(0);
                    return true;
                default:
                    return false;
            }
        }

    /// <summary>
    /// Writes six tags in the order sa, ea, eo, ev, em, ul. Both enums go through WriteInt as their
    /// int values, beside the values of s.
    /// </summary>
    internal override void WriteParams (ParSerializeWriter w, DimensionStyleBase s) {
        if (s is not ArcDimensionStyle a) {
            throw new Exception("ArcDimensionStyle.WriteParams(): Not ArcDimensionStyle");
        }
        StartArrowStyle.Write (w, "sa", a.StartArrowStyle);
        EndArrowStyle.Write (w, "ea", a.EndArrowStyle);
        w.WriteFloat ("eo", ExtensionLineOffset, a.ExtensionLineOffset);
        w.WriteFloat ("ev", ExtensionLineOvershoot, a.ExtensionLineOvershoot);
        w.WriteInt ("em", (int)ExtensionLineMode, (int)a.ExtensionLineMode);
        w.WriteInt ("ul", (int)UnitOfLength, (int)a.UnitOfLength);
    }

        /// <summary>
        /// Compares six inherited values plus six of its own, the widest check among the four
        /// classes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not ArcDimensionStyle d) return false;
            return DimensionLineExtension == d.DimensionLineExtension &&
                   ArrowMode == d.ArrowMode &&
                   TextStyle.Equals(d.TextStyle) &&
                   TextOffset == d.TextOffset &&
                   Tolerance2LinesTextScale == d.Tolerance2LinesTextScale &&
                   StartArrowStyle.Equals(d.StartArrowStyle) &&
                   EndArrowStyle.Equals(d.EndArrowStyle) &&
                   ExtensionLineOffset == d.ExtensionLineOffset &&
                   ExtensionLineOvershoot == d.ExtensionLineOvershoot &&
                   ExtensionLineMode == d.ExtensionLineMode &&
                   FormatStyle.Equals(d.FormatStyle) &&
                   UnitOfLength == d.UnitOfLength;
        }
    #endregion
    /// <summary>
    /// Shared default instance; its format carries the arc symbol string.
    /// </summary>
    private static readonly ArcDimensionStyle mDefaultStyle = new ();
}
