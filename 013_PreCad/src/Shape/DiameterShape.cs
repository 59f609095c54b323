/*
 * Represents a diameter dimension between P0 and P1, with its text at fraction TextPosition along
 * the line from P0 to P1 and offset to the side. CreateShapes builds child shapes on request: a
 * text shape, any tolerance shape, and up to three lines from the four points of CreateOutline.
 * Arrow styles, text offset and line extension live in the DiameterStyle held as DimensionStyle,
 * so the arrow properties read and write that style.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Snap;
using System;
using System.Collections.Generic;

namespace PreCad.Shape
{
  /// <summary>
  /// 直径寸法図形
  /// </summary>
  public class DiameterShape : DimensionShapeBase
  {
    ///<inheritdoc/>
    public override string Name => "Diameter";
    ///<inheritdoc/>
    public override string ShortName => "Dia";
    ///<summary>Point of start</summary>
    public CadPoint P0 { get; set; } = new();
    ///<summary>Point of target</summary>
    public CadPoint P1 { get; set; } = new();
    ///<inheritdoc/>
    public override DimensionStyleBase DimensionStyle { get; } = new DiameterStyle();
    ///<summary>Start arrow style</summary>
    public ArrowStyle StartArrowStyle { get => GetDiameterStyle().StartArrowStyle; set => GetDiameterStyle().StartArrowStyle.Set(value); }
    ///<summary>End arrow style</summary>
    public ArrowStyle EndArrowStyle { get => GetDiameterStyle().EndArrowStyle; set => GetDiameterStyle().EndArrowStyle.Set(value); }
    /// <summary>
    /// 直径寸法線スタイルの取得
    /// </summary>
    /// <returns></returns>
    public DiameterStyle GetDiameterStyle() => (DiameterStyle)DimensionStyle;
    ///<inheritdoc/>
    public override object? GetAttribute(int id)
    {
      // Diameter style attributes take precedence; the base class is asked only when the style
      // returns null.
      var val = ShapeAttribute.GetAttribute(GetDiameterStyle(), id);
      if (val != null) { return val; }
      return base.GetAttribute(id);
    }
    ///<inheritdoc/>
    public override object? SetAttribute(int id, object? attr)
    {
      if (attr == null) { return null; }
      var val = ShapeAttribute.SetAttribute(GetDiameterStyle(), id, attr);
      if (val != null) { return val; }
      return base.SetAttribute(id, attr);
    }
    ///<inheritdoc/>
    public override CadShape Clone()
    {
      var shape = new DiameterShape();
      shape.P0.Set(P0);
      shape.P1.Set(P1);
      // Copy fills the clone's remaining state after the two points.
      Copy(shape);
      return shape;
    }
    ///<inheritdoc/>
    public override CadShape Create()
    {
      return new DiameterShape();
    }
    ///<inheritdoc/>
    internal override bool ReadParams(ParSerializeReader r, string tag)
    {
      switch (tag)
      {
        case "p0": P0 = r.ReadPoint(); return true;
        case "p1": P1 = r.ReadPoint(); return true;
        default: return false;
      }
    }

    ///<inheritdoc/>
    internal override void WriteParams(ParSerializeWriter w)
    {
      w.WritePoint("p0", P0);
      w.WritePoint("p1", P1);
    }
    ///<inheritdoc/>
    public override void Transform(TransformMatrix m)
    {
      P0 = m * P0;
      P1 = m * P1;
      Invalidate();
    }
    ///<inheritdoc/>
    public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
    {
      // The angle comes from the untransformed points, so this must run before Transform moves
      // them.
      var (_, angle) = ShapeHelper.GetDimensionPoint(P0, P1, TextPosition, DimensionStyle.TextOffset);

      // Only the linear part of the matrix affects lengths, so translation is left out.
      Matrix2D m2 = new(m.A, m.B, m.C, m.D);
      TextShape.TransformTextStyle(TextStyle, TextStyle.FontHeight, TextStyle.FontHeight, angle, m2);
      CadPoint unit = (P1 - P0).UnitPoint();
      var ds = (DiameterStyle)DimensionStyle;
      // TextOffset runs perpendicular to the line and DimensionLineExtension along it. Each is
      // built as a vector, mapped by the matrix, and its new length stored, so a uniform scale of
      // 2 turns an offset of 3 into 6.
      CadPoint p0 = unit.RotatePoint(Math.PI / 2) * ds.TextOffset;
      CadPoint p1 = unit * ds.DimensionLineExtension;
      var v0 = m2 * p0;
      var v1 = m2 * p1;
      ds.TextOffset = (float)v0.Hypot();
      ds.DimensionLineExtension = (float)v1.Hypot();

      Transform(m);

      if (withLine)
      {
        LineStyle.TransformWithParameter(m);
        StartArrowStyle.TransformWithParameter(m);
        EndArrowStyle.TransformWithParameter(m);
        FillStyle.TransformWithParameter(m);
      }
    }
    ///<inheritdoc/>
    public override void Scale(CadPoint p0, double mx, double my)
    {
      P0.Magnify(p0, mx, my);
      P1.Magnify(p0, mx, my);
      Invalidate();
    }
    ///<inheritdoc/>
    public override void Offset(CadPoint dp)
    {
      P0 += dp;
      P1 += dp;
      Invalidate();
    }
    ///<inheritdoc/>
    public override void Rotate(CadPoint p0, double rad)
    {
      P0.Rotate(p0, rad);
      P1.Rotate(p0, rad);
      Invalidate();
    }
    ///<inheritdoc/>
    public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
    {
      if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWDIAMETER))
      {
        shapes.Add(Clone());
        return 1;
      }
      return base.GetShapeSegment(d, shapes, flag);
    }
    ///<inheritdoc/>
    protected override int NumHandle()
    {
      return 3;
    }
    ///<inheritdoc/>
    protected override CadPoint GetHandle(int i, DrawContext d)
    {
      // Handle 2 lies on the line at TextPosition; any index other than 1 or 2 gives P0.
      return i switch
      {
        1 => P1,
        2 => (P1 - P0) * TextPosition + P0,
        _ => P0
      };
    }
    ///<inheritdoc/>
    protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
    {
      Invalidate();
      switch (i)
      {
        case 0: P0.Set(p); break;
        case 1: P1.Set(p); break;
        // The helper turns the dragged point into a new text position.
        case 2: DimensionShapeHelper.SetDimensionTextPoint(this, P0, P1, p); break;
        default: break;
      }
      return i;
    }
    ///<inheritdoc/>
    protected override SnapPoint[] GetSnapPointArray(DrawContext d)
    {
      return new[]
      {
        new SnapPoint(P0, SnapFlag.Vertex),
        new SnapPoint(P1, SnapFlag.Vertex)
      };
    }
    ///<inheritdoc/>
    protected override CadShapeArray CreateShapes(DrawContext d)
    {
      var ds = (DiameterStyle)DimensionStyle;

      CadShapeArray array = new();
      var o = CreateOutline();
      TextShape textShape = CreateTextShape(d);
      array.Add(textShape);
      AddToleranceShape(d, array, textShape);
      // l0 is the dimension line from P0 to P1; l1 runs from P0 out to Points[0], and l2 from P1
      // out to Points[3].
      LineShape l0 = new();
      l0.LineStyle.Set(LineStyle);
      l0.P0.Set(o.Points[1]);
      l0.P1.Set(o.Points[2]);
      LineShape l1 = new();
      l1.LineStyle.Set(LineStyle);
      l1.P0.Set(o.Points[1]);
      l1.P1.Set(o.Points[0]);
      LineShape l2 = new();
      l2.LineStyle.Set(LineStyle);
      l2.P0.Set(o.Points[2]);
      l2.P1.Set(o.Points[3]);

      // With inner arrows (Inner mode, or Auto with the text between the ends) l0 carries both.
      // Otherwise they go on the starts of the outer lines at P0 and P1.
      bool i = this.TextPosition is >= 0 and <= 1;//寸法線の範囲内の場合はtrue。
      if (ds.ArrowMode == DimensionArrowMode.Inner || ds.ArrowMode == DimensionArrowMode.Auto && i)
      {
        l0.StartArrowStyle.Set(StartArrowStyle);
        l0.EndArrowStyle.Set(EndArrowStyle);
      }
      else
      {
        l1.StartArrowStyle.Set(StartArrowStyle);
        l2.StartArrowStyle.Set(EndArrowStyle);
      }

      // Lines that fail IsValid are left out of the array.
      if (l0.IsValid(d)) { array.Add(l0); }
      if (l1.IsValid(d)) { array.Add(l1); }
      if (l2.IsValid(d)) { array.Add(l2); }
      return array;
    }
    ///<summary>
    ///寸法線、補助線外形線計算用クラス
    ///</summary>
    public class Outline
    {
      ///<summary>point array</summary>
      ///<remarks>
      ///0:Base,1:Start,2:End,3:Extended
      ///</remarks>
      public CadPoint[] Points = new CadPoint[4];
      ///<summary>TextPoint</summary>
      public CadPoint TextPoint = new();
    }
    /// <summary>
    /// 直径スタイル図形計算用の外形点を作成する
    /// </summary>
    /// <returns></returns>
    public Outline CreateOutline()
    {
      var outline = new Outline();
      var style = (DiameterStyle)DimensionStyle;

      // Points[0] and Points[3] start equal to the ends, so the outer lines have zero length
      // unless moved below.
      outline.Points[1] = P0.Copy();
      outline.Points[2] = P1.Copy();
      outline.Points[0] = P0.Copy();
      outline.Points[3] = P1.Copy();//表示に合わせてポイントを動かす 

      CadPoint vec = P1 - P0;
      // TextPoint uses the full vector; vec is normalised afterwards so the extensions use unit
      // steps.
      outline.TextPoint.Set(vec * TextPosition + P0);
      vec.Unit();

      // Text before P0: the P0 side reaches the text, and unless arrows are Inner the P1 side is
      // extended. With P0 (0,0), P1 (10,0), TextPosition -0.2 and extension 2, Points[0] is (-2,0)
      // and Points[3] is (12,0).
      if (TextPosition < 0)
      {
        outline.Points[0] = outline.TextPoint;
        if (style.ArrowMode != DimensionArrowMode.Inner)
        {
          outline.Points[3] = P1 + vec * style.DimensionLineExtension;
        }
      }
      else if (TextPosition > 1)
      {
        // Mirrors the case above for text beyond P1.
        outline.Points[3] = outline.TextPoint;
        if (style.ArrowMode != DimensionArrowMode.Inner)
        {
          outline.Points[0] = P0 - vec * style.DimensionLineExtension;
        }
      }
      else
      {
        // With the text between the ends, only Outer mode adds extensions, on both sides.
        if (style.ArrowMode == DimensionArrowMode.Outer)
        {
          outline.Points[0] = P0 - vec * style.DimensionLineExtension;
          outline.Points[3] = P1 + vec * style.DimensionLineExtension;
        }
      }
      return outline;
    }
    private TextShape CreateTextShape(DrawContext d)
    {
      TextShape tshape = new();
      tshape.Basis = ShapeBasis.BottomCenter;//下辺センターを寸法値の起点に。

      // The helper gives the side-offset text point and the line's angle.
      var (pp, pa) = ShapeHelper.GetDimensionPoint(P0, P1, TextPosition, DimensionStyle.TextOffset);
      tshape.P0.Set(pp);
      tshape.Angle = pa;

      // The paper distance is converted to the style's UnitOfLength. With auto dimension on, the
      // formatted value replaces Text; otherwise the stored Text is used.
      var length = d.PaperToDoc((P1 - P0).Hypot(), GetDiameterStyle().UnitOfLength);
      //文字列
      if (EnableAutoDimension)
      {
        Text = DimensionStyle.FormatStyle.Convert(length);
      }
      tshape.Text = Text;
      tshape.TextStyle.Set(DimensionStyle.TextStyle);
      tshape.FillStyle.Set(FillStyle);
      tshape.InitSize(d);
      return tshape;
    }
  }
}
