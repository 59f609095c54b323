namespace PreCad.Shape.Style;

/// <summary>
/// 角度寸法における弧の寸法補助線を表す
/// </summary>
public enum ArcExtensionLineMode
{
    /// <summary>
    /// 自動。Modeを参照する。
    /// </summary>
    Auto=0,

    /// <summary>
    /// 角度寸法の場合平行。円寸法の場合、半径方向。
    /// </summary>
    Parallel=1,

    /// <summary>
    /// 半径方向
    /// </summary>
    Radial=2,
    
}
