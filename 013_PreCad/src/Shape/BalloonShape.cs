/*
 * Models a balloon annotation: a leader polyline through Points that ends in a circle with
 * centered text, placed just past the last point along the last segment's direction. Line, fill
 * and balloon styles live in their own objects, and TextStyle and StartArrowStyle pass through to
 * BalloonStyle. Serialization writes the styles through the context before a body of text and
 * vertices. Reading seeds the styles from the context first, then applies tags. Geometry is
 * rebuilt in CreateShapes, so every method that moves points calls Invalidate.
 */
using System;
using System.Collections.Generic;
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape;

public class BalloonShape : FormShapeBase, ITextShape
{
    public LineStyle LineStyle { get; set; } = new(-16777216, 0f, LineTypeManager.LineTypeList[0], 0);
    public FillStyle FillStyle { get; set; } = new();
    public BalloonStyle BalloonStyle { get; set; } = new();
    public string Text { get; set; } = "";
    public List<CadPoint> Points { get; } = new();

    public override string Name => "Balloon";
    public override string ShortName => "Bal";

    #region Attribute

    /// <summary>
    /// The getter always returns the object held by BalloonStyle. The setter passes the value to
    /// Set on that existing object instead of swapping the reference.
    /// </summary>
    public TextStyle TextStyle
    {
        get => BalloonStyle.TextStyle;
        set => BalloonStyle.TextStyle.Set(value);
    }

    public ArrowStyle StartArrowStyle
    {
        get => BalloonStyle.ArrowStyle;
        set => BalloonStyle.ArrowStyle.Set(value);
    }

    /// <summary>
    /// Sources are tried in a fixed order (line, fill, text, balloon, then base), and the first
    /// non-null result wins. An id that more than one style recognises is answered by the earlier
    /// one.
    /// </summary>
    public override object? GetAttribute(int id)
    {
        object? val = ShapeAttribute.GetAttribute(LineStyle, id);
        if (val != null) return val;

        val = ShapeAttribute.GetAttribute(FillStyle, id);
        if (val != null) return val;

        val = ShapeAttribute.GetAttribute(TextStyle, id);
        if (val != null) return val;

        val = ShapeAttribute.GetAttribute(BalloonStyle, id);
        if (val != null) return val;

        return base.GetAttribute(id);
    }

    public override object? SetAttribute(int id, object? attr)
    {
        // A null value returns null at once and never reaches base, so no attribute can be cleared
        // by passing null.
        if (attr == null) return null;

        object? val = ShapeAttribute.SetAttribute(LineStyle, id, attr);
        if (val != null) return val;

        val = ShapeAttribute.SetAttribute(FillStyle, id, attr);
        if (val != null) return val;

        val = ShapeAttribute.SetAttribute(TextStyle, id, attr);
        if (val != null) return val;

        val = ShapeAttribute.SetAttribute(BalloonStyle, id, attr);
        if (val != null) return val;

        return base.SetAttribute(id, attr);
    }

    #endregion

    #region Serialize

    /// <summary>
    /// The styles go out through the context ahead of the body, and Read recovers them from ctx
    /// before parsing the body's tags.
    /// </summary>
    internal override void Write(ParSerializeWriter w, SerializeContext ctx)
    {
        ctx.Write(w, LineStyle);
        ctx.Write(w, FillStyle);
        ctx.Write(w, BalloonStyle);
        w.WriteBody(SerializeName, pw =>
        {
            pw.WriteString("t", Text);
            pw.WritePoints("vs", Points);
        });
    }

    internal override void Read(ParSerializeReader r, SerializeContext ctx)
    {
        // The styles are seeded from the context so that a body without style tags keeps the
        // styles that were written ahead of it.
        LineStyle.Set(ctx.LineStyle);
        FillStyle.Set(ctx.FillStyle);
        BalloonStyle.Set(ctx.BalloonStyle);
        r.ReadTags2((pr, tag) =>
        {
            switch (tag)
            {
                case "ls":
                case "lineStyle":
                    LineStyle.Read(r);
                    break;
                case "fs":
                case "fillStyle":
                    FillStyle.Read(r);
                    break;
                case "solidStyle":
                    // This legacy tag replaces only the fill colour and leaves the rest of
                    // FillStyle as it was seeded.
                    FillStyle.FillColor = FillColorManager.ReadSolidColor(r);
                    break;
                case "bs":
                case "balloonStyle":
                    BalloonStyle.Read(r);
                    break;
                case "points":
                    // Both the old and the new point formats append into the existing Points list.
                    r.ReadPointsOld(Points);
                    break;
                case "vs":
                case "vertices":
                    r.ReadPoints(Points);
                    break;
                case "t":
                case "text":
                    Text = r.ReadString()!;
                    break;
                // Returning false marks the tag as not consumed by this shape.
                default:
                    return false;
            }
            return true;
        });
    }

    #endregion

    /// <inheritdoc />
    public override CadShape Create()
    {
        return new BalloonShape();
    }

    /// <inheritdoc />
    public override CadShape Clone()
    {
        // Styles are copied with Set into the clone's own style objects, and each point is copied,
        // so moving the clone's vertices leaves the original untouched.
        BalloonShape shape = new()
        {
            Text = Text,
        };
        shape.BalloonStyle.Set(BalloonStyle);
        shape.LineStyle.Set(LineStyle);
        shape.FillStyle.Set(FillStyle);
        foreach (var p in Points) shape.Points.Add(p.Copy());
        return shape;
    }

    /// <inheritdoc />
    public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
    {
        // When balloons are allowed, the shape is kept whole as one cloned segment and the count
        // is 1. Otherwise the base class decomposes it.
        if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWBALLOON))
        {
            shapes.Add(Clone());
            return 1;
        }

        return base.GetShapeSegment(d, shapes, flag);
    }

    /// <inheritdoc />
    protected override CadShapeArray CreateShapes(DrawContext d)
    {
        CadShapeArray shapes = new();
        // The last two points give the leader direction, so fewer than two produce no geometry.
        if (Points.Count < 2) return shapes;
        CadPoint v = new();
        if (Points.Count >= 2) v.Set(Points[^1] - Points[^2]);
        // With points (0,0),(10,0) and Radius 5, v becomes (5,0) and the centre is (15,0). The
        // circle then touches the leader's end at (10,0).
        v.Unit();
        v.Magnify(BalloonStyle.Radius);

        CircleShape circle = new();
        circle.LineStyle.Set(LineStyle);
        circle.FillStyle.Set(FillStyle);
        circle.Radius = BalloonStyle.Radius;
        circle.P0.Set(Points[^1] + v);
        shapes.Add(circle);

        TextShape text = new()
        {
            Text = Text,
        };
        text.TextStyle.Set(TextStyle);
        text.Basis = ShapeBasis.Center;
        text.P0.Set(Points[^1] + v);
        // The text is measured with the draw context before it is added.
        text.InitSize(d);
        shapes.Add(text);

        PolylineShape line = new();
        line.LineStyle.Set(LineStyle);
        // The arrow sits at Points[0], the leader's free end away from the circle.
        line.StartArrowStyle.Set(StartArrowStyle);
        foreach (var p in Points)
            line.AddPoint(p);
        shapes.Add(line);

        return shapes;
    }

    public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
    {
        Matrix2D m2 = new(m.A, m.B, m.C, m.D);
        // Only A–D of the matrix are used. The font height is scaled by transforming a square of
        // that size and taking the resulting height.
        var param = CadPointHelper.TransformedRectangle((double)TextStyle.FontHeight, (double)TextStyle.FontHeight, 0.0, m2);
        TextStyle.FontHeight = (float)param.Height;
        // The radius scales by the length of a transformed 45° unit vector. Under a uniform scale
        // of 2, a radius of 5 becomes 10.
        CadPoint pp = CadPoint.Pole(Math.PI / 4.0);
        CadPoint ppp = m2 * pp;
        BalloonStyle.Radius = (float)((double)BalloonStyle.Radius * ppp.Hypot());
        Transform(m);
        // Line width, arrow and fill parameters are scaled only on request.
        if (withLine)
        {
            LineStyle.TransformWithParameter(m);
            StartArrowStyle.TransformWithParameter(m);
            FillStyle.TransformWithParameter(m);
        }
    }

    public override void Transform(TransformMatrix m)
    {
        foreach (var v in Points)
            v.Set(m * v);
        Invalidate();
    }

    public override void Offset(CadPoint dp)
    {
        foreach (var v in Points)
            v.Offset(dp);
        Invalidate();
    }

    public override void Rotate(CadPoint p0, double rad)
    {
        foreach (var v in Points)
            v.Rotate(p0, rad);
        Invalidate();
    }

    #region Handle

    /// <summary>
    /// There is one handle per vertex, and SetHandle returns the same index it moved.
    /// </summary>
    protected override int NumHandle()
    {
        return Points.Count;
    }

    protected override CadPoint GetHandle(int i, DrawContext d)
    {
        return Points[i];
    }

    protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
    {
        Invalidate();
        Points[i].Set(p);
        return i;
    }

    #endregion

    #region  特徴点

    /// <inheritdoc />
    protected override SnapPoint[] GetSnapPointArray(DrawContext d)
    {
        // Every vertex becomes a snap point, but only once the shape has enough points to draw.
        if (Points.Count < 2) return [];
        List<SnapPoint> list = new();
        foreach (var v in Points)
            list.Add(new SnapPoint(v, SnapFlag.Vertex));
        return list.ToArray();
    }

    #endregion
}
