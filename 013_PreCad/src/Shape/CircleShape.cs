/*
 * Models an ellipse from a center P0, a Radius along its local X axis, a Flatness that sets the Y
 * half-axis to Radius * Flatness, and a rotation Angle in degrees. Drawing, snapping, edit handles
 * and geometric queries first move points into the unrotated local frame and work with the two
 * half-axes there. They then rotate by Angle and offset by P0 to get back. Reading takes styles
 * from the serialize context before tags override them. Matrix transforms pass through an
 * OvalParameter so center, radius, flatness and angle are replaced together.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Snap;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PreCad.Shape
{
  /// <summary>
  /// 円図形
  /// </summary>
  public class CircleShape : CadShape
  {
    ///<summary>Shape name</summary>
    public override string Name => "Circle";
    ///<summary>Abbreviated name</summary>
    public override string ShortName => "C";
    ///<summary>Center of circle</summary>
    public CadPoint P0 { get; set; } = new();
    ///<summary>Radius of circle</summary>
    public double Radius { get; set; }
    ///<summary>Flatness of circle</summary>
    public double Flatness { get; set; } = 1.0;
    ///<summary>Angle of circle</summary>
    public double Angle { get; set; }
    ///<summary>Line style</summary>
    public LineStyle LineStyle { get; set; } = new(-16777216, 0f, LineTypeManager.LineTypeList[0], 0);
    ///<summary>Fill style</summary>
    public FillStyle FillStyle { get; set; } = new();
    ///<summary>Center mark Radius</summary>
    protected float CenterMarkRadius = 4;

    ///<inheritdoc/>
    public override string ToString()
    {
      return $"Circle {P0}R({Radius})F({Flatness})A({Angle})";
    }

    ///<inheritdoc/>
    public override object? GetAttribute(int id)
    {
      // The line style is asked first, and the fill style only when that gives null, so an id both
      // know resolves to the line style.
      object? val = ShapeAttribute.GetAttribute(LineStyle, id);
      if (val != null) { return val; }
      val = ShapeAttribute.GetAttribute(FillStyle, id);
      return val;
    }
    ///<inheritdoc/>
    public override object? SetAttribute(int id, object? attr)
    {
      // A null value is rejected before either style sees it.
      if (attr == null) { return null; }
      object? val = ShapeAttribute.SetAttribute(LineStyle, id, attr);
      if (val != null) { return val; }
      val = ShapeAttribute.SetAttribute(FillStyle, id, attr);
      return val;
    }

    ///<inheritdoc/>
    public override CadShape Create()
    {
      return new CircleShape();
    }

    ///<inheritdoc/>
    public override CadShape Clone()
    {
      var shape = new CircleShape();
      // Values are copied with Set into the new shape's own style and point objects rather than by
      // assigning this shape's references.
      shape.LineStyle.Set(LineStyle);
      shape.FillStyle.Set(FillStyle);
      shape.P0.Set(P0);
      shape.Radius = Radius;
      shape.Flatness = Flatness;
      shape.Angle = Angle;
      return shape;
    }
    ///<inheritdoc/>
    internal override void Write(ParSerializeWriter w, SerializeContext ctx)
    {
      ctx.Write(w, LineStyle);
      ctx.Write(w, FillStyle);
      w.WriteBody(SerializeName, (pw) =>
      {
        pw.WritePoint("p0", P0);
        pw.WriteDouble("r", Radius);
        pw.WriteDouble("f", Flatness, 1.0);
        pw.WriteDouble("a", Angle, 0.0);
      });

    }
    ///<inheritdoc/>
    internal override void Read(ParSerializeReader r, SerializeContext ctx)
    {
      // Styles start from the context's current line and fill styles; any ls, fs or solidStyle tag
      // in the body then overrides them.
      LineStyle.Set(ctx.LineStyle);
      FillStyle.Set(ctx.FillStyle);
      // Both the short tags that Write emits and the longer names are accepted; returning false
      // marks a tag as not handled here.
      r.ReadTags2((x, tag) =>
      {
        switch (tag)
        {
          case "p0": x.ReadPoint(P0); break;
          case "radius": case "r": Radius = x.ReadDouble(); break;
          case "flatness": case "f": Flatness = x.ReadDouble(); break;
          case "angle": case "a": Angle = x.ReadDouble(); break;
          case "ls": case "lineStyle": LineStyle.Read(x); break;
          case "fs": case "fillStyle": FillStyle.Read(x); break;
          case "solidStyle": FillStyle.FillColor = FillColorManager.ReadSolidColor(x); break;
          default: return false;
        }
        return true;
      });
    }

    ///<inheritdoc/>
    internal override bool IsVisibleOnDisplay(DrawContext d)
    {
      if (!base.IsVisibleOnDisplay(d)) { return false; }//<-// not visible
      if (d.Mode == DrawContext.DrawMode.Print) { return true; }//<-// visible
      // On screen both scaled half-axes must exceed 0.4: TranslateScale 2, Radius 1 and Flatness
      // 0.1 give 2 and 0.2, so the shape is skipped.
      var dist = d.TranslateScale * Radius;
      return dist > 0.4 && dist * Flatness > 0.4;
    }
    ///<inheritdoc/>
    public override void OnDraw(Graphics g, DrawContext d)
    {
      if (CadMath.FloatEQ(Radius, 0) || CadMath.FloatEQ(Flatness, 0)) { return; }//<-// no circle
      if (!IsVisibleOnDisplay(d)) { return; }//<-// low precision drawing

      double ray = Radius * Flatness;

      PointF p0 = DrawContext.PaperToCanvas(P0);

      // The state is saved so the translation to the center and the rotation affect only this
      // shape until Restore.
      var gs = g.Save();
      g.TranslateTransform(p0.X, p0.Y);
      if (!CadMath.FloatEQ(Angle, 0))
      {
        g.RotateTransform(DrawContext.PaperToCanvasAngle(Angle));
      }

      // With the center now at the canvas origin, the cached extent is shifted by -P0 and the
      // ellipse is filled from (-Radius, -ray) to (Radius, ray).
      d.Fill(g, FillStyle, GetCachedExtent(d).OffsetRect(-P0),
        (float)Angle, (b) =>
        {
          var screenRect = DrawContext.PaperToCanvas(new CadRect(-Radius, -ray, Radius, ray));
          g.FillEllipse(b, screenRect);
        });

      // divideValue, the segment count per quarter, grows until the sagitta of one segment, Radius
      // * (1 - cos(dd/2)) scaled to canvas, is within CirclePrecision or the display maximum is
      // reached. With Radius * TranslateScale = 100 and precision 0.5, counts 2 to 7 give errors
      // from 7.61 down to 0.629, and 8 gives about 0.482, so 32 points result. If the maximum is 1
      // or less the loop never runs and only the four axis points are set.
      int divideValue = 1;
      double dd = 0;
      double erre = double.MaxValue;
      while (erre > d.CirclePrecision && divideValue < d.MaxDivideValueOfQuaterCircleForDisplay)
      {
        //◎適正分割数の取得
        divideValue++;
        dd = (float)(Math.PI / 2) / divideValue;
        erre = Radius * (1.0 - Math.Cos(dd * 0.5)) * d.TranslateScale;
      }

      // Quarter k spans indices k*divideValue to (k+1)*divideValue; only the first quarter is
      // computed and the others are filled by sign mirroring.
      PointF[] p = new PointF[divideValue * 4];
      for (int i = 1; i < divideValue; i++)
      {
        double th = i * dd;
        // Y is scaled by ray so these points lie on the ellipse.
        p[i] = DrawContext.PaperToCanvas(Math.Cos(th) * Radius, Math.Sin(th) * ray);

        // With d = divideValue, index 2d - i mirrors point i across the Y axis, 2d + i through the
        // center, and 4d - i across the X axis.
        int index = divideValue * 2 - i;
        p[index].X = -p[i].X;
        p[index].Y = p[i].Y;

        index = divideValue * 2 + i;
        p[index].X = -p[i].X;
        p[index].Y = -p[i].Y;

        index = divideValue * 4 - i;
        p[index].X = p[i].X;
        p[index].Y = -p[i].Y;
      }

      // The loop fills only indices strictly inside each quarter, so the four axis ends are set
      // here.
      p[0] = DrawContext.PaperToCanvas(Radius, 0);
      p[divideValue * 2] = DrawContext.PaperToCanvas(-Radius, 0);
      p[divideValue * 1] = DrawContext.PaperToCanvas(0, Radius * Flatness);
      p[divideValue * 3] = DrawContext.PaperToCanvas(0, -Radius * Flatness);
      LineStyle.DrawLines(g, d, p, true);

      DrawCenterMark(g, d);

      g.Restore(gs);
    }
    ///<summary>
    ///Draw center mark
    ///</summary>
    ///<param name="g"></param>
    ///<param name="d"></param>
    protected void DrawCenterMark(Graphics g, DrawContext d)
    {
      // Only Bone mode draws the cross, with half-length CenterMarkRadius / TranslateScale around
      // the local origin, which the earlier translation placed at P0.
      if (d.Mode == DrawContext.DrawMode.Bone)
      {
        //描画開始
        float r = CenterMarkRadius / d.TranslateScale;
        LineStyle.DrawLine(g, d, -r, 0, r, 0);
        LineStyle.DrawLine(g, d, 0, -r, 0, r);
      }
    }
    ///<inheritdoc/>
    public override PolylineShape? GetPolyline(DrawContext d)
    {
      var shape = new PolylineShape();
      // The quadrant count is multiplied by 4 for even spacing over the full turn. Each
      // unit-circle point is scaled by Radius, squashed in Y by Flatness, rotated by Angle and
      // offset to P0, in that order.
      int div = CircleHelper.GetQuadrantDivision(Radius,
        Properties.Settings.Default.CircleToLineDivError,
        Properties.Settings.Default.CircleToLineDivMax) * 4;
      double deltaAngle = 2 * Math.PI / div;
      double rad = CadMath.DegToRad(Angle);

      for (int i = 0; i < div; i++)
      {
        var point = CadPoint.Pole(deltaAngle * i) * Radius;
        point.Magnify(1, Flatness);
        point.Rotate(rad);
        point.Offset(P0);
        shape.AddPoint(point);
      }
      shape.IsClosed = true;
      shape.LineStyle.Set(LineStyle);
      return shape;
    }
    ///<inheritdoc/>
    public override List<CadPoint> GetLineSegment(DrawContext d)
    {
      return GetLineSegment(Properties.Settings.Default.CircleToLineDivError, Properties.Settings.Default.CircleToLineDivMax);
    }

    /// <summary>
    /// Uses the same sampling as GetPolyline but repeats the start point at the end, so the list
    /// has div + 1 points and its consecutive pairs cover every side.
    /// </summary>
    private List<CadPoint> GetLineSegment(double divError, int divPer4)
    {
      List<CadPoint> points = new();
      int div = CircleHelper.GetQuadrantDivision(Radius, divError, divPer4) * 4;
      double deltaAngle = 2 * Math.PI / div;
      double rad = CadMath.DegToRad(Angle);

      for (int i = 0; i < div; i++)
      {
        var point = CadPoint.Pole(deltaAngle * i) * Radius;
        point.Magnify(1, Flatness);
        point.Rotate(rad);
        point.Offset(P0);
        points.Add(point);
      }
      var end = CadPoint.Pole(0) * Radius;
      end.Magnify(1, Flatness);
      end.Rotate(rad);
      end.Offset(P0);
      points.Add(end);

      return points;
    }

    ///<inheritdoc/>
    public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
    {
      // Preference order: an oval copy, then a circle copy only when Flatness is 1, then a
      // polyline, and the generic line split when none apply.
      if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWOVAL))
      {
        shapes.Add(Clone());
        return 1;
      }
      else if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE) && CadMath.FloatEQ(Flatness, 1.0))
      {
        shapes.Add(Clone());
        return 1;
      }
      else if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE))
      {
        PolylineShape? shape = GetPolyline(d);
        if (shape != null)
        {
          shapes.Add(shape);
          return 1;
        }
      }
      return ShapeHelper.GetLineShapeSegemnt(this, d, shapes);
    }

    ///<inheritdoc/>
    internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
    {
      // p is projected radially in the circle frame: rotation and Y squash are undone, the vector
      // is scaled to Radius, then the squash and rotation are redone. A p at the center has no
      // direction and yields null, and the point is returned only if within radius of p.
      double theta = CadMath.DegToRad(Angle);
      CadPoint o = p - P0;
      o.Rotate(-theta);
      o.Magnify(1, 1 / Flatness);
      if (CadMath.FloatEQ(o.Hypot(), 0)) { return null; }
      o.Unit();
      o.Magnify(Radius);
      o.Magnify(1, Flatness);
      o.Rotate(theta);
      var s = o + P0;
      if (CadMath.FloatLE((p - s).Hypot(), radius)) { return s; }
      return null;
    }
    ///<inheritdoc/>
    internal override CadPoint? GetTangentPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend)
    {
      // From the helper's candidates the one nearest p is chosen; null results when there is none
      // or it coincides with the anchor.
      var point = CircleHelper.GetCircleTangentPoint(P0, Radius, Flatness, Angle, anchor);
      int index = PolylineHelper.GetNearIndex(point, p);
      if (index < 0 || CadMath.FloatEQ((anchor - point[index]).Hypot(), 0)) { return null; }
      return point[index];
    }
    ///<inheritdoc/>
    internal override CadPoint? GetOrthogonalPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend = false)
    {
      var point = CircleHelper.GetCircleOrthogonalPoint(P0, Radius, Flatness, Angle, anchor);
      int index = PolylineHelper.GetNearIndex(point, p);
      if (index >= 0)
      {
        return point[index];
      }
      return null;
    }
    ///<inheritdoc/>
    internal override CadPoint? GetOrthogonalVector(DrawContext d, CadPoint p)
    {
      // Same steps as GetTangentVector plus one more 90-degree turn, giving the normal.
      double theta = CadMath.DegToRad(Angle);
      CadPoint o = p - P0;
      o.Rotate(-theta);
      o.Magnify(1, 1 / Flatness);

      if (!CadMath.FloatEQ(o.Hypot(), Radius)) { return null; }
      o.Rotate90();
      o.Magnify(1, Flatness);
      o.Rotate(theta);
      o.Rotate90();
      return o;
    }
    ///<inheritdoc/>
    internal override CadPoint? GetTangentVector(DrawContext d, CadPoint p)
    {
      // p must lie on the curve: after undoing rotation and squash, its distance from the center
      // must equal Radius, else null. The radius turned 90 degrees is the circle's tangent, and
      // redoing squash and rotation maps it to the ellipse's tangent, not of unit length.
      double theta = CadMath.DegToRad(Angle);
      CadPoint o = p - P0;
      o.Rotate(-theta);
      o.Magnify(1, 1 / Flatness);

      if (!CadMath.FloatEQ(o.Hypot(), Radius)) { return null; }
      o.Rotate90();
      o.Magnify(1, Flatness);
      o.Rotate(theta);
      return o;
    }

    ///<inheritdoc/>
    protected override CadRect GetExtent(DrawContext d)
    {
      double theta = CadMath.DegToRad(Angle);
      return ShapeHelper.ArcExtent(P0, Radius, Flatness, theta, 0, 2 * Math.PI);
    }
    ///<inheritdoc/>
    public override CadRect GetExtentWithExtra(DrawContext d)
    {
      // Half the displayed line width is added on every side so thick strokes fall inside.
      double delta = LineStyle.GetDisplayLineWidth(d, true) * 0.5;
      return GetCachedExtent(d).GetInflatedRect(delta, delta);
    }
    ///<inheritdoc/>
    protected override SnapPoint[] GetSnapPointArray(DrawContext d)
    {//◎四角になるように0/90/180/270度の位置に中心点とスナップ点を回転して置く。

      CadPoint[] points =
      {
        new CadPoint(Radius, 0),
        new CadPoint(0, Radius * Flatness),
        new CadPoint(-Radius, 0),
        new CadPoint(0, -Radius * Flatness)
      };
      double theta = CadMath.DegToRad(Angle);
      foreach (var p in points)
      {
        p.Rotate(theta);
        p.Offset(P0);
      }

      return new[]
      {
        new SnapPoint(P0, SnapFlag.Center),
        new SnapPoint(points[0], SnapFlag.Mid),
        new SnapPoint(points[1], SnapFlag.Mid),
        new SnapPoint(points[2], SnapFlag.Mid),
        new SnapPoint(points[3], SnapFlag.Mid),
      };
    }

    ///<inheritdoc/>
    public override double Measure(MeasureType measureType)
    {
      switch (measureType)
      {
        case MeasureType.Length:
          // A round circle uses the exact circumference. An ellipse sums edge lengths of the fine
          // polygon from GetLineSegment(0.1, 360). prev starts at the last point, which equals the
          // first, so the first step adds zero.
          if (CadMath.FloatEQ(Flatness, 1.0))
          {
            return 2.0 * Math.PI * Radius;
          }
          else
          {
            var p = GetLineSegment(0.1, 360);
            CadPoint prev = p[^1];
            double length = 0;
            foreach (var point in p)
            {
              length += (point - prev).Hypot();
              prev = point;
            }
            return length;
          }
        case MeasureType.Area:
          // π times both half-axes; Radius 2 and Flatness 0.5 give 2π.
          return Math.PI * Radius * Radius * Flatness;
        case MeasureType.Angle:
          if (Flatness == 1.0)
          {
            return 0;//円描画のときは角度を適用しない。
          }
          return Angle;
        default: return 0;
      }
    }
    ///<inheritdoc/>
    public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
    {
      Transform(m);

      if (withLine)
      {
        LineStyle.TransformWithParameter(m);
        FillStyle.TransformWithParameter(m);
      }
    }
    ///<inheritdoc/>
    public override void Transform(TransformMatrix m)
    {
      // The matrix is applied to the whole parameter set, and SetOvalParameter writes it back and
      // invalidates.
      OvalParameter p = GetOvalParameter();
      p.Transform(m);
      SetOvalParameter(p);
    }
    ///<inheritdoc/>
    public override bool IsValid(DrawContext d)
    {
      // Requires finite values and a nonzero radius and flatness, the same zero cases that OnDraw
      // skips.
      if (!P0.IsFinite()) { return false; }
      if (!double.IsFinite(Radius)) { return false; }
      if (!double.IsFinite(Angle)) { return false; }
      if (!double.IsFinite(Flatness)) { return false; }
      if (CadMath.FloatEQ(Radius, 0) || CadMath.FloatEQ(Flatness, 0)) { return false; }
      return LineStyle.IsValid();
    }
    ///<inheritdoc/>
    protected override int NumEditPoint()
    {//◎4方向とセンターのハンドル。
      return 5;
    }
    ///<inheritdoc/>
    protected override CadPoint GetEditPoint(int i, DrawContext d)
    {
      // Handles 0 to 3 are the +X, +Y, -X and -Y axis ends in the local frame; 4 and any other
      // index give the center.
      double theta = CadMath.DegToRad(Angle);
      CadPoint p1 = new(Radius, 0);
      CadPoint p2 = new(0, Radius * Flatness);
      return i switch
      {
        0 => P0 + p1.RotatePoint(theta),
        1 => P0 + p2.RotatePoint(theta),
        2 => P0 - p1.RotatePoint(theta),
        3 => P0 - p2.RotatePoint(theta),
        _ => P0,
      };
    }
    ///<inheritdoc/>
    protected override int SetEditPoint(int i, CadPoint p, DrawContext d, bool isIsometric)
    {
      Invalidate();

      double theta = CadMath.DegToRad(Angle);
      CadPoint q = (p - P0).RotatePoint(-theta);
      switch (i)
      {
        case 0:
        case 2:
          // Radius becomes |q.X|. Unless isometric, Flatness is recomputed to keep the Y
          // half-axis: Radius 10 and Flatness 0.5 give ry 5, and dragging to q.X 20 gives Radius
          // 20 and Flatness 0.25.
          if (!CadMath.FloatEQ(q.X, 0)) // 同じ位置のエディットフォームに跨いだ場合は動かない
          {
            double ry = Radius * Flatness;
            Radius = Math.Abs(q.X);
            if (!isIsometric)
            {
              Flatness = ry / Radius;
            }
            // A negative q.X means the handle crossed the center, so the opposite index (0 and 2
            // swapped) is returned and the drag goes on with that handle.
            if (q.X < 0)
            {
              return (i + 2) & 3;
            }
          }
          break;
        case 1:
        case 3:
          if (!CadMath.FloatEQ(q.Y, 0))
          {
            // Isometric keeps Flatness and solves Radius from the Y half-axis; otherwise only
            // Flatness changes.
            if (isIsometric)
            {
              Radius = Math.Abs(q.Y / Flatness);
            }
            else
            {
              Flatness = Math.Abs(q.Y) / Radius;
            }
            if (q.Y < 0)
            {
              return (i + 2) & 3;
            }
          }
          break;
        case 4: P0.Set(p); break;
        default: break;
      }
      return i;
    }

    /// <summary>
    /// 楕円パラメータの取得
    /// </summary>
    /// <returns></returns>
    public OvalParameter GetOvalParameter()
    {
      return new OvalParameter(P0.Copy(), Radius, Flatness, Angle);
    }
    /// <summary>
    /// 楕円パラメータの設定
    /// </summary>
    /// <param name="param"></param>
    public void SetOvalParameter(OvalParameter param)
    {
      P0.Set(param.P0);
      Radius = param.Radius;
      Flatness = param.Flatness;
      Angle = param.Angle;
      Invalidate();
    }
    /// <summary>
    /// The same curve as a Bezier shape (an arc keeps its ends and arrows).
    /// </summary>
    public BezierShape? CurveToBezierShape()
    {
      return ShapeConverters.CurveToBezierShape(this);
    }
    /// <summary>
    /// 円パラメータの取得
    /// </summary>
    /// <returns></returns>
    public CircleParameter GetCircleParameter()
    {
      return new CircleParameter(P0.Copy(), Radius);
    }
    /// <summary>
    /// 円パラメータの設定
    /// </summary>
    /// <param name="param"></param>
    public void SetCircleParameter(CircleParameter param)
    {
      // Flatness and Angle are left unchanged.
      P0.Set(param.P0);
      Radius = param.Radius;
      Invalidate();
    }
  }
}
