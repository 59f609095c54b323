/*
 * Converts SXF drawing elements, read from an SxfDocument, into PreCad shapes, each paired with
 * its layer number. ConvertShape is the single entry point: it dispatches on the concrete Sxf type
 * and returns zero, one or two LayerShape entries. Color, line width, line type and font IDs are
 * resolved through the document's lookup tables by small helpers. Composite curves and figure
 * definitions are resolved through the document and converted by calling ConvertShape again, so
 * nested figures and curve members go through the same path. Text measurement needs the host's
 * draw context, which is used to fit widths to the source sizes.
 */
using CadMath2D;
using CadMath2D.Hatching;
using CadMath2D.Parameters;
using CadMath2D.Path;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Utility;
using SfcHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExchangeSfc
{
    /// <summary>
    /// Holds one host and one document for its lifetime, so one instance serves one import; all
    /// table lookups and referenced curves or figures come from that document.
    /// </summary>
    internal class SfcToPreCadConverter
    {
        /// <summary>
        /// Convert形の経路分割数
        /// </summary>
        private int mDivPath = 40;

        /// <summary>
        /// Supplies the draw context that text shapes are measured against when their width scale
        /// is derived.
        /// </summary>
        private IImportPluginHost mHost;
        /// <summary>
        /// Source of the color, line width, line type and font tables, and of the composite curves
        /// and figure definitions that shapes refer to by ID or name.
        /// </summary>
        private SxfDocument mDoc;

        public SfcToPreCadConverter(IImportPluginHost host, SxfDocument doc)
        {
            mHost = host;
            mDoc = doc;
        }

        /// <summary>
        /// Shapeを変換し、レイヤ毎に配置した物体を返す
        /// </summary>
        /// <param name="sxfShape"></param>
        /// <returns></returns>
        public LayerShape[] ConvertShape(SxfShape sxfShape)
        {
            if (sxfShape is SxfPointMarker pointMarker)
            {
                var marker = new MarkerShape();
                marker.P0.Set(pointMarker.StartX, pointMarker.StartY);
                marker.Angle = pointMarker.RotateAngle;
                // Marker size is 2.5 times the SXF scale, so a scale of 2 gives a size of 5.
                marker.MarkerStyle.Size = (float)(2.5 * pointMarker.Scale);
                int color = ConvertColor(pointMarker.Color);
                marker.SetLineColor(color);
                // Marker codes 1 to 7 pick a named marker style; any other code falls back to the
                // same "x" style as code 7.
                string markerName = pointMarker.MarkerCode switch
                {
                    1 => "asterisk",
                    2 => "circle",
                    3 => "dot",
                    4 => "plus",
                    5 => "square",
                    6 => "triangle",
                    7 => "x",
                    _ => "x",
                };
                marker.MarkerStyle.TypeName = markerName;
                return [new LayerShape(sxfShape.Layer, marker)];
            }
            else if (sxfShape is SxfLineShape sxfLine)
            {
                var l = new LineShape();
                l.P0.Set(ConvertPoint(sxfLine.StartX, sxfLine.StartY));
                l.P1.Set(ConvertPoint(sxfLine.EndX, sxfLine.EndY));
                SetLineStyle(l, sxfLine.Color, sxfLine.LineType, sxfLine.LineWidth);
                return [new LayerShape(sxfShape.Layer, l)];
            }
            else if (sxfShape is SxfPolylineShape polyline)
            {
                var pl = new PolylineShape();
                for (int i = 0; i < polyline.VertexX.Count; i++)
                {
                    pl.AddPoint(ConvertPoint(polyline.VertexX[i], polyline.VertexY[i]));
                }
                SetLineStyle(pl, polyline.Color, polyline.LineType, polyline.LineWidth);
                return [new LayerShape(sxfShape.Layer, pl)];
            }
            else if (sxfShape is SxfCircleShape circle)
            {
                var c = new CircleShape();
                c.P0.Set(ConvertPoint(circle.CenterX, circle.CenterY));
                c.Radius = circle.Radius;
                SetLineStyle(c, circle.Color, circle.LineType, circle.LineWidth);
                return [new LayerShape(sxfShape.Layer, c)];
            }
            else if (sxfShape is SxfArcShape arc)
            {
                var a = new ArcShape();
                a.P0.Set(ConvertPoint(arc.CenterX, arc.CenterY));
                a.Radius = arc.Radius;
                a.StartAngle = arc.StartAngle;
                // Direction 0 sweeps from StartAngle to EndAngle; any other value takes the
                // difference the other way round and negates it, giving a negative sweep in the
                // opposite direction.
                if (arc.Direction == 0)
                {
                    a.SweepAngle = CadMath.SubtractAngleDeg(arc.EndAngle, arc.StartAngle);
                }
                else
                {
                    a.SweepAngle = -CadMath.SubtractAngleDeg(arc.StartAngle, arc.EndAngle);
                }
                SetLineStyle(a, arc.Color, arc.LineType, arc.LineWidth);
                return [new LayerShape(sxfShape.Layer, a)];
            }
            else if (sxfShape is SxfEllipseShape ellipse)
            {
                // A zero radius on either axis yields no shape, which also keeps the flatness
                // division below from dividing by zero.
                if (CadMath.FloatEQ(ellipse.RadiusX, 0) || CadMath.FloatEQ(ellipse.RadiusY, 0))
                {
                    return [];
                }
                var e = new CircleShape();
                e.P0.Set(ConvertPoint(ellipse.CenterX, ellipse.CenterY));
                e.Radius = ellipse.RadiusX;
                // The ellipse is a circle of radius RadiusX squashed by the axis ratio; RadiusX 10
                // and RadiusY 5 give a flatness of 0.5.
                e.Flatness = ellipse.RadiusY / ellipse.RadiusX;
                e.Angle = ellipse.RotateAngle;
                SetLineStyle(e, ellipse.Color, ellipse.LineType, ellipse.LineWidth);
                return [new LayerShape(sxfShape.Layer, e)];
            }
            else if (sxfShape is SxfEllipseArcShape ellipseArc)
            {
                if (CadMath.FloatEQ(ellipseArc.RadiusX, 0) || CadMath.FloatEQ(ellipseArc.RadiusY, 0))
                {
                    return [];
                }
                var e = new ArcShape();
                e.P0.Set(ConvertPoint(ellipseArc.CenterX, ellipseArc.CenterY));
                e.Radius = ellipseArc.RadiusX;
                e.Flatness = ellipseArc.RadiusY / ellipseArc.RadiusX;
                e.Angle = ellipseArc.RotateAngle;
                // For the reverse direction the start moves to EndAngle and the sweep runs back to
                // StartAngle, so the same arc is described with a positive-direction sweep.
                if (ellipseArc.Direction == 0)
                {
                    e.StartAngle = ellipseArc.StartAngle;
                    e.SweepAngle = CadMath.SubtractAngleDeg(ellipseArc.EndAngle, ellipseArc.StartAngle);
                }
                else
                {
                    e.StartAngle = ellipseArc.EndAngle;
                    e.SweepAngle = CadMath.SubtractAngleDeg(ellipseArc.StartAngle, ellipseArc.EndAngle);
                }
                SetLineStyle(e, ellipseArc.Color, ellipseArc.LineType, ellipseArc.LineWidth);
                return [new LayerShape(sxfShape.Layer, e)];
            }
            else if (sxfShape is SxfTextShape text)
            {
                var t = new TextShape();
                t.Text = text.Str;
                t.P0.Set(text.TextX, text.TextY);
                t.Angle = text.Angle;
                // Direct value 2 marks vertical text; in that case the SXF width is used as the
                // font height and the SXF height is fitted as the width scale below.
                bool vertical = text.Direct == 2;
                t.TextStyle.IsTextVertical = vertical;
                t.TextStyle.FontHeight = (float)(vertical ? text.Width : text.Height);
                t.TextStyle.FontName = ConvertTextFont(text.Font);
                t.TextStyle.FontSpace = (float)text.Spc;
                t.TextStyle.FontSlantAngle = (float)text.Slant;
                SetTextColor(t, text.Color);

                // 基準点の設定
                t.Basis = text.BPnt switch
                {
                    1 => ShapeBasis.TopLeft,
                    2 => ShapeBasis.TopCenter,
                    3 => ShapeBasis.TopRight,
                    4 => ShapeBasis.CenterLeft,
                    5 => ShapeBasis.Center,
                    6 => ShapeBasis.CenterRight,
                    7 => ShapeBasis.BottomLeft,
                    8 => ShapeBasis.BottomCenter,
                    9 => ShapeBasis.BottomRight,
                    _ => ShapeBasis.TopLeft,
                };

                // 高さと幅の設定（高さが異なる場合、１が何低減しているので、書式で調整する）
                t.InitSize(mHost.DrawContext);
                var rect = t.GetOriginalTextArea(mHost.DrawContext);
                // The scale stretches the measured text to the SXF size along its run; for
                // horizontal text with Width 40 and a measured width of 32 the scale is 1.25.
                if (vertical)
                {
                    t.TextStyle.FontWidthScale = (float)(text.Height / rect.Height());
                }
                else
                {
                    t.TextStyle.FontWidthScale = (float)(text.Width / rect.Width());
                }
                return [new LayerShape(sxfShape.Layer, t)];
            }
            else if (sxfShape is SxfSplineShape spline)
            {
                var s = new BezierShape();
                // (制御点 + 接点) * 3n +開始点
                if (spline.VertexX.Count < 4)
                {
                    return [];
                }
                int endIndex = Math.Min(spline.VertexX.Count, spline.VertexY.Count);
                s.AddPoint(ConvertPoint(spline.VertexX[0], spline.VertexY[0]));
                // Each step consumes three points after the start point. With 7 vertices, i is 0
                // and then 3, giving two curves. With 6 vertices only i = 0 runs, so vertices 4
                // and 5 are not used.
                for (int i = 0; i < endIndex - 3; i += 3)
                {
                    var p0 = ConvertPoint(spline.VertexX[i + 1], spline.VertexY[i + 1]);
                    var p1 = ConvertPoint(spline.VertexX[i + 2], spline.VertexY[i + 2]);
                    var p2 = ConvertPoint(spline.VertexX[i + 3], spline.VertexY[i + 3]);
                    s.AddCurve(p0, p1, p2);
                }
                SetLineStyle(s, spline.Color, spline.LineType, spline.LineWidth);
                return [new LayerShape(sxfShape.Layer, s)];
            }
            else if (sxfShape is SxfLinearDimShape linearDim)
            {
                var p1div = ConvertPoint(linearDim.Ho1X0, linearDim.Ho1Y0); //原点
                var p1 = ConvertPoint(linearDim.Ho1X1, linearDim.Ho1Y1);    // 始点
                var p1edge = ConvertPoint(linearDim.Ho1X2, linearDim.Ho1Y2);    // 終点
                var p1sun = ConvertPoint(linearDim.SunX1, linearDim.SunY1);
                var p1arr = ConvertPoint(linearDim.Arr1X, linearDim.Arr1Y);
                var p2div = ConvertPoint(linearDim.Ho2X0, linearDim.Ho2Y0); //原点
                var p2 = ConvertPoint(linearDim.Ho2X1, linearDim.Ho2Y1);    // 始点
                var p2edge = ConvertPoint(linearDim.Ho2X2, linearDim.Ho2Y2);    // 終点
                var p2sun = ConvertPoint(linearDim.SunX2, linearDim.SunY2);
                var p2arr = ConvertPoint(linearDim.Arr2X, linearDim.Arr2Y);

                var dim = new DimensionShape();
                dim.P0.Set(p1arr);
                dim.P1.Set(p2arr);

                //オフセット区間が存在するか否か
                CadPoint vector = p1div - p1arr;
                if (vector.IsZero() || linearDim.Flag2 == 0) //始点から寸法線始点に関して指定がない場合
                {
                    vector = p2div - p2arr;
                    if (vector.IsZero() || linearDim.Flag3 == 0) //終点から寸法線終点に関して指定がない場合
                    {
                        vector = p2arr - p1arr;
                        vector.Rotate90();
                    }
                }
                vector.Unit();

                dim.Direction.Set(vector);
                // Each extension length is the projection of its extension start point, measured
                // from the arrow point, onto the unit direction; it is zero when the matching flag
                // is not 1.
                dim.ExtensionLine0 = (linearDim.Flag2 == 1) ? CadPoint.Dot(p1 - p1arr, vector) : 0.0;
                dim.ExtensionLine1 = (linearDim.Flag3 == 1) ? CadPoint.Dot(p2 - p2arr, vector) : 0.0;

                //TextPos
                //Basisで指定した位置にTextPosがあると思われるので、TextPosに回転をかけて寸線上に射影すればよい　
                CadPoint adjust0 = new(linearDim.Width * textBasisRateX[linearDim.BPnt], linearDim.Height * textBasisRateY[linearDim.BPnt]);
                adjust0.Rotate(CadMath.DegToRad(linearDim.Angle));
                CadPoint pText = adjust0 + ConvertPoint(linearDim.TextX, linearDim.TextY);
                // Drops a perpendicular from the adjusted text point onto the line through the two
                // arrow points; the foot is used for the text position, and its distance from the
                // text point is used for the offset.
                CrossPointHelper.PerpPoint perp = CrossPointHelper.GetPerpPoint(p1arr, p2arr, pText);

                dim.EnableAutoDimension = false;
                var style = dim.GetDimensionStyle();
                if (linearDim.Flag4 == 1) // 寸法値表示aflagあり
                {
                    dim.Text = linearDim.Str;
                    CadPoint dimVector = p2arr - p1arr;
                    // The text position is the foot's parameter along the dimension line. With
                    // arrows at (0,0) and (10,0) and the foot at (5,0), the result is 0.5; values
                    // below 0 or above 1 fall outside the line.
                    dim.TextPosition = (float)(CadPoint.Dot(dimVector, perp.P - p1arr) / CadPoint.Dot(dimVector, dimVector));
                    dim.TextStyle.FontName = ConvertTextFont(linearDim.Font);
                    dim.TextStyle.FontHeight = (float)linearDim.Height;
                    // ConvertArrow maps the SXF arrow codes and radius to an arrow type and a
                    // drawn size for each end.
                    style.StartArrowStyle.ArrowType = ConvertArrow(linearDim.Arr1Code1, linearDim.Arr1Code2, linearDim.Arr1R).type;
                    style.StartArrowStyle.Size = ConvertArrow(linearDim.Arr1Code1, linearDim.Arr1Code2, linearDim.Arr1R).size;
                    style.EndArrowStyle.ArrowType = ConvertArrow(linearDim.Arr2Code1, linearDim.Arr2Code2, linearDim.Arr2R).type;
                    style.EndArrowStyle.Size = ConvertArrow(linearDim.Arr2Code1, linearDim.Arr2Code2, linearDim.Arr2R).size;
                    style.TextOffset = (float)(pText - perp.P).Hypot();
                    SetTextColor(dim, linearDim.Color);

                    //左右反転した場合、TextOffsetの指定に注意。(上下反転は配慮済み)
                    CadPoint normalX = p2arr - p1arr;
                    if (normalX.X < 0)
                    {
                        normalX = -normalX;
                    }
                    if (CadMath.FloatEQ(normalX.X, 0))
                    {
                        normalX.Y = Math.Abs(normalX.Y);
                    }
                    normalX.Rotate90();
                    if (CadPoint.Dot((pText - perp.P), normalX) < 0)
                    {
                        style.TextOffset = -style.TextOffset;
                    }
                }
                // The extension lines start right at the measured points and overshoot by the
                // averaged distance computed next.
                style.ExtensionLineOffset = 0;
                double exOvs = ((p2edge - p2arr).Hypot() + (p1edge - p1arr).Hypot()) / 2;  //始点終点から延長距離が異なる場合、(Edge-sun)が小さい項が
                                                                                           //beginOffsetになり、文字を囲ってしまう。
                style.ExtensionLineOvershoot = (float)exOvs;
                SetLineStyle(dim, linearDim.Color, linearDim.LineType, linearDim.LineWidth);
                return [new LayerShape(sxfShape.Layer, dim)];
            }
            else if (sxfShape is SxfAngularDimShape angularDim) //角度寸法
            {
                ///角度寸法は、扇形と向きのみ(円の向きは関係ない)
                var p1div = ConvertPoint(angularDim.SunX, angularDim.SunY);
                var p0div = ConvertPoint(angularDim.Ho1X0, angularDim.Ho1Y0); //原点
                var p0 = ConvertPoint(angularDim.Ho1X1, angularDim.Ho1Y1);    // 始点
                var p0edge = ConvertPoint(angularDim.Ho1X2, angularDim.Ho1Y2);    // 終点
                var p0arr = ConvertPoint(angularDim.Arr1X, angularDim.Arr1Y);
                var p2div = ConvertPoint(angularDim.Ho2X0, angularDim.Ho2Y0); //原点
                var p2 = ConvertPoint(angularDim.Ho2X1, angularDim.Ho2Y1);    // 始点
                var p2edge = ConvertPoint(angularDim.Ho2X2, angularDim.Ho2Y2);    // 終点
                var p2arr = ConvertPoint(angularDim.Arr2X, angularDim.Arr2Y);

                AngleShape angle = new();
                // The arc of the angle dimension is centred on the SXF dimension-line centre, with
                // its own radius and start angle taken straight from the source.
                angle.P0.Set(p1div);
                angle.Radius = angularDim.SunRadius;
                angle.StartAngle = angularDim.SunAngle0;

                //オフセット区間
                CadPoint vector0 = (p1div - p0arr).UnitPoint();
                CadPoint vector1 = (p1div - p2arr).UnitPoint();
                angle.ExtensionLine0 = (angularDim.Flag2 == 1) ? CadPoint.Dot(p0 - p0arr, vector0) : 0.0;
                angle.ExtensionLine1 = (angularDim.Flag3 == 1) ? CadPoint.Dot(p2 - p2arr, vector1) : 0.0;
                // The sweep is the end angle minus the start angle, normalized into one turn, so
                // SunAngle0 350 and SunAngle1 10 give -340, which becomes a sweep of 20.
                double sa = CadMath.NormalizeAngle360(angularDim.SunAngle1 - angularDim.SunAngle0);
                angle.SweepAngle = sa;
                angle.EnableAutoDimension = false;

                // Text and its font are applied only when Flag4 is 1; the arrows and extension
                // overshoot below are applied either way.
                if (angularDim.Flag4 == 1)
                {
                    angle.Text = angularDim.Str;
                    angle.TextStyle.FontName = ConvertTextFont(angularDim.Font);
                    angle.TextStyle.FontHeight = (float)angularDim.Height;
                    SetTextColor(angle, angularDim.Color);
                }
                AngleStyle style = angle.GetAngleStyle();
                style.ExtensionLineOffset = 0;
                double exOvs = ((p2edge - p2arr).Hypot() + (p0edge - p0arr).Hypot()) / 2;  //始点終点から延長距離が異なる場合、(Edge-sun)が小さい項が
                                                                                           //beginOffsetになり、文字を囲ってしまう。
                style.ExtensionLineOvershoot = (float)exOvs;

                style.StartArrowStyle.ArrowType = ConvertArrow(angularDim.Arr1Code1, angularDim.Arr1Code2, angularDim.Arr1R).type;
                style.StartArrowStyle.Size = ConvertArrow(angularDim.Arr1Code1, angularDim.Arr1Code2, angularDim.Arr1R).size;
                style.EndArrowStyle.ArrowType = ConvertArrow(angularDim.Arr2Code1, angularDim.Arr2Code2, angularDim.Arr2R).type;
                style.EndArrowStyle.Size = ConvertArrow(angularDim.Arr2Code1, angularDim.Arr2Code2, angularDim.Arr2R).size;
                SetLineStyle(angle, angularDim.Color, angularDim.LineType, angularDim.LineWidth);
                return [new LayerShape(sxfShape.Layer, angle)];
            }
            else if (sxfShape is SxfRadiusDimShape radiusDim) //半径寸法
            {
                var center = ConvertPoint(radiusDim.SunX1, radiusDim.SunY1);
                var p0arr = ConvertPoint(radiusDim.ArrX, radiusDim.ArrY);
                var p2div = ConvertPoint(radiusDim.SunX2, radiusDim.SunY2);
                RadiusShape radius = new();
                radius.P0.Set(center);
                // The radius dimension runs from the centre point to the arrow point.
                radius.P1.Set(p0arr);


                //TextPos
                //Basisで指定した位置にTextPosがあると思われるので、TextPosに回転をかけて寸線上に射影すればよい　
                CadPoint adjust0 = new(radiusDim.Width * textBasisRateX[radiusDim.BPnt], radiusDim.Height * textBasisRateY[radiusDim.BPnt]);
                adjust0.Rotate(CadMath.DegToRad(radiusDim.Angle));
                CadPoint pText = adjust0 + ConvertPoint(radiusDim.TextX, radiusDim.TextY);
                CrossPointHelper.PerpPoint perp = CrossPointHelper.GetPerpPoint(p0arr, center, pText);

                if (radiusDim.Flag == 1) //文字表示flag
                {
                    radius.Text = radiusDim.Str;
                    CadPoint vector = center - p0arr;
                    // The text position is the foot's parameter measured from the arrow point
                    // toward the centre. With the arrow at (0,0), the centre at (8,0) and the foot
                    // at (2,0), the result is 0.25.
                    radius.TextPosition = (float)(CadPoint.Dot(vector, perp.P - p0arr) / CadPoint.Dot(vector, vector));
                    radius.TextStyle.FontName = ConvertTextFont(radiusDim.Font);
                    radius.TextStyle.FontHeight = (float)radiusDim.Height;
                    SetTextColor(radius, radiusDim.Color);
                }
                radius.EnableAutoDimension = false;
                RadiusStyle style = radius.GetRadiusStyle();
                style.ArrowStyle.ArrowType = ConvertArrow(radiusDim.ArrCode1, radiusDim.ArrCode2, radiusDim.ArrR).type;
                style.ArrowStyle.Size = ConvertArrow(radiusDim.ArrCode1, radiusDim.ArrCode2, radiusDim.ArrR).size;
                SetLineStyle(radius, radiusDim.Color, radiusDim.LineType, radiusDim.LineWidth);
                return [new LayerShape(sxfShape.Layer, radius)];
            }
            else if (sxfShape is SxfDiameterDimShape diameterDim) //直径寸法
            {
                var center = ConvertPoint(diameterDim.SunX1, diameterDim.SunY1);
                var p0arr = ConvertPoint(diameterDim.Arr1X, diameterDim.Arr1Y);
                var p2sun = ConvertPoint(diameterDim.SunX2, diameterDim.SunY2);
                var p2arr = ConvertPoint(diameterDim.Arr2X, diameterDim.Arr2Y);
                DiameterShape diameter = new();
                var dimStyle = diameter.GetDiameterStyle();

                diameter.P0.Set(p0arr);
                diameter.P1.Set(p2arr);

                //TextPos
                //Basisで指定した位置にTextPosがあると思われるので、TextPosに回転をかけて寸線上に射影すればよい　
                CadPoint adjust0 = new(diameterDim.Width * textBasisRateX[diameterDim.BPnt], diameterDim.Height * textBasisRateY[diameterDim.BPnt]);
                adjust0.Rotate(CadMath.DegToRad(diameterDim.Angle));
                CadPoint pText = adjust0 + ConvertPoint(diameterDim.TextX, diameterDim.TextY);
                CrossPointHelper.PerpPoint perp = CrossPointHelper.GetPerpPoint(p0arr, p2arr, pText);
                if (diameterDim.Flag == 1) //文字表示flag
                {
                    diameter.Text = diameterDim.Str;
                    CadPoint vector = p2arr - p0arr;
                    diameter.TextPosition = (float)(CadPoint.Dot(vector, perp.P - p0arr) / CadPoint.Dot(vector, vector));
                    // A position below 0 or above 1 places the text beyond one arrow. The
                    // dimension line extension is cleared when the SXF dimension line ends exactly
                    // at the arrow on that side, so no extra line is drawn toward the text.
                    if (diameter.TextPosition < 0)
                    {
                        if (CadPoint.PointEQ(p2sun, p2arr))
                        {
                            dimStyle.DimensionLineExtension = 0;
                        }
                    }
                    else if (diameter.TextPosition > 1)
                    {
                        if (CadPoint.PointEQ(center, p0arr))
                        {
                            dimStyle.DimensionLineExtension = 0;
                        }
                    }
                    diameter.TextStyle.FontName = ConvertTextFont(diameterDim.Font);
                    diameter.TextStyle.FontHeight = (float)diameterDim.Height;
                    diameter.EnableAutoDimension = false;
                    SetTextColor(diameter, diameterDim.Color);
                }
                diameter.EnableAutoDimension = false;
                dimStyle.StartArrowStyle.ArrowType = ConvertArrow(diameterDim.Arr1Code1, diameterDim.Arr1Code2, diameterDim.Arr1R).type;
                dimStyle.StartArrowStyle.Size = ConvertArrow(diameterDim.Arr1Code1, diameterDim.Arr1Code2, diameterDim.Arr1R).size;
                dimStyle.EndArrowStyle.ArrowType = ConvertArrow(diameterDim.Arr2Code1, diameterDim.Arr2Code2, diameterDim.Arr2R).type;
                dimStyle.EndArrowStyle.Size = ConvertArrow(diameterDim.Arr2Code1, diameterDim.Arr2Code2, diameterDim.Arr2R).size;
                SetLineStyle(diameter, diameterDim.Color, diameterDim.LineType, diameterDim.LineWidth);
                return [new LayerShape(sxfShape.Layer, diameter)];
            }
            else if (sxfShape is SxfLabelShape label)
            {
                var l = new LeaderShape();
                l.Text = label.Str;
                l.TextStyle.FontHeight = (float)label.Height;
                l.TextStyle.FontName = ConvertTextFont(label.Font);
                // The dummy text returned here is measured at the SXF font and height; its size is
                // reused below to shift the text anchor according to BPnt.
                var (widthScale, tmpText) = GetFontWidthScale(label.Str, label.Font, label.Height, label.Width);
                l.TextStyle.FontWidthScale = widthScale;
                SetTextColor(l, label.Color);

                int c = label.VertexX.Count;
                for (int i = 0; i < c; i++)
                {
                    var point = ConvertPoint(label.VertexX[i], label.VertexY[i]);
                    l.Points.Add(point);
                }
                int cnt = l.Points.Count;

                LeaderStyle style = l.LeaderStyle;
                // The code2 argument is fixed at 1, so the leader arrow type always comes from
                // code1 alone.
                style.ArrowStyle.ArrowType = ConvertArrow(label.ArrCode, 1, label.ArrR).type;
                style.ArrowStyle.Size = ConvertArrow(label.ArrCode, 1, label.ArrR).size;
                style.LeaderBasis = LeaderBasis.Free;
                // A leader with no vertices yields no shape; the last vertex is needed as the
                // reference for the text offset.
                if (l.Points.Count == 0)
                {
                    return [];
                }
                // The text offset is measured from the last leader vertex. Each BPnt case moves
                // the anchor by half the measured text width or height, toward the text centre.
                // BPnt 5 and unknown values leave it unchanged.
                var tvec = ConvertPoint(label.TextX, label.TextY) - l.Points[^1];
                switch (label.BPnt)
                {
                    case 1:
                        tvec.X += tmpText.Width / 2;
                        tvec.Y += tmpText.Height / 2;
                        break;
                    case 2:
                        tvec.Y += tmpText.Height / 2;
                        break;
                    case 3:
                        tvec.X -= tmpText.Width / 2;
                        tvec.Y += tmpText.Height / 2;
                        break;
                    case 4:
                        tvec.X += tmpText.Width / 2;
                        break;
                    case 6:
                        tvec.X -= tmpText.Width / 2;
                        break;
                    case 7:
                        tvec.X += tmpText.Width / 2;
                        tvec.Y -= tmpText.Height / 2;
                        break;
                    case 8:
                        tvec.Y -= tmpText.Height / 2;
                        break;
                    case 9:
                        tvec.X -= tmpText.Width / 2;
                        tvec.Y -= tmpText.Height / 2;
                        break;
                    default:
                        break;
                }
                // The corrected X becomes the leader offset and the corrected Y becomes the text
                // offset, both relative to the last vertex.
                l.LeaderStyle.LeaderOffset = (float)tvec.X;
                l.LeaderStyle.TextOffset = (float)tvec.Y;
                l.LeaderStyle.TextAngle = (float)label.Angle;
                SetLineStyle(l, label.Color, label.LineType, label.LineWidth);
                return [new LayerShape(sxfShape.Layer, l)];
            }
            else if (sxfShape is SxfBalloonShape balloon)
            {
                var b = new BalloonShape();
                b.Text = balloon.Str;
                b.TextStyle.FontHeight = (float)balloon.Height;
                b.TextStyle.FontName = ConvertTextFont(balloon.Font);
                // Only the width scale is used; the measured dummy text is discarded for balloons.
                b.TextStyle.FontWidthScale = GetFontWidthScale(balloon.Str, balloon.Font, balloon.Height, balloon.Width).Item1;
                SetTextColor(b, balloon.Color);
                int c = balloon.VertexX.Count;
                for (int i = 0; i < c; i++)
                {
                    var point = ConvertPoint(balloon.VertexX[i], balloon.VertexY[i]);
                    b.Points.Add(point);
                }
                BalloonStyle style = b.BalloonStyle;
                style.Radius = (float)balloon.Radius;
                style.ArrowStyle.ArrowType = ConvertArrow(balloon.ArrCode, 1, balloon.ArrR).type;
                style.ArrowStyle.Size = ConvertArrow(balloon.ArrCode, 1, balloon.ArrR).size;
                SetLineStyle(b, balloon.Color, balloon.LineType, balloon.LineWidth);
                return [new LayerShape(sxfShape.Layer, b)];
            }
            else if (sxfShape is SxfSfiglocShape sfigLoc)
            {
                // A placement whose figure name is not defined in the document yields nothing.
                // Flag values other than 3 or 4 also fall through to the empty result at the end
                // of the method.
                var sfigOrg = mDoc.GetSfigOrg(sfigLoc.Name);
                if (sfigOrg == null)
                {
                    return [];
                }
                if (sfigOrg.Flag == 3)
                {
                    // 部品全体図
                    return ConvertSfigGroup(sfigOrg, sfigLoc);
                }
                else if (sfigOrg.Flag == 4)
                {
                    // 部品
                    return ConvertSfigParts(sfigOrg, sfigLoc);
                }
            }
            else if (sxfShape is SxfFillAreaStyleColorShape fillColor)
            {
                // The outer boundary and every inner boundary that resolves are added as paths of
                // one shape. Inner IDs that cannot be resolved are skipped, but a missing outer
                // boundary yields nothing.
                var outline = mDoc.GetCompositCurve(fillColor.OutId);
                if (outline == null)
                {
                    return [];
                }
                var outlineShape = new PathShape();
                outlineShape.AddPath(CreateCurve(outline));
                foreach (var item in fillColor.InId)
                {
                    var inline = mDoc.GetCompositCurve(item);
                    if (inline != null)
                    {
                        outlineShape.AddPath(CreateCurve(inline));
                    }
                }

                SetLineStyle(outlineShape, outline.Color, outline.LineType, outline.LineWidth);
                // Flag 0 marks a hidden outline; the outline is then drawn in the fixed color
                // below instead of its table color.
                if (outline.Flag == 0)
                {
                    // 外線非表示
                    outlineShape.LineStyle.Color = 0xffffff;
                }
                outlineShape.FillStyle.FillColor = new FillSolid(ConvertColor(fillColor.Color));
                return [new LayerShape(sxfShape.Layer, outlineShape)];
            }
            else if (sxfShape is SxfFillAreaStyleHatchingShape fillHatching)
            {
                var outline = mDoc.GetCompositCurve(fillHatching.OutId);
                if (outline == null)
                {
                    return [];
                }
                var hatchingShape = new GroupShape();
                var boundaryShape = new PathShape();

                // The boundary is kept twice: once as exact paths for the drawn outline, and once
                // flattened into polylines with mDivPath divisions, which the hatching algorithm
                // clips against.
                var outlinePath = CreateCurve(outline);
                boundaryShape.AddPath(outlinePath);
                var intoline = PathConverter.PathToPolylineList(outlinePath, mDivPath);
                foreach (var item in fillHatching.InId)
                {
                    var inline = mDoc.GetCompositCurve(item);
                    if (inline != null)
                    {
                        var inlinePath = CreateCurve(inline);
                        boundaryShape.AddPath(inlinePath);
                        intoline.AddRange(PathConverter.PathToPolylineList(inlinePath, mDivPath));
                    }
                }
                // Degenerate is applied to every flattened boundary polyline before it is used for
                // clipping.
                foreach (var bound in intoline) //ポリライン平滑化
                {
                    PolylineHelper.Degenerate(bound, true, false);
                }

                //ハッチング線
                foreach (var pattern in fillHatching.HatchingPatternList)
                {
                    var hatching = new SimpleHatching(intoline, ConvertPoint(pattern.StartX, pattern.StartY), pattern.Angle);
                    var param = hatching.CreateHatching(pattern.Spacing, 0);
                    foreach (LineParameter item in param)
                    {
                        var line = new LineShape();
                        SetLineStyle(line, pattern.Color, pattern.LineType, pattern.LineWidth);
                        line.P0.Set(item.P0);
                        line.P1.Set(item.P1);
                        hatchingShape.Add(line);
                    }
                }

                SetLineStyle(boundaryShape, outline.Color, outline.LineType, outline.LineWidth);
                if (outline.Flag == 0)
                {
                    // 外線非表示
                    boundaryShape.LineStyle.Color = 0xffffff;
                }
                // Two entries on the same layer are returned: the group of hatch lines first and
                // the boundary path second.
                return [new LayerShape(sxfShape.Layer, hatchingShape), new LayerShape(sxfShape.Layer, boundaryShape)];
            }
            else if (sxfShape is SxfFillAreaStyleTilesShape fillTiles)
            {
                var outline = mDoc.GetCompositCurve(fillTiles.OutId);
                if (outline == null)
                {
                    return [];
                }
                var tilesShape = new GroupShape();
                var boundaryShape = new PathShape();

                var outlinePath = CreateCurve(outline);
                boundaryShape.AddPath(outlinePath);
                var intoline = PathConverter.PathToPolylineList(outlinePath, mDivPath);
                foreach (var item in fillTiles.InId)
                {
                    var inline = mDoc.GetCompositCurve(item);
                    if (inline != null)
                    {
                        var inlinePath = CreateCurve(inline);
                        boundaryShape.AddPath(inlinePath);
                        intoline.AddRange(PathConverter.PathToPolylineList(inlinePath, mDivPath));
                    }
                }
                foreach (var bound in intoline) //ポリライン平滑化
                {
                    PolylineHelper.Degenerate(bound, true, false);
                }

                //タイル（ハッチング線）
                int color = ConvertColor(fillTiles.Color);
                // The tile pattern is built as line segments from the named external symbol,
                // scaled and rotated by the tile parameters.
                var tskPathQ1 = GetSxfHatchPattern(fillTiles.Name, fillTiles.PatternScaleX, fillTiles.PatternScaleY, fillTiles.PatternAngle);
                // No boundaries or an empty pattern yields no shape at all, not even the outline.
                if (intoline.Count == 0 || tskPathQ1.Count == 0)
                {
                    return [];
                }
                PatternHatching patternHatching = new PatternHatching(intoline, tskPathQ1);

                var point = ConvertPoint(fillTiles.PatternX, fillTiles.PatternY); //原点
                // Two lattice vectors are built in polar form from their lengths and angles in
                // degrees; the pattern is repeated from the origin point along them.
                var ax = CadPoint.Pole(fillTiles.PatternVector1, CadMath.DegToRad(fillTiles.PatternVector1Angle));
                var ay = CadPoint.Pole(fillTiles.PatternVector2, CadMath.DegToRad(fillTiles.PatternVector2Angle));
                var param = patternHatching.CreateHatching(point, ax, ay);
                foreach (LineParameter item in param)
                {
                    var line = new LineShape();
                    line.P0.Set(item.P0);
                    line.P1.Set(item.P1);
                    line.LineStyle.Color = color;
                    // Tile lines take only the tile color and a fixed width of 0.125; they do not
                    // use the line type or width tables.
                    line.LineStyle.Width = 0.125f;
                    tilesShape.Add(line);
                }

                SetLineStyle(boundaryShape, outline.Color, outline.LineType, outline.LineWidth);
                if (outline.Flag == 0)
                {
                    // 外線非表示
                    boundaryShape.LineStyle.Color = 0xffffff;
                }
                return [new LayerShape(sxfShape.Layer, tilesShape), new LayerShape(sxfShape.Layer, boundaryShape)];
            }
            return [];
        }

        /// <summary>
        /// ハッチングパターンを取得する
        /// </summary>
        /// <param name="sxfHatchPatternName"></param>
        /// <returns></returns>
        private List<LineParameter> GetSxfHatchPattern(string sxfHatchPatternName, double ratioX, double ratioY, double angleDeg)
        {
            // The symbol data is a flat array read four values at a time as the two end points of
            // a segment, so its length is expected to be a multiple of four.
            double[] pattern = SxfExternallyDefinedSymbol.GetExternallyDefinedSymbol(sxfHatchPatternName, ratioX, ratioY, angleDeg);
            var lines = new List<LineParameter>();
            for (int i = 0; i < pattern.Length; i += 4)
            {
                lines.Add(new LineParameter(pattern[i], pattern[i + 1], pattern[i + 2], pattern[i + 3]));
            }
            return lines;
        }

        /// <summary>
        /// 部品全体図を変換
        /// </summary>
        /// <param name="sfigOrg"></param>
        /// <param name="sfigLoc"></param>
        /// <returns></returns>
        private LayerShape[] ConvertSfigGroup(SxfSfigOrg sfigOrg, SxfSfiglocShape sfigLoc)
        {
            if (sfigLoc.Layer == 0)
            {
                //レイヤ０の場合、個々のレイヤに各々配置
                var retList = new List<LayerShape>();
                foreach (var shape in sfigOrg.Shapes)
                {
                    var retShapes = ConvertShape(shape);
                    retList.AddRange(retShapes);
                }
                return [.. retList];
            }
            else
            {
                //レイヤ０以外の場合、すべてのShapeを一つの図形の塊にし、そのレイヤに配置する
                var groupShape = new GroupShape();
                foreach (var shape in sfigOrg.Shapes)
                {
                    var retShapes = ConvertShape(shape);
                    foreach (var item in retShapes)
                    {
                        groupShape.Add(item.Shape);
                    }
                }
                return [new LayerShape(sfigLoc.Layer, groupShape)];
            }
        }

        /// <summary>
        /// 部品を変換
        /// </summary>
        /// <param name="sfigOrg"></param>
        /// <param name="sfigLoc"></param>
        /// <returns></returns>
        private LayerShape[] ConvertSfigParts(SxfSfigOrg sfigOrg, SxfSfiglocShape sfigLoc)
        {
            var angle = CadMath.DegToRad(sfigLoc.Angle);
            // The pivot is a zero point, so the offsets by -pivot and by loc + pivot amount to a
            // single move to the placement point after transforming.
            var pivot = new CadPoint(); //重心座標

            if (sfigLoc.Layer == 0)
            {
                var retList = new List<LayerShape>();
                //レイヤ０の場合、個々のレイヤに各々配置
                foreach (var shape in sfigOrg.Shapes)
                {
                    var retShapes = ConvertShape(shape);
                    foreach (var target in retShapes)
                    {
                        var loc = new CadPoint(sfigLoc.X, sfigLoc.Y);
                        // Each converted member is scaled by RatioX and RatioY and rotated by the
                        // placement angle about the origin, then moved to the placement point X,
                        // Y.
                        var trans = new TransformMatrix();
                        target.Shape.Offset(-pivot);
                        trans.Scale(sfigLoc.RatioX, sfigLoc.RatioY);
                        trans.Rotate(angle);
                        target.Shape.TransformWithParameter(trans, false);
                        target.Shape.Offset(loc + pivot);
                    }
                    retList.AddRange(retShapes);
                }
                return [.. retList];
            }
            else
            {
                var retShapes = new GroupShape();
                foreach (var shape in sfigOrg.Shapes)
                {
                    var list = ConvertShape(shape);
                    foreach (var target in list)
                    {
                        var loc = new CadPoint(sfigLoc.X, sfigLoc.Y);
                        var trans = new TransformMatrix();
                        target.Shape.Offset(-pivot);
                        trans.Scale(sfigLoc.RatioX, sfigLoc.RatioY);
                        trans.Rotate(angle);
                        target.Shape.TransformWithParameter(trans, false);
                        target.Shape.Offset(loc + pivot);
                        retShapes.Add(target.Shape);
                    }
                }
                return [new LayerShape(sfigLoc.Layer, retShapes)];
            }
        }

        /// <summary>
        /// ラベル・バルーンの枠を、テキストが格納できる大きさにするための倍率を求める
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private (float scale, TextShape dummyText) GetFontWidthScale(string text, int font, double height, double width)
        {
            var tmpText = new TextShape();
            tmpText.Text = text;
            tmpText.TextStyle.FontHeight = (float)height;
            tmpText.TextStyle.FontName = ConvertTextFont(font);
            // Measures without a draw context, so the width depends only on the text, font and
            // height. The result is the scale that stretches the measured width to the SXF width:
            // 30 over a measured 20 gives 1.5.
            var rect = tmpText.GetOriginalTextArea(null);
            if (!CadMath.FloatEQ(rect.Width(), 0))
            {
                return ((float)(width / rect.Width()), tmpText);
            }
            // A zero measured width, for example from empty text, falls back to a scale of 1.
            return (1, tmpText);
        }

        /// <summary>
        /// 矢印のコードを変換
        /// </summary>
        /// <param name="code1"></param>
        /// <param name="code2"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private (ArrowType type, float size) ConvertArrow(int code1, int code2, double size)
        {
            // A code2 of 0 means no arrow whatever code1 says; the size is still scaled by 2.5.
            if (code2 == 0)
            {
                // なし
                return (ArrowType.None, (float)size * 2.5f);
            }
            // The SXF arrow radius is multiplied by 2.5, 5 or 7.5 depending on the code, so a
            // radius of 1 with code1 6 gives a filled arrow of size 7.5. Unknown codes give no
            // arrow.
            return code1 switch
            {
                1 => (ArrowType.FilledCircle, (float)size * 7.5f), //塗り丸
                2 => (ArrowType.Circle, (float)size * 2.5f),//白丸
                3 => (ArrowType.FilledArrow, (float)size * 2.5f), // 三角
                4 => (ArrowType.FilledArrow, (float)size * 2.5f), // 矢印（角有）
                5 => (ArrowType.Slash, (float)size * 2.5f), // スラッシュ矢印
                6 => (ArrowType.FilledArrow, (float)size * 7.5f), //塗り三角
                7 => (ArrowType.UnfilledArrow, (float)size * 2.5f), //白三角
                8 => (ArrowType.OpenArrow, (float)size * 5), //イン矢印（線）
                9 => (ArrowType.OpenArrow, (float)size * 7.5f), //アウト矢印（線）
                10 => (ArrowType.FilledArrow, (float)size * 5), //イン矢印（塗り三角付き線）
                11 => (ArrowType.FilledCircle, (float)size * 7.5f), //アウト矢印（白三角付き線）
                _ => (ArrowType.None, (float)size * 2.5f),
            };
        }

        /// <summary>
        /// Sxf基準座標からPreCad基準座標に変換
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private CadPoint ConvertPoint(double x, double y)
        {
            // Coordinates pass through unchanged; every point conversion in this class goes
            // through here.
            return new CadPoint(x, y);
        }

        /// <summary>
        /// sxfの色・線幅・線種 ⇒ PreCadの色・線幅・線種
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="colorId"></param>
        /// <param name="lineTypeId"></param>
        /// <param name="lineWidthId"></param>
        private void SetLineStyle(CadShape dst, int colorId, int lineTypeId, int lineWidthId)
        {
            // Color, width and type are each resolved through the document tables. Unknown IDs
            // give the default color, a width of 0 and a solid line.
            int color = ConvertColor(colorId);
            dst.SetLineColor(color);
            float lineWidth = (float)ConvertLineWidth(lineWidthId);
            dst.SetLineWidth(lineWidth);
            LineType lineType = ConvertLineType(lineTypeId);
            dst.SetLineType(lineType.Name);
        }

        /// <summary>
        /// sxfの文字色 ⇒ PreCadの文字色
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="colorId"></param>
        private void SetTextColor(CadShape dst, int colorId)
        {
            int color = ConvertColor(colorId);
            dst.SetTextColor(color);
        }

        /// <summary>
        /// sxfの色をPreCadの色に変換
        /// </summary>
        /// <param name="colorId"></param>
        /// <returns></returns>
        private int ConvertColor(int colorId)
        {
            // Unknown color IDs return the default without the swap below. Table colors that come
            // out pure black and pure white are exchanged, so an SXF white entry becomes black and
            // an SXF black entry becomes white.
            int retColor = unchecked((int)0xFF000000); // デフォルト色
            if (mDoc.Table.ColorMap.TryGetValue(colorId, out SxfColor? col))
            {
                retColor = ColorHelper.Rgb(col.Red, col.Green, col.Blue);
                if (retColor == unchecked((int)0xFF000000))
                {
                    // PreCadの黒は白表示する
                    retColor = unchecked((int)0xFFFFFFFF);
                }
                else if (retColor == unchecked((int)0xFFFFFFFF))
                {
                    // sxfの白（現行の黒）も白表示する
                    retColor = unchecked((int)0xFF000000);
                }
            }
            return retColor;
        }

        /// <summary>
        /// 線幅の変換
        /// </summary>
        /// <param name="widthId"></param>
        /// <returns></returns>
        private double ConvertLineWidth(int widthId)
        {
            // A width ID missing from the table yields 0.
            if (mDoc.Table.LineWidthMap.TryGetValue(widthId, out SxfLineWidth? width))
            {
                return width.Width;
            }
            return 0;
        }

        /// <summary>
        /// 線種の変換
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        private LineType ConvertLineType(int typeId)
        {
            if (mDoc.Table.LineTypeMap.TryGetValue(typeId, out SxfLineType? type))
            {
                if (type != null)
                {
                    // Dash pitches are doubled and then matched to the nearest registered line
                    // type, so a pitch of [3, 1] is looked up as [6, 2]. IDs missing from the
                    // table give a solid line.
                    float[] pitch = type.Pitch.Select(x => (float)x * 2f).ToArray();
                    return LineTypeManager.GetNearLineType(pitch);
                }
            }
            return LineTypeManager.LineTypeSolid;
        }

        /// <summary>
        /// 文字フォントの変換
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string ConvertTextFont(int id)
        {
            // Returns the table's font name for a known ID; otherwise an empty name is returned
            // and stored as the font name.
            if (mDoc.Table.TextFontMap.TryGetValue(id, out SxfTextFont? font))
            {
                if (font != null)
                {
                    return font.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// 合成曲線をCadの複合経路に変換
        /// </summary>
        /// <param name="sxfCurve"></param>
        /// <returns></returns>
        private List<IPathElement> CreateCurve(SxfCcurveOrg sxfCurve)
        {
            // Each member curve is converted through ConvertShape, its layer is dropped, and the
            // resulting shapes are joined in order into one path.
            List<CadShape> shapeList = [];
            foreach (var shape in sxfCurve.Shapes)
            {
                var layerShape = ConvertShape(shape);
                foreach (var layer in layerShape)
                {
                    shapeList.Add(layer.Shape);
                }
            }
            return ShapeConverters.CreatePathFromShapes(shapeList, true);
        }

        /// <summary>
        /// Offsets as fractions of text width and height, indexed by the SXF basis-point code 0 to
        /// 9. They move a dimension's text point from its basis position before it is projected
        /// onto the dimension line.
        /// </summary>
        private double[] textBasisRateX = [0, 0.5, 0, -0.5, 0.5, 0, -0.5, 0.5, 0, -0.5];
        private double[] textBasisRateY = [0, 0, 0, 0, -0.5, -0.5, -0.5, -1, -1, -1];
    }
}
