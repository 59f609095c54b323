/*
 * Defines a bit-flag set naming shape kinds and text parts, and a nine-position anchor enum for
 * placing shapes.
 */
using System;

namespace PreCad.Shape
{
    /// <summary>
    /// Each member except NONE is a distinct single bit, so members combine with bitwise OR and are
    /// tested with AND. For example, ALLOWARROW | ALLOWCIRCLE is 0x1 | 0x4 = 0x5. NONE is 0 and
    /// sets no bit.
    /// </summary>
    [Flags]
    public enum ShapeSegment
    {
        SHAPESEGMENT_NONE = 0x00 /*00000000*/,
        SHAPESEGMENT_ALLOWARROW = 0x00000001 /*00000001*/, // 矢印
        SHAPESEGMENT_ALLOWOVAL = 0x00000002 /*00000010*/, //楕円
        SHAPESEGMENT_ALLOWCIRCLE = 0x00000004 /*00000100*/, //円
        SHAPESEGMENT_ALLOWARC = 0x00000008 /*00001000*/, // 円弧
        SHAPESEGMENT_ALLOWCIRCLEARC = 0x00000010 /*00010000*/,
        SHAPESEGMENT_ALLOWPOLYLINE = 0x00000020 /*00100000*/, // ポリライン
        SHAPESEGMENT_ALLOWGROUP = 0x00000040 /*01000000*/, //グループ
        SHAPESEGMENT_ALLOWMULTITEXT = 0x00000080 /*10000000*/, // テキスト
        SHAPESEGMENT_ALLOWMARKER = 0x00000100 /*100000000*/, // マーカー
        SHAPESEGMENT_ALLOWSPLINE = 0x00000200 /*1000000000*/, // スプライン
        SHAPESEGMENT_ALLOWBEZIER = 0x00000400 /*10000000000*/, // ベジェ
        SHAPESEGMENT_ALLOWPATH = 0x00000800 /*100000000000*/, // パス
        SHAPESEGMENT_ALLOWDIMENSION = 0x00001000 /*1000000000000*/, // 寸法
        SHAPESEGMENT_ALLOWRADIUS = 0x00002000 /*10000000000000*/, // 半径寸法
        SHAPESEGMENT_ALLOWDIAMETER = 0x00004000 /*100000000000000*/, // 直径寸法
        SHAPESEGMENT_ALLOWANGLE = 0x00008000 /*1000000000000000*/, // 角度寸法
        SHAPESEGMENT_ALLOWLEADER = 0x00010000 /*10000000000000000*/, // 引き出し線
        SHAPESEGMENT_ALLOWBALLOON = 0x00020000 /*100000000000000000*/, // 風船
        SHAPESEGMENT_ALLOWARCDIMENSION = 0x00040000 /*1000000000000000000*/, // 円弧寸法
        SHAPESEGMENT_ALLOWTEXTBACKGROUND = 0x00080000 /*10000000000000000000*/, // テキスト背景を分ける
        SHAPESEGMENT_ALLOWTEXTFRAMEBORDER = 0x00100000 /*100000000000000000000*/, // テキスト枠線を分ける
    }

    /// <summary>
    /// Values run row by row from bottom to top, and left to right within a row, so value = 3 × row
    /// + column, with row 0 at the bottom and column 0 at the left. For example, TopCenter is 3 × 2
    /// + 1 = 7.
    /// </summary>
    public enum ShapeBasis
    {
        BottomLeft = 0x00,
        BottomCenter = 0x01,
        BottomRight = 0x02,
        CenterLeft = 0x03,
        Center = 0x04,
        CenterRight = 0x05,
        TopLeft = 0x06,
        TopCenter = 0x07,
        TopRight = 0x08
    }
}
