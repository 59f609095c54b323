using CadMath2D;
using PreCad.Document.Undo;
using PreCad.Plugin;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Utility;
using PreCad.ViewModel;
using System.Buffers;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;

namespace PreCad.Document
{
    /// <summary>
    /// Units for lengths.
    /// </summary>
    public enum UnitOfLength
    {
        Millimeter,
        Centimeter,
        Meter,
        Inch
    }
    /// <summary>
    /// Which layers are taken, and in what order. CurrentOnly takes just the current layer.
    /// </summary>
    public enum EnumLayerOrder
    {
        CurrentOnly,
        BottomToTop,
        TopToBottom,
        CurrentFirstTopToBottom,
        CurrentFirstBottomToTop,
    }
    /// <summary>
    /// Which sheets are taken, and in what order.
    /// </summary>
    public enum EnumSheetOrder
    {
        CurrentOnly,
        BottomToTop,
        TopToBottom,

    }
    /// <summary>
    /// How duplicate sheet names are resolved.
    /// </summary>
    public enum SheetsNormalizeMode
    {
        /// <summary>
        /// ユニークな名称になるよう大カッコ付のナンバリングを付加する。
        /// </summary>
        AddSuffixNumber,
        /// <summary>
        /// 同シート名は単一に集約する。
        /// </summary>
        Unification,
        /// <summary>
        /// Names are left as they are.
        /// </summary>
        None,
    }
    /// <summary>
    /// How duplicate layer names are resolved.
    /// </summary>
    public enum LayersNormalizeMode
    {
        /// <summary>
        /// ユニークな名称になるよう大カッコ付のナンバリングを付加する。
        /// </summary>
        AddSuffixNumber,
        /// <summary>
        /// 同レイヤ名は単一に集約する。
        /// </summary>
        Unification,
        /// <summary>
        /// Names are left as they are.
        /// </summary>
        None,
    }
}
