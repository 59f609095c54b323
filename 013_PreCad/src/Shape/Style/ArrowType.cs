/*
 * Arrowhead shapes for line ends, and where a dimension places its arrows. Auto puts them inside
 * or outside depending on the available space, while the other two modes force one side.
 */
namespace PreCad.Shape.Style {
    public enum ArrowType {
        None,
        OpenArrow,
        UnfilledArrow,
        FilledArrow,
        Circle,
        FilledCircle,
        Box,
        FilledBox,
        Slash,
        Integral
    }

    public enum DimensionArrowMode {
        /// <summary>
        /// 通常モード。矢印を入れるスペースがある場合内部、ない場合外部矢印を出す。
        /// </summary>
        Auto=0,

        /// <summary>
        /// 常に内部矢印
        /// </summary>
        Inner=1,

        /// <summary>
        /// 常に外部矢印
        /// </summary>
        Outer=2

    }
}
