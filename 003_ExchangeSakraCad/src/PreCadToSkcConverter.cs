/*
 * Converts one PreCad drawing shape at a time into SakraCad shape objects for export. The
 * constructor reads the paper size from the export host and builds a table that maps every PreCad
 * line type to the nearest SakraCad line pattern index. Convert breaks a shape into segments,
 * matches each segment by type, and builds the SakraCad counterpart. For groups it calls itself on
 * every child. Shared helpers turn styles, colors, arrows and fills into SakraCad values. Every
 * point goes through one coordinate mapping: shift by half the paper size, then divide by Scale.
 * Paper size and the line-type table are fixed at construction, while Scale is read again on each
 * conversion.
 */
using CadMath2D;
using PreCad;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Utility;
using SakraCadHelper;
using SakraCadHelper.Shape;
using System;

namespace ExchangeSakraCad
{
    /// <summary>
    /// Keeps per-export state: the paper size captured when the converter is built, the
    /// user-settable Scale, and the line-type lookup table. Every Convert call reuses this state,
    /// so a single instance serves all shapes of one export.
    /// </summary>
    internal class PreCadToSkcConverter
    {
        /// <summary>
        /// Read only in the constructor, to get the paper size.
        /// </summary>
        private PreCad.Plugin.IExportPluginHost mHost;
        /// <summary>
        /// Width and Height are cached once. Points are shifted by half of each, so a PreCad point
        /// at (-Width/2, -Height/2) maps to SakraCad (0, 0).
        /// </summary>
        private double Width;
        private double Height;
        /// <summary>
        /// Divisor applied to every converted length and point, so 1.0 leaves sizes unchanged and
        /// 2.0 halves them. A Scale of 0 yields infinite or NaN values, because double division
        /// does not throw.
        /// </summary>
        public double Scale { get; set; } = 1.0;
        /// <summary>
        /// Float copy of SkcLineStyle.LineStyleArray, row for row and with the same lengths. It is
        /// used only to pick the nearest pattern for each PreCad line type.
        /// </summary>
        private float[][] mSkcDotPattern;
        /// <summary>
        /// Filled in the constructor with one entry per LineTypeManager.LineTypeList item.
        /// GetLineStyle reads it through the indexer, so a line type that was not in that list
        /// throws KeyNotFoundException.
        /// </summary>
        private System.Collections.Generic.Dictionary<PreCad.Shape.Style.LineType, int> mPtoSLineTypeTable = new System.Collections.Generic.Dictionary<PreCad.Shape.Style.LineType, int>();
        public PreCadToSkcConverter(PreCad.Plugin.IExportPluginHost host)
        {
            mHost = host;
            Width = mHost.PaperSize.GetSize().Width;
            Height = mHost.PaperSize.GetSize().Height;
            // Copies each SakraCad pattern row element by element, converting double to float.
            // This has to finish before the matching loop below reads mSkcDotPattern.
            mSkcDotPattern = new float[SkcLineStyle.LineStyleArray.Length][];
            for (int i = 0; i < mSkcDotPattern.Length; i++)
            {
                mSkcDotPattern[i] = new float[SkcLineStyle.LineStyleArray[i].Length];
                for (int j = 0; j < SkcLineStyle.LineStyleArray[i].Length; j++)
                {
                    mSkcDotPattern[i][j] = (float)SkcLineStyle.LineStyleArray[i][j];
                }
            }
            foreach (var ltp in PreCad.Shape.Style.LineTypeManager.LineTypeList)
            {
                // Picks the index of the SakraCad pattern nearest to this PreCad line type.
                int l = LineTypeManager.GetNearLinePattern(ltp, mSkcDotPattern);
                // A negative result counts as no match and falls back to SakraCad pattern 0, so
                // every table entry holds a valid index.
                if (l < 0) { l = 0; }
                mPtoSLineTypeTable[ltp] = l;
            }
        }
        /// <summary>
        /// Returns a flat list, because one PreCad shape can split into several segments, and each
        /// segment adds at most one SakraCad shape. A group adds a single SkcGroupShape that holds
        /// its converted children. Segments with no matching case, and images that cannot be turned
        /// into a bitmap, add nothing. The result may therefore be empty.
        /// </summary>
        public System.Collections.Generic.List<SkcShape> Convert(PreCad.DrawContext d, PreCad.Shape.CadShape preShape)
        {
            System.Collections.Generic.List<SkcShape> skc = new System.Collections.Generic.List<SkcShape>();
            System.Collections.Generic.List<CadShape> list = new System.Collections.Generic.List<CadShape>();
            // Splits the shape into primitive segments first, keeping whole every kind SakraCad has
            // (with its arrows and text frame). The switch below only handles those segments, and
            // segment types with no case are dropped silently.
            preShape.GetShapeSegment(d, list, ShapeSegment.SHAPESEGMENT_ALLOWARROW | ShapeSegment.SHAPESEGMENT_ALLOWOVAL
                | ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE | ShapeSegment.SHAPESEGMENT_ALLOWARC | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE
                | ShapeSegment.SHAPESEGMENT_ALLOWGROUP | ShapeSegment.SHAPESEGMENT_ALLOWMULTITEXT | ShapeSegment.SHAPESEGMENT_ALLOWMARKER
                | ShapeSegment.SHAPESEGMENT_ALLOWSPLINE | ShapeSegment.SHAPESEGMENT_ALLOWDIMENSION | ShapeSegment.SHAPESEGMENT_ALLOWRADIUS
                | ShapeSegment.SHAPESEGMENT_ALLOWDIAMETER | ShapeSegment.SHAPESEGMENT_ALLOWANGLE | ShapeSegment.SHAPESEGMENT_ALLOWLEADER
                | ShapeSegment.SHAPESEGMENT_ALLOWBALLOON);
            // Output order follows the segment order that GetShapeSegment produced.
            foreach (CadShape shape in list)
            {
                switch (shape)
                {
                    case LineShape: // 直線
                        {
                            LineShape ps = (LineShape)shape;
                            // Both endpoints go through the point mapping, while the line width
                            // from GetLineStyle passes through unscaled.
                            SkcLineShape lineShape = new SkcLineShape() { P0 = PreCadToSkc(ps.P0), P1 = PreCadToSkc(ps.P1) };
                            (lineShape.LineColor, lineShape.LineWidth, lineShape.LineStyle) = GetLineStyle(d, ps.LineStyle);
                            lineShape.StartArrow = ConvertArrowStyle(ps.StartArrowStyle);
                            lineShape.EndArrow = ConvertArrowStyle(ps.EndArrowStyle);
                            skc.Add(lineShape);
                        }
                        break;
                    case ArcShape: // 円弧
                        {
                            ArcShape aps = (ArcShape)shape;
                            // Only Radius is scaled. Flatness and Angle are copied unchanged.
                            SkcArcShape arcShape = new SkcArcShape() { P0 = PreCadToSkc(aps.P0), Radius = PreCadToSkc(aps.Radius), Flat = aps.Flatness, Angle = aps.Angle };
                            // Both angles are normalized first. When the sweep is negative, Start
                            // and End are swapped so the arc runs in the positive direction over
                            // the same span. For example, start 30 with sweep -90 gives end 300
                            // (from -60), so Start becomes 300 and End 30. The arrows are swapped
                            // as well, so each one stays on the same physical end.
                            double startAngle = CadMath.NormalizeAngle360(aps.StartAngle);
                            double endAngle = CadMath.NormalizeAngle360(startAngle + aps.SweepAngle);
                            if (aps.SweepAngle < 0)
                            {
                                arcShape.Start = endAngle;
                                arcShape.End = startAngle;
                                arcShape.StartArrow = ConvertArrowStyle(aps.EndArrowStyle);
                                arcShape.EndArrow = ConvertArrowStyle(aps.StartArrowStyle);
                            }
                            else
                            {
                                arcShape.Start = startAngle;
                                arcShape.End = endAngle;
                                arcShape.StartArrow = ConvertArrowStyle(aps.StartArrowStyle);
                                arcShape.EndArrow = ConvertArrowStyle(aps.EndArrowStyle);
                            }
                            (arcShape.LineColor, arcShape.LineWidth, arcShape.LineStyle) = GetLineStyle(d, aps.LineStyle);
                            // FaceColor becomes null when the fill is transparent or of a kind
                            // that ConvertFaceColor does not handle.
                            arcShape.FaceColor = ConvertFaceColor(d, aps.FillStyle);
                            skc.Add(arcShape);
                        }
                        break;
                    case CircleShape: // 円
                        {
                            CircleShape cps = (CircleShape)shape;
                            // Same scaling rules as the arc: center mapped, radius divided by
                            // Scale, flatness and angle kept.
                            SkcCircleShape circleShape = new SkcCircleShape() { P0 = PreCadToSkc(cps.P0), Radius = PreCadToSkc(cps.Radius), Flat = cps.Flatness, Angle = cps.Angle };
                            (circleShape.LineColor, circleShape.LineWidth, circleShape.LineStyle) = GetLineStyle(d, cps.LineStyle);
                            circleShape.FaceColor = ConvertFaceColor(d, cps.FillStyle);
                            skc.Add(circleShape);
                        }
                        break;
                    case PolylineShape: // 折れ線
                        {
                            PolylineShape ppl = (PolylineShape)shape;
                            // Open and closed polylines both become a SkcPolygonShape, and Loop
                            // carries the difference.
                            SkcPolygonShape polygonShape = new SkcPolygonShape();
                            foreach (var p in ppl.Points)
                            {
                                // Vertices are added in PreCad order, so the start and end arrows
                                // stay on the first and last points.
                                polygonShape.Vertex.Add(PreCadToSkc(p));
                            }
                            polygonShape.Loop = ppl.IsClosed;
                            (polygonShape.LineColor, polygonShape.LineWidth, polygonShape.LineStyle) = GetLineStyle(d, ppl.LineStyle);
                            polygonShape.StartArrow = ConvertArrowStyle(ppl.StartArrowStyle);
                            polygonShape.EndArrow = ConvertArrowStyle(ppl.EndArrowStyle);
                            polygonShape.FaceColor = ConvertFaceColor(d, ppl.FillStyle);
                            skc.Add(polygonShape);
                        }
                        break;
                    case SplineShape: // スプライン曲線
                        {
                            SplineShape psp = (SplineShape)shape;
                            // Uses the same vertex, loop, arrow and fill handling as the polyline
                            // case.
                            SkcSplineShape splineShape = new SkcSplineShape();
                            foreach (var p in psp.Points)
                            {
                                splineShape.Vertex.Add(PreCadToSkc(p));
                            }
                            splineShape.Loop = psp.IsClosed;
                            (splineShape.LineColor, splineShape.LineWidth, splineShape.LineStyle) = GetLineStyle(d, psp.LineStyle);
                            splineShape.StartArrow = ConvertArrowStyle(psp.StartArrowStyle);
                            splineShape.EndArrow = ConvertArrowStyle(psp.EndArrowStyle);
                            splineShape.FaceColor = ConvertFaceColor(d, psp.FillStyle);
                            skc.Add(splineShape);
                        }
                        break;
                    case GroupShape: // 図形グループ
                        {
                            GroupShape grp = (GroupShape)shape;
                            SkcGroupShape groupShape = new SkcGroupShape();
                            // Each child is converted with the same DrawContext, and everything it
                            // returns is appended. Nested groups therefore become nested
                            // SkcGroupShape objects, and children that produce nothing are
                            // skipped.
                            foreach (var s in grp.GetShapes(d))
                            {
                                var al = Convert(d, s);
                                groupShape.Shapes.AddRange(al);
                            }
                            skc.Add(groupShape);
                        }
                        break;
                    case TextShape: // 文字列
                        {
                            TextShape ts = (TextShape)shape;
                            string text = ShapeHelper.ConvertToPrintText(d, ts.Text);
                            // Anchors at the top-left of the unrotated text box (the corner SakraCad
                            // places a text box by), then rotates that point about P0 by the text
                            // angle.
                            CadPoint cadPoint = ts.GetOriginalTextArea(d).TopLeft();
                            cadPoint.Rotate(ts.P0, CadMath.DegToRad(ts.Angle));
                            // The rotated corner is mapped through the same paper offset and Scale
                            // as any other point.
                            SkcMultiTextShape textShape = new SkcMultiTextShape() { Text = text, P0 = PreCadToSkc(cadPoint) };
                            textShape.TextAttribute.Angle = ts.Angle;
                            // Width and Height are lengths, so they are divided by Scale but not
                            // shifted.
                            textShape.Width = PreCadToSkc(ts.Width);
                            textShape.Height = PreCadToSkc(ts.Height);
                            textShape.FaceColor = ConvertFaceColor(d, ts.FillStyle);
                            // A frame mode of Auto leaves PhyFrame clear, and any other mode sets
                            // it.
                            var ta = ConvertTextAttribute(d, ts.TextStyle, ts.FrameMode == TextShape.TextFrameMode.Auto);
                            textShape.TextAttribute.Color = ta.Color;
                            // The angle and alignment flags go on ta because ta replaces the
                            // shape's whole TextAttribute a few lines below. Values set earlier on
                            // textShape.TextAttribute do not survive that assignment.
                            ta.Angle = ts.Angle;
                            ta.Flag |= ts.TextStyle.IsTextVertical ? SkcTextAttribute.TextFlag.Vertical : 0;
                            // Center maps to AlignCenter and Far maps to AlignRight. Every other
                            // alignment falls back to AlignLeft.
                            ta.Flag |= ((ts.TextStyle.TextAlign == PreCad.Shape.Style.TextAlign.Center) ? SkcTextAttribute.TextFlag.AlignCenter :
                                       (ts.TextStyle.TextAlign == PreCad.Shape.Style.TextAlign.Far) ? SkcTextAttribute.TextFlag.AlignRight :
                                       SkcTextAttribute.TextFlag.AlignLeft);
                            textShape.TextAttribute = ta;
                            skc.Add(textShape);
                        }
                        break;
                    case DimensionShape: // 寸法
                        {
                            var ps = ((DimensionShape)shape);
                            string text = ShapeHelper.ConvertToPrintText(d, ps.Text);
                            SkcSizeShape sizeShape = new SkcSizeShape() { P0 = PreCadToSkc(ps.P0), P1 = PreCadToSkc(ps.P1) };
                            // The direction is reduced to a unit vector and stored unscaled,
                            // because it only carries direction. A zero direction falls back to
                            // (0, 1), so V0 is never a zero vector.
                            var dirVec = ps.Direction.UnitPoint();
                            if (dirVec.IsZero()) { dirVec = new CadPoint(0.0, 1.0); }
                            sizeShape.V0 = new SkcPoint(dirVec.X, dirVec.Y);
                            // Extension line lengths are divided by Scale, like other lengths.
                            sizeShape.Leg0 = PreCadToSkc(ps.ExtensionLine0);
                            sizeShape.Leg1 = PreCadToSkc(ps.ExtensionLine1);
                            // Auto dimensions get AutoText, and all others get PhyText.
                            sizeShape.Flag = ps.EnableAutoDimension ? SkcSizeShape.SizeFlag.AutoText : SkcSizeShape.SizeFlag.PhyText;
                            sizeShape.Text = text;
                            // The text position is copied as is, unlike the diameter case, which
                            // remaps it.
                            sizeShape.TextPos = ps.TextPosition;
                            // Passes frameAuto as true, so PhyFrame is never set for this text.
                            // Only the color, font name and font height of the result are used.
                            var ta = ConvertTextAttribute(d, ps.TextStyle, true);
                            sizeShape.TextColor = ta.Color;
                            sizeShape.SizeStyle.FontName = ta.FontName;
                            sizeShape.SizeStyle.FontHeight = ta.FontHeight;
                            // Each dimension style offset is a length, so it is divided by Scale
                            // but not shifted.
                            sizeShape.SizeStyle.TextGap = PreCadToSkc(ps.GetDimensionStyle().TextOffset);
                            sizeShape.SizeStyle.LineGap = PreCadToSkc(ps.GetDimensionStyle().ExtensionLineOffset);
                            sizeShape.SizeStyle.LineJut = PreCadToSkc(ps.GetDimensionStyle().DimensionLineExtension);
                            sizeShape.SizeStyle.LineDrop = PreCadToSkc(ps.GetDimensionStyle().ExtensionLineOvershoot);
                            sizeShape.SizeStyle.StartArrow = ConvertArrowStyle(ps.StartArrowStyle);
                            sizeShape.SizeStyle.EndArrow = ConvertArrowStyle(ps.StartArrowStyle);
                            (sizeShape.LineColor, sizeShape.LineWidth, sizeShape.LineStyle) = GetLineStyle(d, ps.LineStyle);
                            sizeShape.FaceColor = ConvertFaceColor(d, ps.FillStyle);
                            skc.Add(sizeShape);
                        }
                        break;
                    case RadiusShape: // 半径寸法
                        {
                            var ps = ((RadiusShape)shape);
                            string text = ShapeHelper.ConvertToPrintText(d, ps.Text);
                            SkcRadiusShape shp = new SkcRadiusShape();
                            shp.P0 = PreCadToSkc(ps.P0);
                            // P0 is the center and P1 a point on the circle. For P0 (0,0) and P1
                            // (3,4), Radius is 5 / Scale, and Angle is the direction of (3,4) as
                            // GetAngle360 reports it.
                            var vecP1YX = ps.P1 - ps.P0;
                            shp.Radius = PreCadToSkc(vecP1YX.Hypot());
                            shp.Angle = vecP1YX.GetAngle360();
                            shp.Flag = ps.EnableAutoDimension ? SkcRadiusShape.RadiusFlag.AutoText : SkcRadiusShape.RadiusFlag.PhyText;
                            shp.Text = text;
                            shp.TextPos = ps.TextPosition;
                            var ta = ConvertTextAttribute(d, ps.TextStyle, true);
                            shp.TextColor = ta.Color;
                            shp.RadiusStyle.FontName = ta.FontName;
                            shp.RadiusStyle.FontHeight = ta.FontHeight;
                            shp.RadiusStyle.TextGap = PreCadToSkc(ps.GetRadiusStyle().TextOffset);
                            shp.RadiusStyle.LineJut = PreCadToSkc(ps.GetRadiusStyle().DimensionLineExtension);
                            shp.RadiusStyle.Arrow = ConvertArrowStyle(ps.StartArrowStyle);
                            (shp.LineColor, shp.LineWidth, shp.LineStyle) = GetLineStyle(d, ps.LineStyle);
                            shp.FaceColor = ConvertFaceColor(d, ps.FillStyle);
                            skc.Add(shp);
                        }
                        break;
                    case DiameterShape: // 直径寸法
                        {
                            var ps = ((DiameterShape)shape);
                            string text = ShapeHelper.ConvertToPrintText(d, ps.Text);
                            SkcDiameterShape shp = new SkcDiameterShape();
                            // P0 and P1 are taken as the two ends of the diameter. The center is
                            // their midpoint and the radius is half their distance. For (0,0) and
                            // (10,0), the center is (5,0) before mapping and Radius is 5 / Scale.
                            shp.P0 = PreCadToSkc((ps.P0 + ps.P1) / 2.0);
                            var vecP1YX = ps.P1 - ps.P0;
                            shp.Radius = PreCadToSkc(vecP1YX.Hypot() / 2.0);
                            shp.Angle = vecP1YX.GetAngle360();
                            shp.Flag = ps.EnableAutoDimension ? SkcDiameterShape.DiameterFlag.AutoText : SkcDiameterShape.DiameterFlag.PhyText;
                            shp.Text = text;
                            // Remaps the text position with 2t - 1, so 0, 0.5 and 1 become -1, 0
                            // and 1.
                            shp.TextPos = (ps.TextPosition * 2) - 1; ;
                            var ta = ConvertTextAttribute(d, ps.TextStyle, true);
                            shp.TextColor = ta.Color;
                            shp.DiameterStyle.FontName = ta.FontName;
                            shp.DiameterStyle.FontHeight = ta.FontHeight;
                            shp.DiameterStyle.TextGap = PreCadToSkc(ps.GetDiameterStyle().TextOffset);
                            shp.DiameterStyle.LineJut = PreCadToSkc(ps.GetDiameterStyle().DimensionLineExtension);
                            shp.DiameterStyle.StartArrow = ConvertArrowStyle(ps.StartArrowStyle);
                            shp.DiameterStyle.EndArrow = ConvertArrowStyle(ps.StartArrowStyle);
                            (shp.LineColor, shp.LineWidth, shp.LineStyle) = GetLineStyle(d, ps.LineStyle);
                            shp.FaceColor = ConvertFaceColor(d, ps.FillStyle);
                            skc.Add(shp);
                        }
                        break;
                    case AngleShape: // 角度寸法
                        {
                            var ps = ((AngleShape)shape);
                            string text = ShapeHelper.ConvertToPrintText(d, ps.Text);
                            SkcAngleShape shp = new SkcAngleShape();
                            shp.P0 = PreCadToSkc(ps.P0);
                            shp.Radius = PreCadToSkc(ps.Radius);
                            // The extension line lengths are scaled the same way as for linear
                            // dimensions.
                            shp.Leg0 = PreCadToSkc(ps.ExtensionLine0);
                            shp.Leg1 = PreCadToSkc(ps.ExtensionLine1);
                            // Uses the same normalization and negative-sweep swap as the arc case.
                            // For example, start 90 with sweep -45 gives StartAngle 45 and
                            // EndAngle 90.
                            double startAngle = CadMath.NormalizeAngle360(ps.StartAngle);
                            double endAngle = CadMath.NormalizeAngle360(startAngle + ps.SweepAngle);
                            if (ps.SweepAngle < 0)
                            {
                                shp.StartAngle = endAngle;
                                shp.EndAngle = startAngle;
                            }
                            else
                            {
                                shp.StartAngle = startAngle;
                                shp.EndAngle = endAngle;
                            }
                            shp.Flag = ps.EnableAutoDimension ? SkcAngleShape.AngleFlag.AutoText : SkcAngleShape.AngleFlag.PhyText;
                            shp.Text = text;
                            shp.TextPos = ps.TextPosition;
                            var ta = ConvertTextAttribute(d, ps.TextStyle, true);
                            shp.TextColor = ta.Color;
                            shp.AngleStyle.FontName = ta.FontName;
                            shp.AngleStyle.FontHeight = ta.FontHeight;
                            shp.AngleStyle.TextGap = PreCadToSkc(ps.GetAngleStyle().TextOffset);
                            shp.AngleStyle.LineGap = PreCadToSkc(ps.GetAngleStyle().ExtensionLineOffset);
                            shp.AngleStyle.LineJut = PreCadToSkc(ps.GetAngleStyle().DimensionLineExtension);
                            shp.AngleStyle.LineDrop = PreCadToSkc(ps.GetAngleStyle().ExtensionLineOvershoot);
                            shp.AngleStyle.StartArrow = ConvertArrowStyle(ps.StartArrowStyle);
                            shp.AngleStyle.EndArrow = ConvertArrowStyle(ps.StartArrowStyle);
                            (shp.LineColor, shp.LineWidth, shp.LineStyle) = GetLineStyle(d, ps.LineStyle);
                            shp.FaceColor = ConvertFaceColor(d, ps.FillStyle);
                            skc.Add(shp);
                        }
                        break;
                    case LeaderShape: // 引き出し線
                        {
                            LeaderShape ps = (LeaderShape)shape;
                            string text = ShapeHelper.ConvertToPrintText(d, ps.Text);
                            SkcLabelShape shp = new SkcLabelShape();
                            // Vertices are mapped in order, so the first point is the end that
                            // carries the label arrow.
                            foreach (var p in ps.Points)
                            {
                                shp.Vertex.Add(PreCadToSkc(p));
                            }
                            // Every leader gets the Drag flag. No text position is taken from
                            // PreCad.
                            shp.Flag = SkcLabelShape.LabelFlag.Drag;
                            shp.Text = text;
                            var ta = ConvertTextAttribute(d, ps.TextStyle, true);
                            shp.TextColor = ta.Color;
                            shp.LabelStyle.FontName = ta.FontName;
                            shp.LabelStyle.FontHeight = ta.FontHeight;
                            shp.LabelStyle.TextGap = PreCadToSkc(ps.LeaderStyle.TextOffset);
                            shp.LabelStyle.Arrow = ConvertArrowStyle(ps.StartArrowStyle);
                            (shp.LineColor, shp.LineWidth, shp.LineStyle) = GetLineStyle(d, ps.LineStyle);
                            shp.FaceColor = ConvertFaceColor(d, ps.FillStyle);
                            skc.Add(shp);
                        }
                        break;
                    case BalloonShape: // 引き出し文字
                        {
                            BalloonShape ps = (BalloonShape)shape;
                            string text = ShapeHelper.ConvertToPrintText(d, ps.Text);
                            SkcBalloonShape shp = new SkcBalloonShape();
                            // Balloon vertices are mapped in order, like leader points.
                            foreach (var p in ps.Points)
                            {
                                shp.Vertex.Add(PreCadToSkc(p));
                            }
                            // PreCad has a single balloon radius, so both radii receive the same
                            // scaled value.
                            shp.MaxRadius = PreCadToSkc(ps.BalloonStyle.Radius);
                            shp.MinRadius = PreCadToSkc(ps.BalloonStyle.Radius);
                            shp.Text = text;
                            var ta = ConvertTextAttribute(d, ps.TextStyle, true);
                            shp.TextColor = ta.Color;
                            shp.BalloonStyle.FontName = ta.FontName;
                            shp.BalloonStyle.FontHeight = ta.FontHeight;
                            shp.BalloonStyle.Arrow = ConvertArrowStyle(ps.StartArrowStyle);
                            (shp.LineColor, shp.LineWidth, shp.LineStyle) = GetLineStyle(d, ps.LineStyle);
                            shp.FaceColor = ConvertFaceColor(d, ps.FillStyle);
                            skc.Add(shp);
                        }
                        break;
                    case MarkerShape: // マーカー図形
                        {
                            var ms = (MarkerShape)shape;
                            var mark = new SkcMarkShape();
                            mark.P0 = PreCadToSkc(ms.P0);
                            mark.Angle = ms.Angle;
                            // The radius is half the marker size. For example, size 6 gives radius
                            // 3.
                            mark.MarkStyle.Radius = ms.MarkerStyle.Size / 2;
                            (mark.LineColor, mark.LineWidth, mark.LineStyle) = GetLineStyle(d, ms.LineStyle);
                            // The type name must match one of seven exact lowercase strings. Any
                            // other name, including a different case, becomes Dot.
                            mark.MarkStyle.Code = (ms.MarkerStyle.TypeName == "dot") ? SkcMarkStyle.MarkerCode.Dot :
                                                  (ms.MarkerStyle.TypeName == "circle") ? SkcMarkStyle.MarkerCode.Circle :
                                                  (ms.MarkerStyle.TypeName == "x") ? SkcMarkStyle.MarkerCode.X :
                                                  (ms.MarkerStyle.TypeName == "square") ? SkcMarkStyle.MarkerCode.Square :
                                                  (ms.MarkerStyle.TypeName == "asterisk") ? SkcMarkStyle.MarkerCode.Asterisk :
                                                  (ms.MarkerStyle.TypeName == "plus") ? SkcMarkStyle.MarkerCode.Plus :
                                                  (ms.MarkerStyle.TypeName == "triangle") ? SkcMarkStyle.MarkerCode.Triangle :
                                                  SkcMarkStyle.MarkerCode.Dot;
                            skc.Add(mark);
                        }
                        break;
                    case ImageShape: // 画像図形
                        {
                            var imgShape = (ImageShape)shape;
                            // An image with no bytes produces no output shape.
                            if (imgShape.Bytes != null)
                            {
                                var shape2d = new SkcBitmapShape();
                                shape2d.Width = PreCadToSkc(imgShape.Width);
                                shape2d.Height = PreCadToSkc(imgShape.Height);
                                // The PreCad P0 is the image center, and the SakraCad P0 is its
                                // corner. With a scaled width of 20, height of 10 and center (50,
                                // 50), P0 becomes (40, 45).
                                var p0 = PreCadToSkc(imgShape.P0);
                                p0.X -= shape2d.Width / 2.0;
                                p0.Y -= shape2d.Height / 2.0;
                                shape2d.P0 = p0;
                                using (var stream = new System.IO.MemoryStream(imgShape.Bytes))
                                {
                                    // The stored bytes are decoded with System.Drawing and then
                                    // re-encoded as BMP. The BMP buffer is what SkcDib receives.
                                    var img = System.Drawing.Image.FromStream(stream);
                                    if (img != null)
                                    {
                                        using (var mstrm = new System.IO.MemoryStream())
                                        {
                                            img.Save(mstrm, System.Drawing.Imaging.ImageFormat.Bmp);
                                            var imgBin = mstrm.GetBuffer();
                                            shape2d.Dib = new SkcDib(imgBin);
                                            // The shape is added only after the bitmap has been
                                            // encoded, so an image that yields no SkcDib is not
                                            // emitted.
                                            skc.Add(shape2d);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            return skc;
        }
        /// <summary>
        /// Builds the shared text attribute used by text and all annotation shapes. Only FontHeight
        /// is scaled, while FontWidthScale and FontName are copied unchanged. Style booleans are
        /// ORed into Flag one by one, so each flag depends only on its own setting. The frameAuto
        /// argument decides PhyFrame.
        /// </summary>
        private SkcTextAttribute ConvertTextAttribute(PreCad.DrawContext d, PreCad.Shape.Style.TextStyle ts, bool frameAuto = true)
        {
            var ta = new SkcTextAttribute()
            {
                Color = ConvertColor(ts.GetTextColor(d), true),
                FontHeight = PreCadToSkc(ts.FontHeight),
                FontWidthScale = ts.FontWidthScale,
                FontName = ts.FontName,
            };
            ta.Flag |= ts.IsFontBold ? SkcTextAttribute.TextFlag.Bold : 0;
            ta.Flag |= ts.IsFontItalic ? SkcTextAttribute.TextFlag.Italic : 0;
            ta.Flag |= ts.IsFontStrikeout ? SkcTextAttribute.TextFlag.Strike : 0;
            ta.Flag |= ts.IsFontUnderline ? SkcTextAttribute.TextFlag.UnderLine : 0;
            // PhyFrame is added only when frameAuto is false. All annotation callers pass true.
            ta.Flag |= frameAuto ? 0 : SkcTextAttribute.TextFlag.PhyFrame;
            ta.Flag |= ts.FrameBorder ? SkcTextAttribute.TextFlag.Border : 0;
            return ta;
        }
        /// <summary>
        /// Returns null to mean no fill. That happens for a solid or by-layer fill whose color has
        /// zero alpha, a gradient reported as transparent, or a fill of any other kind. Otherwise
        /// it returns a solid color or a gradient built from the stop list.
        /// </summary>
        private SkcFaceColor ConvertFaceColor(PreCad.DrawContext d, PreCad.Shape.Style.FillStyle sc)
        {
            switch (sc.FillColor)
            {
                case FillSolid:
                case FillByLayer:
                    {
                        int c = ConvertColor(FillColorManager.GetFillSolidColor(sc.FillColor, d), true);
                        // 0x01000000 is the value ConvertColor returns for zero alpha, so this
                        // check is how zero-alpha solid fills become null.
                        if (c == 0x01000000) { return null; }
                        return new SkcSolidColor(c);
                    }
                case LinearGradient lg:
                    {
                        if (lg.IsTransparent(d)) { return null; }
                        var grad = new SkcGradationColor();
                        // Linear gradients use ID 0, and radial gradients below use ID 2.
                        grad.ID = 0;
                        SetGradationColorStop(lg, grad);
                        grad.Angle = lg.Angle;
                        return grad;
                    }
                case RadialGradient rg:
                    {
                        if (rg.IsTransparent(d)) { return null; }
                        var grad = new SkcGradationColor();
                        grad.ID = 2;
                        SetGradationColorStop(rg, grad);
                        grad.P0.X = rg.X;
                        // Y is stored as 1 minus the PreCad value, so 0.25 becomes 0.75. X is
                        // copied unchanged.
                        grad.P0.Y = 1 - rg.Y;
                        return grad;
                    }
            }
            return null;
            // The first stop supplies the start color and the last stop the end color. With one
            // stop both are the same. With more than two stops, the stop at index Count/2 becomes
            // the middle color along with its position. For example, 5 stops use index 2, and 4
            // stops also use index 2.
            void SetGradationColorStop(PreCad.Shape.Style.Gradient u, SkcGradationColor gc)
            {
                gc.SC = ConvertColor(u.StopList[0].Color, false);
                gc.EC = ConvertColor(u.StopList[u.StopList.Count - 1].Color, false);
                if (u.StopList.Count > 2)
                {
                    var midStop = u.StopList[u.StopList.Count / 2];
                    gc.Mid = new SkcGradationColor.MidColor() { Color = ConvertColor(midStop.Color, false), Pos = midStop.Position };
                }
            }
        }
        /// <summary>
        /// Maps each PreCad arrow type to a SakraCad arrow code from 1 to 7. Arrowhead types divide
        /// the size by 3, and other types keep it. For example, a FilledArrow of size 9 gives code
        /// 6 with size 3. Any type not listed gives code 0 with a fixed size of 3.
        /// </summary>
        private SkcArrowAttribute ConvertArrowStyle(PreCad.Shape.Style.ArrowStyle arrow)
        {
            float s = arrow.Size;
            return
                arrow.ArrowType == ArrowType.OpenArrow ? new SkcArrowAttribute(1, s / 3) :
                arrow.ArrowType == ArrowType.UnfilledArrow ? new SkcArrowAttribute(2, s / 3) :
                arrow.ArrowType == ArrowType.FilledCircle ? new SkcArrowAttribute(3, s) :
                arrow.ArrowType == ArrowType.Box ? new SkcArrowAttribute(4, s) :
                arrow.ArrowType == ArrowType.Slash ? new SkcArrowAttribute(5, s) :
                arrow.ArrowType == ArrowType.FilledArrow ? new SkcArrowAttribute(6, s / 3) :
                arrow.ArrowType == ArrowType.Circle ? new SkcArrowAttribute(7, s) :
                new SkcArrowAttribute(0, 3);
        }
        /// <summary>
        /// Returns the line color, width and SakraCad pattern index as a tuple. When bit 0x1000 of
        /// Flag is set, the color is the fixed value 0x02000000 instead of the converted display
        /// color. The width is passed through without dividing by Scale.
        /// </summary>
        private (int, double, int) GetLineStyle(PreCad.DrawContext d, PreCad.Shape.Style.LineStyle ls)
        {
            int lc = ((ls.Flag & 0x1000) != 0) ? 0x02000000 : ConvertColor(ls.GetDisplayLineColor(d), true);
            int lp = mPtoSLineTypeTable[ls.LineType];
            return (lc, ls.Width, lp);
        }
        /// <summary>
        /// Any color with zero alpha becomes 0x01000000. Otherwise the channels are packed with red
        /// in the low byte and the alpha dropped. For example, R 0x12, G 0x34 and B 0x56 give
        /// 0x563412.
        /// </summary>
        private int ConvertColor(int c, bool useNullColor)
        {
            if (ColorHelper.A(c) == 0) { return 0x01000000; }
            int r = ColorHelper.R(c) & 255;
            int g = ColorHelper.G(c) & 255;
            int b = ColorHelper.B(c) & 255;
            return r | (g << 8) | (b << 16);
        }
        /// <summary>
        /// Lengths are only divided by Scale and never shifted.
        /// </summary>
        private double PreCadToSkc(double x)
        {
            return x / Scale;
        }
        /// <summary>
        /// Points are shifted by half the paper size before dividing. On a 210 by 297 paper at
        /// Scale 1, PreCad (0, 0) becomes (105, 148.5).
        /// </summary>
        private SkcPoint PreCadToSkc(CadPoint p)
        {
            return new SkcPoint((p.X + Width / 2) / Scale, (p.Y + Height / 2) / Scale);
        }
    }
}
