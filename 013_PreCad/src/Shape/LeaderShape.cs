/*
 * Builds a leader from its points and styles: CreateShapes turns the last point, the direction of
 * the last segment and LeaderStyle into a text, an optional shelf line and a polyline carrying the
 * start arrow, and returns them as the parts of the shape. TextStyle and StartArrowStyle are views
 * into LeaderStyle, so attribute access, serialization and cloning through either one reach the
 * same style object. Write puts the three styles through the serialize context before the body,
 * and Read starts from the context's styles before applying tags. Every geometric change or handle
 * move ends with Invalidate, and the handles index Points directly.
 */
using System;
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape;

/// <summary>
/// A leader: a line through Points with the arrow at the first point and a text at the last. With
/// LeaderBasis Above or Under the text stands on or hangs from a shelf line that runs on from the
/// last point (horizontally, or along the last segment with LeaderOrientation Parallel), starting
/// LeaderOffset after it and TextOffset away from the shelf. With Over the text follows the end of
/// the line without a shelf; with Free it is centred at (LeaderOffset, TextOffset) from the last
/// point and turned by TextAngle. The fill style is the background of the text.
/// </summary>
public class LeaderShape : FormShapeBase, ITextShape
{
    public LineStyle LineStyle { get; set; } = new(-16777216, 0f, LineTypeManager.LineTypeList[0], 0);
    public FillStyle FillStyle { get; set; } = new();
    public LeaderStyle LeaderStyle { get; set; } = new();
    public string Text { get; set; } = "";
    public List<CadPoint> Points { get; } = new();

    public override string Name => "Leader";
    public override string ShortName => "Lea";

    #region Attribute

    /// <summary>
    /// Setting copies the values into the TextStyle held by LeaderStyle instead of replacing it, so
    /// the instance LeaderStyle owns stays the one in use.
    /// </summary>
    public TextStyle TextStyle
    {
        get => LeaderStyle.TextStyle;
        set => LeaderStyle.TextStyle.Set(value);
    }

    public ArrowStyle StartArrowStyle
    {
        get => LeaderStyle.ArrowStyle;
        set => LeaderStyle.ArrowStyle.Set(value);
    }

    /// <summary>
    /// The styles are asked in this order and the first non-null answer wins, so an id that
    /// LineStyle knows is never answered by a later style.
    /// </summary>
    public override object? GetAttribute(int id)
    {
        object? val = ShapeAttribute.GetAttribute(LineStyle, id);
        if (val != null) return val;
        val = ShapeAttribute.GetAttribute(FillStyle, id);
        if (val != null) return val;
        val = ShapeAttribute.GetAttribute(TextStyle, id);
        if (val != null) return val;
        val = ShapeAttribute.GetAttribute(LeaderStyle, id);
        if (val != null) return val;
        return base.GetAttribute(id);
    }

    public override object? SetAttribute(int id, object? attr)
    {
        // A null value changes nothing and returns null, without reaching any style or the base
        // class.
        if (attr == null) return null;
        object? val = ShapeAttribute.SetAttribute(LineStyle, id, attr);
        if (val != null) return val;
        val = ShapeAttribute.SetAttribute(FillStyle, id, attr);
        if (val != null) return val;
        val = ShapeAttribute.SetAttribute(TextStyle, id, attr);
        if (val != null) return val;
        val = ShapeAttribute.SetAttribute(LeaderStyle, id, attr);
        if (val != null) return val;
        return base.SetAttribute(id, attr);
    }

    #endregion

    #region Serialize

    internal override void Write(ParSerializeWriter w, SerializeContext ctx)
    {
        ctx.Write(w, LineStyle);
        ctx.Write(w, FillStyle);
        ctx.Write(w, LeaderStyle);
        w.WriteBody(SerializeName, pw =>
        {
            pw.WriteString("t", Text);
            pw.WritePoints("vs", Points);
        });
    }

    internal override void Read(ParSerializeReader r, SerializeContext ctx)
    {
        // Styles begin as the context's current ones, so a body without style tags takes the
        // styles Write put through the context before it.
        LineStyle.Set(ctx.LineStyle);
        FillStyle.Set(ctx.FillStyle);
        LeaderStyle.Set(ctx.LeaderStyle);
        // Cleared first so that reading into an existing leader replaces its points instead of
        // appending to them.
        Points.Clear();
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
                    FillStyle.FillColor = FillColorManager.ReadSolidColor(r);
                    break;
                case "leas":
                case "leaderStyle":
                    LeaderStyle.Read(r);
                    break;
                // "points" is the older point format and goes through ReadPointsOld; "vs" and
                // "vertices" use the current one.
                case "points":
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
                default:
                    // Returning false tells the reader that the tag was not handled here.
                    return false;
            }
            return true;
        });
        Invalidate();
    }

    #endregion

    /// <inheritdoc />
    public override CadShape Create()
    {
        return new LeaderShape();
    }

    /// <inheritdoc />
    public override CadShape Clone()
    {
        LeaderShape shape = new()
        {
            Text = Text,
        };
        shape.LeaderStyle.Set(LeaderStyle);
        shape.LineStyle.Set(LineStyle);
        shape.FillStyle.Set(FillStyle);
        // Points are copied, so moving a handle on the clone leaves the original's points where
        // they are.
        foreach (var p in Points) shape.Points.Add(p.Copy());
        return shape;
    }

    /// <inheritdoc />
    public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
    {
        // When leaders are allowed the shape passes whole; otherwise the base class breaks it into
        // simpler shapes.
        if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWLEADER))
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
        // A leader without points produces no parts at all.
        if (Points.Count == 0) return shapes;

        var last = Points[^1];
        // Direction of the last segment; a single point leads to the right.
        var dir = Points.Count >= 2 ? Points[^1] - Points[^2] : new CadPoint(1, 0);
        // A zero-length last segment, such as a repeated last point, also falls back to pointing
        // right.
        if (dir.IsZero()) dir = new CadPoint(1, 0);

        TextShape text = new()
        {
            Text = Text,
        };
        text.TextStyle.Set(TextStyle);
        text.FillStyle.Set(FillStyle);

        if (LeaderStyle.LeaderBasis == LeaderBasis.Free)
        {
            text.Basis = ShapeBasis.Center;
            text.Angle = CadMath.NormalizeAngle360(LeaderStyle.TextAngle);
            // Example: last point (10, 5), LeaderOffset 2 and TextOffset 1 put the text centre at
            // (12, 6), whatever the line's direction.
            text.P0.Set(last + new CadPoint(LeaderStyle.LeaderOffset, LeaderStyle.TextOffset));
            text.InitSize(d);
        }
        else
        {
            // The shelf runs on from the last point; horizontally it takes the side the line
            // arrives from.
            CadPoint u = LeaderStyle.LeaderOrientation == LeaderOrientation.Parallel
                ? dir.UnitPoint()
                : new CadPoint(dir.X < 0 && !CadMath.FloatEQ(dir.X, 0) ? -1 : 1, 0);
            // Example: a horizontal line arriving leftwards gives u = (-1, 0) and a shelf angle of
            // 180, which GetUpwardsTextAngle turns to 0, so up is (0, 1).
            double angle = ShapeHelper.GetUpwardsTextAngle(u.GetAngle360());
            var up = CadPoint.Pole(CadMath.DegToRad(angle + 90));
            text.Angle = angle;
            // InitSize has to come before Width is read, because the shelf length and the text
            // centre both depend on the measured width.
            text.InitSize(d);
            double tw = text.Width;

            if (LeaderStyle.LeaderBasis == LeaderBasis.Over)
            {
                // The text follows the end of the line, its near edge LeaderOffset away.
                bool forward = CadPoint.Dot(u, CadPoint.Pole(CadMath.DegToRad(angle))) >= 0;
                text.Basis = forward ? ShapeBasis.CenterLeft : ShapeBasis.CenterRight;
                text.P0.Set(last + u * LeaderStyle.LeaderOffset);
            }
            else
            {
                // Example: last (0, 0), u (1, 0), LeaderOffset 2 and text width 10 give mid (7,
                // 0); the shelf then runs from (0, 0) to (12, 0), ending under the far edge of the
                // text.
                var mid = last + u * (LeaderStyle.LeaderOffset + tw * 0.5);
                if (LeaderStyle.LeaderBasis == LeaderBasis.Under)
                {
                    text.Basis = ShapeBasis.TopCenter;
                    text.P0.Set(mid - up * LeaderStyle.TextOffset);
                }
                else
                {
                    text.Basis = ShapeBasis.BottomCenter;
                    // Above puts the text's bottom centre TextOffset up from the shelf, e.g. (7,
                    // 1) for TextOffset 1, while Under hangs its top centre the same distance
                    // below.
                    text.P0.Set(mid + up * LeaderStyle.TextOffset);
                }
                LineShape shelf = new();
                shelf.LineStyle.Set(LineStyle);
                shelf.P0.Set(last);
                shelf.P1.Set(last + u * (LeaderStyle.LeaderOffset + tw));
                // An invalid shelf, for instance one of zero length, is dropped while the text is
                // still placed.
                if (shelf.IsValid(d)) shapes.Add(shelf);
            }
        }
        text.Invalidate();
        shapes.Add(text);

        // A single point gives only the text; the line, with its arrow at the first point, needs
        // at least two points.
        if (Points.Count >= 2)
        {
            PolylineShape line = new();
            line.LineStyle.Set(LineStyle);
            line.StartArrowStyle.Set(StartArrowStyle);
            foreach (var p in Points)
                line.AddPoint(p.Copy());
            shapes.Add(line);
        }
        return shapes;
    }

    public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
    {
        Matrix2D m2 = new(m.A, m.B, m.C, m.D);
        // The text and the distances of the style follow the scale of the matrix, as the other
        // annotation shapes do.
        TextShape.TransformTextStyle(TextStyle, TextStyle.FontHeight, TextStyle.FontHeight, 0, m2);
        // k is the length of the matrix image of a 45° unit vector: a uniform scale of 2 gives 2,
        // and scaling x by 2 and y by 1 gives about 1.58.
        double k = (m2 * CadPoint.Pole(Math.PI / 4.0)).Hypot();
        LeaderStyle.LeaderOffset = (float)(LeaderStyle.LeaderOffset * k);
        LeaderStyle.TextOffset = (float)(LeaderStyle.TextOffset * k);
        Transform(m);
        // Only with withLine do the line width, arrow and fill follow the matrix as well.
        if (withLine)
        {
            LineStyle.TransformWithParameter(m);
            StartArrowStyle.TransformWithParameter(m);
            FillStyle.TransformWithParameter(m);
        }
    }

    /// <summary>
    /// Only the points move here; the text size and the style offsets are left to
    /// TransformWithParameter.
    /// </summary>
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
    /// There is one handle per point, and handle i is Points[i] itself.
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
        // The point is moved in place and the same index is returned.
        Invalidate();
        Points[i].Set(p);
        return i;
    }

    #endregion

    /// <inheritdoc />
    protected override SnapPoint[] GetSnapPointArray(DrawContext d)
    {
        List<SnapPoint> list = new();
        foreach (var v in Points)
            list.Add(new SnapPoint(v, SnapFlag.Vertex));
        return list.ToArray();
    }
}
