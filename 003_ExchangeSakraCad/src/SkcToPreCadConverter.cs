/*
 * Translates shapes read from an SKC drawing into PreCad shapes for an import plugin, one shape at
 * a time through Convert. Convert picks a branch by the runtime type of the SKC shape, builds the
 * matching PreCad shape, and then calls the shared helpers to copy line, fill, arrow and text
 * styles. Every coordinate goes through SkcToPreCad, which applies Scale and moves the paper
 * centre to the origin. Lengths get Scale only. The paper size and the dash-pattern table are
 * captured once, in the constructor, so a converter must be built after the host's paper size is
 * set.
 */
using System;
using System.Collections.Generic;
using PreCad.Shape;
using PreCad.Plugin;
using CadMath2D;
using System.IO;
using PreCad.Shape.Style;
using SakraCadHelper.Shape;
using PreCad.Utility;
using static PreCad.Shape.Style.Gradient;

namespace ExchangeSakraCad
{
    /// <summary>
    /// Holds the host, the scale and the paper size that every conversion depends on, so one
    /// instance is meant to serve a whole import.
    /// </summary>
    internal class SkcToPreCadConverter
    {
        /// <summary>
        /// Supplies the paper size read in the constructor and the DrawContext that text sizing and
        /// arc-to-polyline conversion need.
        /// </summary>
        private IImportPluginHost mHost;

        /// <summary>
        /// Multiplier applied to every SKC coordinate and length before it enters PreCad. Line
        /// widths, marker sizes and arrow sizes are copied without it.
        /// </summary>
        public double Scale { get; set; } = 1.0;

        /// <summary>
        /// Paper width and height, captured once at construction. SkcToPreCad subtracts half of
        /// each to centre the drawing, so later changes to the host's paper size are not seen.
        /// </summary>
        private double Width;
        private double Height;
        /// <summary>
        /// One float array per SKC line style, in the same order as SkcLineStyle.LineStyleArray, so
        /// a style number can index it directly in GetLineType.
        /// </summary>
        private float[][]? mSkcDotPattern = null;

        public SkcToPreCadConverter(IImportPluginHost host)
        {
            mHost = host;
            this.Width = mHost.PaperSize.GetSize().Width;
            this.Height = mHost.PaperSize.GetSize().Height;
            // Copies each double pattern into a float array of the same length. GetLineType can
            // then hand it straight to LineTypeManager.GetNearLineType without converting on every
            // shape.
            mSkcDotPattern = new float[SkcLineStyle.LineStyleArray.Length][];
            for (int i = 0; i < mSkcDotPattern.Length; i++)
            {
                mSkcDotPattern[i] = new float[SkcLineStyle.LineStyleArray[i].Length];
                for (int j = 0; j < SkcLineStyle.LineStyleArray[i].Length; j++)
                {
                    mSkcDotPattern[i][j] = (float)SkcLineStyle.LineStyleArray[i][j];
                }
            }
        }

        /// <summary>
        /// Returns a new PreCad shape for a known SKC shape type, or null for any other type and
        /// for a bitmap whose header or pixel data is missing. Groups recurse into this method for
        /// their children.
        /// </summary>
        public CadShape? Convert(SkcShape skcShape)
        {
            switch (skcShape)
            {
                case SkcLineShape lineShape:
                    {
                        LineShape line = new LineShape();
                        line.P0.Set(SkcToPreCad(lineShape.P0));
                        line.P1.Set(SkcToPreCad(lineShape.P1));

                        SetLineStyle(line, lineShape.LineColor, lineShape.LineWidth, lineShape.LineStyle);
                        SetArrowStyle(line, lineShape.StartArrow, lineShape.EndArrow);
                        return line;
                    }
                case SkcCircleShape circleShape:
                    {
                        CircleShape circle = new CircleShape();
                        circle.P0.Set(SkcToPreCad(circleShape.P0));
                        circle.Radius = SkcToPreCad(circleShape.Radius);
                        circle.Angle = circleShape.Angle;
                        circle.Flatness = circleShape.Flat;

                        SetLineStyle(circle, circleShape.LineColor, circleShape.LineWidth, circleShape.LineStyle);
                        SetSolidStyle(circle, circleShape.FaceColor);
                        return circle;
                    }
                case SkcArcShape arcShape:
                    {
                        ArcShape arc = new ArcShape();
                        arc.P0.Set(SkcToPreCad(arcShape.P0));
                        arc.Radius = SkcToPreCad(arcShape.Radius);
                        arc.Angle = arcShape.Angle;
                        arc.Flatness = arcShape.Flat;

                        // Both angles are normalized first, and a negative difference is wrapped,
                        // so the sweep always runs forward from start to end. For example, start
                        // 300 and end 30 give 30 - 300 = -270, then +360 = 90. Equal angles give a
                        // sweep of 0.
                        double start = CadMath.NormalizeAngle360(arcShape.Start);
                        double sweep = CadMath.NormalizeAngle360(arcShape.End) - start;
                        if (sweep < 0)
                        {
                            sweep += 360.0;
                        }
                        arc.StartAngle = start;
                        arc.SweepAngle = sweep;

                        SetLineStyle(arc, arcShape.LineColor, arcShape.LineWidth, arcShape.LineStyle);
                        SetSolidStyle(arc, arcShape.FaceColor);

                        // A body-shaped arc becomes a closed polyline. The arc's outline is
                        // flattened with the draw context, then the centre point is appended, so
                        // closing it gives a pie-slice outline. Arrow styles are not applied in
                        // this case, and a null polyline is returned as null.
                        if (arcShape.Flag.HasFlag(SkcArcShape.ArcFlag.BodyShape))
                        {
                            var body = arc.GetPolyline(mHost.DrawContext);
                            if (body != null)
                            {
                                body.AddPoint(arc.P0);
                                body.IsClosed = true;
                            }
                            return body;
                        }

                        SetArrowStyle(arc, arcShape.StartArrow, arcShape.EndArrow);
                        return arc;
                    }
                case SkcPolygonShape polygonShape:
                    {
                        PolylineShape polyline = new PolylineShape();

                        // Every vertex is converted on its own. Loop decides whether the polyline
                        // is closed. Fill and arrows are copied for open and closed polylines
                        // alike.
                        foreach (var v in polygonShape.Vertex)
                        {
                            polyline.AddPoint(SkcToPreCad(v));
                        }
                        polyline.IsClosed = polygonShape.Loop;

                        SetLineStyle(polyline, polygonShape.LineColor, polygonShape.LineWidth, polygonShape.LineStyle);
                        SetSolidStyle(polyline, polygonShape.FaceColor);
                        SetArrowStyle(polyline, polygonShape.StartArrow, polygonShape.EndArrow);
                        return polyline;
                    }
                case SkcSplineShape splineShape:
                    {
                        SplineShape spline = new SplineShape();

                        foreach (var v in splineShape.Vertex)
                        {
                            spline.AddPoint(SkcToPreCad(v));
                        }
                        spline.IsClosed = splineShape.Loop;

                        SetLineStyle(spline, splineShape.LineColor, splineShape.LineWidth, splineShape.LineStyle);
                        SetSolidStyle(spline, splineShape.FaceColor);
                        SetArrowStyle(spline, splineShape.StartArrow, splineShape.EndArrow);
                        return spline;
                    }
                case SkcTextShape textShape:
                    {
                        TextShape text = new TextShape();

                        text.P0.Set(SkcToPreCad(textShape.P0));
                        SetLineStyle(text, textShape.LineColor, textShape.LineWidth, textShape.LineStyle);
                        SetSolidStyle(text, textShape.FaceColor);
                        SetTextStyle(text, textShape.TextAttribute);
                        text.Text = textShape.Text;
                        // InitSize runs only after the text and its style are set, because it
                        // measures the string with the host's draw context.
                        text.InitSize(mHost.DrawContext);

                        return text;
                    }
                case SkcMultiTextShape multiTextShape:
                    {
                        TextShape text = new TextShape();

                        text.P0.Set(SkcToPreCad(multiTextShape.P0));
                        // Multi-line text keeps the box size from the file instead of measuring
                        // it, so InitSize is not called here.
                        text.Width = SkcToPreCad(multiTextShape.Width);
                        text.Height = SkcToPreCad(multiTextShape.Height);

                        SetLineStyle(text, multiTextShape.LineColor, multiTextShape.LineWidth, multiTextShape.LineStyle);
                        SetSolidStyle(text, multiTextShape.FaceColor);
                        SetTextStyle(text, multiTextShape.TextAttribute);

                        // The TopLeft basis overrides the basis that SetTextStyle just derived
                        // from the flags. Horizontal alignment is instead carried by TextAlign,
                        // and AlignRight wins when both alignment flags are set.
                        text.Basis = ShapeBasis.TopLeft;
                        if (multiTextShape.TextAttribute.Flag.HasFlag(SkcTextAttribute.TextFlag.AlignCenter))
                        {
                            text.TextStyle.TextAlign = TextAlign.Center;
                        }
                        if (multiTextShape.TextAttribute.Flag.HasFlag(SkcTextAttribute.TextFlag.AlignRight))
                        {
                            text.TextStyle.TextAlign = TextAlign.Far;
                        }

                        text.Text = multiTextShape.Text;

                        return text;
                    }
                case SkcGroupShape groupShape:
                    {
                        GroupShape gr = new GroupShape();

                        // Subtracting the converted origin cancels the paper-centre shift, leaving
                        // only the scaled group position. For example, P0 (10,20) at Scale 2 gives
                        // offset (20,40). Children are converted as if at top level and then moved
                        // by this offset.
                        var offset = SkcToPreCad(groupShape.P0) - SkcToPreCad(new SakraCadHelper.SkcPoint(0, 0));

                        foreach (var s in groupShape.Shapes)
                        {
                            var shape = Convert(s);
                            // Children that cannot be converted are dropped from the group without
                            // failing the whole group.
                            if (shape != null)
                            {
                                shape.Offset(offset);

                                gr.Add(shape);
                            }
                        }

                        return gr;
                    }
                case SkcSizeShape sizeShape:
                    {
                        DimensionShape dim = new DimensionShape();

                        dim.P0.Set(SkcToPreCad(sizeShape.P0)); // P0 = Org
                        dim.P1.Set(SkcToPreCad(sizeShape.P1)); // P1 = End

                        dim.Text = sizeShape.Text;
                        // The direction is the normalized V0 vector. A zero vector stays zero
                        // after Unit, so it falls back to (0,1) to avoid a dimension with no
                        // direction.
                        var d = new CadPoint(sizeShape.V0.X, sizeShape.V0.Y);
                        d.Unit();
                        if (d.IsZero()) {
                            d = new CadPoint(0, 1);
                        }
                        dim.Direction = d;
                        dim.ExtensionLine0 = SkcToPreCad(sizeShape.Leg0);
                        dim.ExtensionLine1 = SkcToPreCad(sizeShape.Leg1);
                        dim.TextPosition = (float)sizeShape.TextPos;

                        SetLineStyle(dim, sizeShape.LineColor, sizeShape.LineWidth, sizeShape.LineStyle);
                        SetSolidStyle(dim, sizeShape.FaceColor);
                        // The dimension's own style object is filled in place. Font height, text
                        // gap and line offsets are lengths, so they are scaled like coordinates.
                        DimensionStyle style = dim.GetDimensionStyle();
                        // Arrows are set on the dimension's own arrow-style properties rather than
                        // through SetArrowStyle's shape attributes.
                        dim.StartArrowStyle.Set(ConvertArrowStyle(sizeShape.SizeStyle.StartArrow));
                        dim.EndArrowStyle.Set(ConvertArrowStyle(sizeShape.SizeStyle.EndArrow));
                        style.TextStyle.FontName = sizeShape.SizeStyle.FontName;
                        style.TextStyle.FontHeight = (float)SkcToPreCad(sizeShape.SizeStyle.FontHeight);
                        style.TextStyle.Color = ConvertColor(sizeShape.TextColor);
                        style.TextOffset = (float)SkcToPreCad(sizeShape.SizeStyle.TextGap);
                        style.ExtensionLineOffset = (float)SkcToPreCad(sizeShape.SizeStyle.LineGap);
                        style.DimensionLineExtension = (float)SkcToPreCad(sizeShape.SizeStyle.LineJut);
                        style.ExtensionLineOvershoot = (float)SkcToPreCad(sizeShape.SizeStyle.LineDrop);

                        return dim;
                    }
                case SkcRadiusShape radiusShape:
                    {
                        RadiusShape rad = new RadiusShape();

                        // The end point is the centre plus a unit vector at the given angle times
                        // the scaled radius. For example, angle 90 and radius 5 at Scale 1 give an
                        // end 5 units along +Y from the centre.
                        var pole = CadPoint.Pole(CadMath.DegToRad(radiusShape.Angle));

                        var org = SkcToPreCad(radiusShape.P0);
                        var end = pole * SkcToPreCad(radiusShape.Radius);

                        rad.P0.Set(org);
                        rad.P1.Set(org + end); // P1 = End

                        rad.Text = radiusShape.Text;
                        rad.TextPosition = (float)radiusShape.TextPos;

                        SetLineStyle(rad, radiusShape.LineColor, radiusShape.LineWidth, radiusShape.LineStyle);
                        SetSolidStyle(rad, radiusShape.FaceColor);
                        RadiusStyle style = rad.GetRadiusStyle();
                        rad.StartArrowStyle.Set(ConvertArrowStyle(radiusShape.RadiusStyle.Arrow));
                        style.TextStyle.FontName = radiusShape.RadiusStyle.FontName;
                        style.TextStyle.FontHeight = (float)SkcToPreCad(radiusShape.RadiusStyle.FontHeight);
                        style.TextStyle.Color = ConvertColor(radiusShape.TextColor);
                        style.TextOffset = (float)SkcToPreCad(radiusShape.RadiusStyle.TextGap);
                        style.DimensionLineExtension = (float)SkcToPreCad(radiusShape.RadiusStyle.LineJut);

                        return rad;
                    }
                case SkcDiameterShape diameterShape:
                    {
                        DiameterShape dia = new DiameterShape();

                        var pole = CadPoint.Pole(CadMath.DegToRad(diameterShape.Angle));

                        var org = SkcToPreCad(diameterShape.P0);
                        var end = pole * SkcToPreCad(diameterShape.Radius);

                        // The two ends sit symmetrically about the centre, one radius each way, so
                        // the dimension line spans the full diameter.
                        dia.P0.Set(org - end);
                        dia.P1.Set(org + end); // P1 = End

                        dia.Text = diameterShape.Text;
                        // Remaps TextPos onto the P0-to-P1 span: 0 gives 0.5 (the centre), 1 gives
                        // 1.0 and -1 gives 0.0.
                        dia.TextPosition = (float)(diameterShape.TextPos / 2.0 + 0.5);

                        SetLineStyle(dia, diameterShape.LineColor, diameterShape.LineWidth, diameterShape.LineStyle);
                        SetSolidStyle(dia, diameterShape.FaceColor);
                        DiameterStyle style = dia.GetDiameterStyle();
                        dia.StartArrowStyle.Set(ConvertArrowStyle(diameterShape.DiameterStyle.StartArrow));
                        dia.EndArrowStyle.Set(ConvertArrowStyle(diameterShape.DiameterStyle.EndArrow));
                        style.TextStyle.FontName = diameterShape.DiameterStyle.FontName;
                        style.TextStyle.FontHeight = (float)SkcToPreCad(diameterShape.DiameterStyle.FontHeight);
                        style.TextStyle.Color = ConvertColor(diameterShape.TextColor);
                        style.TextOffset = (float)SkcToPreCad(diameterShape.DiameterStyle.TextGap);
                        style.DimensionLineExtension = (float)SkcToPreCad(diameterShape.DiameterStyle.LineJut);

                        return dia;
                    }
                case SkcAngleShape angleShape:
                    {
                        AngleShape angle = new AngleShape();

                        angle.P0.Set(SkcToPreCad(angleShape.P0)); // P0 = Org

                        // Uses the same forward-sweep wrapping as the arc branch. For example,
                        // start 350 and end 10 give -340 + 360 = 20.
                        var start = CadMath.NormalizeAngle360(angleShape.StartAngle);
                        var sweep = CadMath.NormalizeAngle360(angleShape.EndAngle) - start;
                        if (sweep < 0.0)
                        {
                            sweep += 360.0;
                        }
                        angle.StartAngle = start;
                        angle.SweepAngle = sweep;

                        angle.Radius = SkcToPreCad(angleShape.Radius);

                        angle.Text = angleShape.Text;
                        angle.ExtensionLine0 = SkcToPreCad(angleShape.Leg0);
                        angle.ExtensionLine1 = SkcToPreCad(angleShape.Leg1);

                        angle.TextPosition = (float)angleShape.TextPos;

                        SetLineStyle(angle, angleShape.LineColor, angleShape.LineWidth, angleShape.LineStyle);
                        SetSolidStyle(angle, angleShape.FaceColor);
                        AngleStyle style = angle.GetAngleStyle();
                        angle.StartArrowStyle.Set(ConvertArrowStyle(angleShape.AngleStyle.StartArrow));
                        angle.EndArrowStyle.Set(ConvertArrowStyle(angleShape.AngleStyle.EndArrow));
                        style.TextStyle.FontName = angleShape.AngleStyle.FontName;
                        style.TextStyle.FontHeight = (float)SkcToPreCad(angleShape.AngleStyle.FontHeight);
                        style.TextStyle.Color = ConvertColor(angleShape.TextColor);
                        style.TextOffset = (float)SkcToPreCad(angleShape.AngleStyle.TextGap);
                        style.ExtensionLineOffset = (float)SkcToPreCad(angleShape.AngleStyle.LineGap);
                        style.DimensionLineExtension = (float)SkcToPreCad(angleShape.AngleStyle.LineJut);
                        style.ExtensionLineOvershoot = (float)SkcToPreCad(angleShape.AngleStyle.LineDrop);

                        return angle;
                    }
                case SkcLabelShape labelShape:
                    {
                        LeaderShape leader = new LeaderShape();

                        // The leader's points are the label vertices in order. Only a start arrow
                        // is set, because the end attribute is passed as null.
                        foreach (var v in labelShape.Vertex)
                        {
                            leader.Points.Add(SkcToPreCad(v));
                        }
                        leader.Text = labelShape.Text;

                        SetLineStyle(leader, labelShape.LineColor, labelShape.LineWidth, labelShape.LineStyle);
                        SetSolidStyle(leader, labelShape.FaceColor);

                        leader.TextStyle.FontName = labelShape.LabelStyle.FontName;
                        leader.TextStyle.FontHeight = (float)SkcToPreCad(labelShape.LabelStyle.FontHeight);
                        leader.TextStyle.Color = ConvertColor(labelShape.TextColor);
                        SetArrowStyle(leader, labelShape.LabelStyle.Arrow, null);
                        leader.LeaderStyle.TextOffset = (float)SkcToPreCad(labelShape.LabelStyle.TextGap);

                        return leader;
                    }
                case SkcBalloonShape balloonShape:
                    {
                        BalloonShape balloon = new BalloonShape();

                        foreach (var v in balloonShape.Vertex)
                        {
                            balloon.Points.Add(SkcToPreCad(v));
                        }
                        balloon.Text = balloonShape.Text;

                        SetLineStyle(balloon, balloonShape.LineColor, balloonShape.LineWidth, balloonShape.LineStyle);
                        SetSolidStyle(balloon, balloonShape.FaceColor);

                        balloon.TextStyle.FontName = balloonShape.BalloonStyle.FontName;
                        balloon.TextStyle.FontHeight = (float)SkcToPreCad(balloonShape.BalloonStyle.FontHeight);
                        balloon.TextStyle.Color = ConvertColor(balloonShape.TextColor);
                        SetArrowStyle(balloon, balloonShape.BalloonStyle.Arrow, null);

                        // A temporary text shape with the balloon's text and style is measured,
                        // only to size the balloon. It is never returned.
                        TextShape text = new TextShape();
                        text.Text = balloonShape.Text;
                        text.TextStyle.Set(balloon.TextStyle);
                        text.InitSize(mHost.DrawContext);
                        var sz = text.GetOriginalTextArea(null);

                        // The radius is half the text box diagonal plus 0.5, at least the scaled
                        // minimum. A nonzero maximum caps it. For example, a 6 by 8 box gives 5 +
                        // 0.5 = 5.5; with a scaled minimum of 4 that stays 5.5, and a scaled
                        // maximum of 5 reduces it to 5.
                        double br = Math.Max(Math.Sqrt(sz.Width() * sz.Width() + sz.Height() * sz.Height()) * 0.5 + 0.5, SkcToPreCad(balloonShape.MinRadius));
                        if (balloonShape.MaxRadius != 0)
                        {
                            br = Math.Min(br, SkcToPreCad(balloonShape.MaxRadius));
                        }
                        balloon.BalloonStyle.Radius = (float)br;

                        return balloon;
                    }
                case SkcMarkShape markerShape:
                    {
                        MarkerShape marker = new MarkerShape();

                        marker.Angle = markerShape.Angle;
                        marker.P0.Set(SkcToPreCad(markerShape.P0));
                        // Size is twice the mark radius, taken directly from the file without
                        // Scale.
                        marker.MarkerStyle.Size = (float)markerShape.MarkStyle.Radius * 2;

                        SetLineStyle(marker, markerShape.LineColor, markerShape.LineWidth, markerShape.LineStyle);

                        var style = marker.MarkerStyle;
                        // Each known marker code maps to a PreCad marker type name, and any other
                        // code falls back to "dot".
                        style.TypeName = markerShape.MarkStyle.Code switch
                        {
                            SkcMarkStyle.MarkerCode.Dot => "dot",
                            SkcMarkStyle.MarkerCode.Asterisk => "asterisk",
                            SkcMarkStyle.MarkerCode.Triangle => "triangle",
                            SkcMarkStyle.MarkerCode.Plus => "plus",
                            SkcMarkStyle.MarkerCode.X => "x",
                            SkcMarkStyle.MarkerCode.Circle => "circle",
                            SkcMarkStyle.MarkerCode.Square => "square",
                            _ => "dot"
                        };

                        return marker;
                    }
                case SkcBitmapShape bitmapShape:
                    {
                        ImageShape image = new ImageShape();

                        var fh = bitmapShape.Dib.FileHeader;
                        var ih = bitmapShape.Dib.Header;
                        var ib = bitmapShape.Dib.Image;

                        // All three DIB parts are needed. If any is null the branch breaks out and
                        // Convert returns null.
                        if (fh != null && ih != null && ib != null)
                        {
                            using (var stream = new MemoryStream())
                            {
                                // The file header, the info header and the pixel bytes are written
                                // back to back, then the stream is rewound so System.Drawing can
                                // decode it from the start.
                                stream.Write(fh, 0, fh.Length);
                                stream.Write(ih, 0, ih.Length);
                                stream.Write(ib, 0, ib.Length);
                                stream.Position = 0;

                                image.Width = SkcToPreCad(bitmapShape.Width);
                                image.Height = SkcToPreCad(bitmapShape.Height);
                                image.P0 = SkcToPreCad(bitmapShape.P0);
                                // P0 is moved by half the width and half the height after scaling.
                                image.P0.Offset(image.Width / 2.0, image.Height / 2.0);

                                using (var img = System.Drawing.Image.FromStream(stream))
                                using (var imgsrc = new MemoryStream())
                                {
                                    // The decoded bitmap is re-encoded as PNG, and those bytes are
                                    // what the image shape stores.
                                    img.Save(imgsrc, System.Drawing.Imaging.ImageFormat.Png);
                                    image.Bytes = imgsrc.GetBuffer();
                                    return image;
                                }
                            }

                        }
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Copies angle, colour, scaled font height, font name and style flags onto a text shape.
        /// Flags only ever switch options on, so defaults stay in place for any flag that is
        /// absent.
        /// </summary>
        private void SetTextStyle(TextShape s, SkcTextAttribute ta)
        {
            s.Angle = ta.Angle;
            s.TextStyle.Color = ConvertColor(ta.Color);
            s.TextStyle.FontHeight = (float)(ta.FontHeight * Scale);
            s.TextStyle.FontName = ta.FontName;
            // A zero width scale in the file leaves PreCad's default width scale untouched.
            if (!CadMath.FloatEQ(ta.FontWidthScale, 0))
            {
                s.TextStyle.FontWidthScale = (float)ta.FontWidthScale;
            }

            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.Italic))
            {
                s.TextStyle.IsFontItalic = true;
            }
            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.Bold))
            {
                s.TextStyle.IsFontBold = true;
            }
            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.UnderLine))
            {
                s.TextStyle.IsFontUnderline = true;
            }
            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.Vertical))
            {
                s.TextStyle.IsTextVertical = true;
            }

            // The basis is built as a horizontal part (0, 1 or 2) plus a vertical part (6, 3 or
            // 0). Later flags win: AlignRight over AlignCenter and BaseLine over TopAlign. For
            // example, AlignCenter with TopAlign gives 1 + 3 = 4, and no flags give 6.
            int h = 0;
            int v = 6;

            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.AlignCenter))
            {
                h = 1;
            }
            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.AlignRight))
            {
                h = 2;
            }
            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.TopAlign))
            {
                v = 3;
            }
            if (ta.Flag.HasFlag(SkcTextAttribute.TextFlag.BaseLine))
            {
                v = 0;
            }
            s.Basis = (ShapeBasis)(h + v);
        }

        /// <summary>
        /// Sets width, colour, line type and, for the invisible colour value, an extra flag
        /// attribute. The width is copied as is, without Scale.
        /// </summary>
        private void SetLineStyle(CadShape s, int lineColor, double lineWidth, int lineStyle)
        {
            s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT, (float)lineWidth);
            s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, ConvertColor(lineColor));

            // The SKC style number is turned into the nearest PreCad line type, and only its name
            // is stored on the shape.
            LineType lt = GetLineType(lineStyle);
            s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING, lt.Name);

            // lineColor = 0x2000000 invisible
            if (lineColor == 0x2000000)
            {
                s.SetAttribute(ShapeAttribute.ATTR_LINE_STYLE_FLAG_INT, 4096);
            }
        }

        /// <summary>
        /// Any face colour, including null, is turned into a FillStyle and always stored, so shapes
        /// without a face colour still get a default fill style.
        /// </summary>
        private void SetSolidStyle(CadShape s, SkcFaceColor? fc)
        {
            FillStyle fs = ConvertFaceColor(fc);
            s.SetAttribute(ShapeAttribute.ATTR_FILL_STYLE, fs);
        }

        /// <summary>
        /// Each end is set only when its attribute is given. A null argument leaves that end's
        /// attribute as it already was on the shape.
        /// </summary>
        private void SetArrowStyle(CadShape s, SkcArrowAttribute? sa, SkcArrowAttribute? ea)
        {
            if (sa != null)
            {
                var st = ConvertArrowStyle(sa);
                s.SetAttribute(ShapeAttribute.ATTR_STARTARROW_STYLE, st);
            }
            if (ea != null)
            {
                var et = ConvertArrowStyle(ea);
                s.SetAttribute(ShapeAttribute.ATTR_ENDARROW_STYLE, et);
            }
        }

        /// <summary>
        /// Used for lengths, radii and font sizes. It only scales and never shifts.
        /// </summary>
        private double SkcToPreCad(double x)
        {
            return x * Scale;
        }

        /// <summary>
        /// Scales the point and moves it so the paper centre becomes (0,0). For example, at Scale 1
        /// on a 200 by 300 paper, (100,150) maps to (0,0) and (0,0) maps to (-100,-150).
        /// </summary>
        private CadPoint SkcToPreCad(SakraCadHelper.SkcPoint p)
        {
            return new CadPoint(p.X * Scale - Width / 2, p.Y * Scale - Height / 2);
        }

        private LineType GetLineType(int t)
        {
            // Style 0 and any number outside the table give a solid line. Other numbers pick the
            // nearest known line type for that dash pattern.
            if (t > 0 && t < mSkcDotPattern!.Length)
            {
                return LineTypeManager.GetNearLineType(mSkcDotPattern[t]);
            }
            return LineTypeManager.LineTypeSolid;
        }

        /// <summary>
        /// Unpacks an SKC colour with red in the low byte and blue in the third byte. For example,
        /// 0x0000FF becomes Rgb(255, 0, 0). The semi-transparent marker value is mapped to
        /// 0xffffff, and any other bits above the low 24 are discarded by the masks.
        /// </summary>
        public int ConvertColor(int c)
        {
            if (c == 0x1000000)
            {
                // semi trans
                return 0xffffff;
            }

            return ColorHelper.Rgb(c & 0xff, (c >> 8) & 0xff, (c >> 16) & 0xff);
        }

        /// <summary>
        /// Null gives a default FillStyle. A solid colour is converted directly, and gradations
        /// become linear or radial gradients. Any other face-colour type also gives a default
        /// FillStyle.
        /// </summary>
        public FillStyle ConvertFaceColor(SkcFaceColor? skcFaceColor)
        {
            if (skcFaceColor == null)
            {
                return new FillStyle();
            }
            switch (skcFaceColor)
            {
                case SkcSolidColor solidColor:
                    return new FillStyle(ConvertColor(solidColor.Color));

                case SkcGradationColor skcGradationColor:
                    {
                        // Stops always run from the start colour at 0 to the end colour at 1. A
                        // middle stop is inserted at its own position only when Mid is present.
                        List<GradientStop> CreateGradientStopList(SkcGradationColor gc)
                        {
                            List<GradientStop> gl = new List<GradientStop>();
                            gl.Add(new GradientStop(0.0F, ConvertColor(gc.SC)));
                            if (gc.Mid != null)
                            {
                                gl.Add(new GradientStop((float)gc.Mid.Pos, ConvertColor(gc.Mid.Color)));
                            }
                            gl.Add(new GradientStop(1.0F, ConvertColor(gc.EC)));
                            return gl;
                        }

                        // ID 0 is a linear gradient at the given angle, and ID 2 is a radial
                        // gradient centred at P0. Its Y value is flipped with 1 - Y. ID 1 and any
                        // other ID give a plain solid fill.
                        FillColor g = skcGradationColor.ID switch
                        {
                            0 => new LinearGradient(CreateGradientStopList(skcGradationColor), (float)skcGradationColor.Angle),
                            1 => new FillSolid(),
                            2 => new RadialGradient(CreateGradientStopList(skcGradationColor), (float)skcGradationColor.P0.X, 1.0F - (float)skcGradationColor.P0.Y),
                            _ => new FillSolid(),
                        };
                        return new FillStyle(g);
                    }
            }

            return new FillStyle();
        }

        /// <summary>
        /// Maps an SKC arrow ID to a PreCad arrow type. Most types keep the file's size unscaled,
        /// but ID 0 and unknown IDs become no arrow with size 3, and the slash always uses size
        /// 0.75.
        /// </summary>
        private ArrowStyle ConvertArrowStyle(SkcArrowAttribute sa)
        {
            float size = (float)sa.Size;

            return sa.ID switch
            {
                0 => new ArrowStyle(ArrowType.None, 3.0F),
                1 => new ArrowStyle(ArrowType.OpenArrow, size),
                2 => new ArrowStyle(ArrowType.UnfilledArrow, size),
                3 => new ArrowStyle(ArrowType.FilledCircle, size),
                4 => new ArrowStyle(ArrowType.Box, size),
                5 => new ArrowStyle(ArrowType.Slash, 0.75F),
                6 => new ArrowStyle(ArrowType.FilledArrow, size),
                7 => new ArrowStyle(ArrowType.Circle, size),
                _ => new ArrowStyle(ArrowType.None, 3.0F)
            };
        }
    }
}
