/*
 * Optional capabilities a CadShape can expose: splitting into child shapes for a draw context,
 * editable text with a style, line, arrow and fill styles for open curves, and vertex removal or
 * insertion near a point.
 */
using System.Collections.Generic;
using CadMath2D;
using PreCad.Shape.Style;

namespace PreCad.Shape {
    public interface IComposedShape {
        IReadOnlyList<CadShape> GetShapes(DrawContext d);
    }

    public interface ITextShape {
        string Text { get; set; }
        TextStyle TextStyle { get; set; }
    }

    /// <summary>
    /// <b>カーブ型図形のインターフェース。</b><br/>
    /// 開いた図形であってかつ線と塗りのスタイルを持つ図形に付与する。
    /// 閉じた図形 (図形の始点と終点が一致する図形) にはこのインターフェースを使ってはいけない。
    /// </summary>
    public interface IOpenFillableCurve {
        LineStyle LineStyle { get; set; }
        ArrowStyle StartArrowStyle { get; set; }
        ArrowStyle EndArrowStyle { get; set; }
        FillStyle FillStyle { get; set; }
    }

    public interface IVertexEditable
    {
        bool CanRemove();

        bool RemoveNearVertex(CadPoint p);
        
        bool InsertNearVertex(CadPoint p);
    }
}
