using CadMath2D;
namespace ExchangeEmf;

/// <summary>
/// グラフィックスステート
/// グラフィックスにおいて現在の状態を記憶する
/// </summary>
internal class GraphicsState
{
    /// <summary>
    /// 変形
    /// </summary>
    public TransformMatrix TransformMatrix;
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="dpm"></param>
    public GraphicsState(double dpm)
    {
        // Scaling by 1/dpm turns device pixels into millimetres, so with 4 dots per millimetre, 40
        // pixels become 10.
        this.TransformMatrix = TransformMatrix.CreateScaleMatrix(1.0 / dpm, 1.0 / dpm);
    }
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public GraphicsState()
    {
        this.TransformMatrix = new TransformMatrix();
    }
    /// <summary>
    /// コピー
    /// </summary>
    /// <returns></returns>
    public GraphicsState Copy()
    {
        // The matrix is copied so a pushed state can change without altering the saved one.
        return new GraphicsState
        {
            TransformMatrix = this.TransformMatrix.Copy()
        };
    }
}
