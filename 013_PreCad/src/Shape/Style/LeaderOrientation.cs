namespace PreCad.Shape.Style;

/// <summary>
/// 引き出し線の向きを列挙する。
/// </summary>
public enum LeaderOrientation
{
    /// <summary>
    /// 水平
    /// </summary>
    Horizontal=0,

    /// <summary>
    /// 平行
    /// </summary>
    Parallel=1
}
