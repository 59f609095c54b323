/*
 * Keeps a marker's type name and size, with "x" and 2.5 as defaults. A style can be validated,
 * copied from another, compared by value, and read from or written to the ParSerialize format.
 * Writing compares against DefaultStyle and writes nothing when the two are equal.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;
using PreCad.ViewModel;
using System;
using System.Drawing;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// キーポイント表示（マーカー）点スタイル
    /// </summary>
    public class MarkerStyle : ShapeStyle
    {
        // Properties
        /// <summary>
        /// タイプ
        /// </summary>
        public string TypeName { get; set; } = "x";

        /// <summary>
        /// サイズ
        /// </summary>
        public float Size { get; set; } = 2.5f;

        // Constructors
        public MarkerStyle()
        {
        }

        // Constructors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="typeName">タイプ</param>
        /// <param name="size">サイズ</param>
        public MarkerStyle(string typeName, float size)
        {
            TypeName = typeName;
            Size = size;
        }

        // Methods
        /// <summary>
        /// 妥当性
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Non-finite sizes fail; any other size must be greater than zero as judged by
            // CadMath.FloatGT.
            if (!float.IsFinite(Size)) { return false; }
            return CadMath.FloatGT(Size, 0) && float.IsFinite(Size);
        }
        /// <summary>
        /// スタイル設定
        /// </summary>
        /// <param name="src">設定値</param>
        public override void Set(ShapeStyle src)
        {
            // A source of another style type leaves this one unchanged apart from a debug log
            // entry.
            if (src is MarkerStyle s)
            {
                TypeName = s.TypeName;
                Size = s.Size;
            }
            else
            {
                DebugLog.Log(this, "set:src is not MarkerStyle");
            }
        }

        // Class Fuctions
        internal override void Read(ParSerializeReader r)
        {
            // The callback returns true for a tag it consumed and false for one it doesn't know.
            // Both short and long tag names are accepted, though Write emits only the short ones.
            r.ReadTags2((r, tag) =>
            {
                switch (tag)
                {
                    case "t":
                    case "type":
                        TypeName = r.ReadString();
                        break;
                    case "s":
                    case "size":
                        // Size is read as a double and narrowed to float.
                        Size = (float)r.ReadDouble();
                        break;
                    default:
                        return false;
                }
                return true;
            });
        }
        internal override void Write(ParSerializeWriter w, string tag)
        {
            Write(w, tag, DefaultStyle);
        }
        internal bool Write(ParSerializeWriter w, string tag, MarkerStyle defaultStyle)
        {
            // When this style equals the default, nothing at all is written for the tag, and the
            // false result tells the caller so.
            if (this.Equals(defaultStyle)) { return false; }

            w.WriteBody(tag, w =>
            {
                w.WriteString("t", TypeName, defaultStyle.TypeName);
                w.WriteFloat("s", Size, defaultStyle.Size);
            });
            return true;
        }
        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"(type(\"{TypeName}\")size({Size}))";
        }
        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object? obj)
        {
            // Needs the same TypeName string and exactly the same Size float, with no tolerance;
            // GetHashCode combines the same two fields, so equal styles hash alike.
            var o = obj as MarkerStyle;
            return o != null &&
                   TypeName == o.TypeName &&
                   Size == o.Size;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Size, TypeName);
        }

        /// <summary>
        /// Each entry is one of the constants below, which are const and so are ready before this
        /// array is built.
        /// </summary>
        public static string[] MarkerTypeNames = [MarkerNameDot, MarkerNameCircle, MarkerNamePlus, MarkerNameX, MarkerNameTriangle, MarkerNameSquare, MarkerNameAsterisk];

        public const string MarkerNameAsterisk = "asterisk";
        public const string MarkerNameCircle = "circle";
        public const string MarkerNameDot = "dot";
        public const string MarkerNamePlus = "plus";
        public const string MarkerNameSquare = "square";
        public const string MarkerNameTriangle = "triangle";
        public const string MarkerNameX = "x";

        /// <summary>
        /// A fresh instance, so it holds the defaults "x" and 2.5; the Write overload that takes no
        /// default compares against it.
        /// </summary>
        internal static MarkerStyle DefaultStyle = new MarkerStyle();
    }
}
