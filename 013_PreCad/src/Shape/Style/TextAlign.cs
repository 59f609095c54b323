using System.Xml.Serialization;
using CadMath2D;

namespace PreCad.Shape.Style;

/// <summary>
/// テキストのアライン
/// </summary>
public enum TextAlign
{
    /// <summary>
    /// 行の左右位置はバラバラ 
    /// </summary>
    Regular = 0,
    /// <summary>
    /// 行は左右ともセンタリング 
    /// </summary>
    Center = 1,
    /// <summary>
    /// 行は左右ともに右に寄せる 
    /// </summary>
    Far = 2,
    /// <summary>
    /// 行は左右ともに広がる
    /// </summary>
    Justify = 3,
    /// <summary>
    /// 未実装。 
    /// </summary>
    Distribute = 4
}
