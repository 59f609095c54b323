using PreCad.Shape;

namespace PreCad.Plugin
{
    /// <summary>
    /// C# 9.0 未満の互換性のため、Readonly record ではない、Dto クラスを使っています。
    /// 
    /// 図形オブジェクトと、図形を配置するレイヤー名。
    /// </summary>
    public class ShapeLayerNamePair
    {
        /// <summary>
        /// 図形オブジェクト
        /// </summary>
        public CadShape Shape;
        /// <summary>
        /// 図形を配置するレイヤー名
        /// </summary>
        public string LayerName;

        /// <summary>
        /// ShapeLayerNamePair クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="shape">図形オブジェクト</param>
        /// <param name="layerName">図形を配置するレイヤー名。<see langword="null"/> ならカレントレイヤーに配置。</param>
        public ShapeLayerNamePair(CadShape shape, string layerName = null)
        {
            Shape = shape;
            LayerName = layerName;
        }
    }
}
