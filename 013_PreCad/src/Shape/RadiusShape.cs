/*
 * Builds a radius dimension from two points, P0 and P1, with the label placed at the fraction
 * TextPosition along the way from P0 to P1. CreateShapes turns the points and the RadiusStyle
 * settings into a line, an optional second line segment near P1, a text shape and any tolerance
 * shapes. A TextPosition below one is treated as auto-fit, and the arrow mode decides which line
 * carries the arrow. Editing goes through three handles, and Invalidate is called whenever the
 * points change.
 */
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;
using PreCad.Snap;
using static PreCad.Shape.Helpers.ShapeHelper;

namespace PreCad.Shape;

public class RadiusShape : DimensionShapeBase
{
    /// <inheritdoc />
    public override string Name => "Radius";
    /// <inheritdoc />
    public override string ShortName => "Rad";
    /// <inheritdoc />
    public override DimensionStyleBase DimensionStyle { get; } = new RadiusStyle();
    /// <summary>
    /// Both endpoints are read and written by serialization under the tags "p0" and "p1", and they
    /// are moved by the transform methods.
    /// </summary>
    public CadPoint P0 { get; set; } = new();
    public CadPoint P1 { get; set; } = new();
    /// <summary>
    /// Return the DimensionStyle as RadiusStyle
    /// </summary>
    /// <remarks>
    /// This method returns the current instance of the DimensionStyle property cast to RadiusStyle.
    /// </remarks>
    /// <example>
    /// This sample shows how to call the GetRadiusStyle method.
    /// <code>
    /// var radiusStyle = dimensionShape.GetRadiusStyle();
    /// </code>
    /// </example>
    /// <returns>The RadiusStyle of the DimensionStyle.</returns>
    public RadiusStyle GetRadiusStyle() => (RadiusStyle)this.DimensionStyle;
    /// <summary>
    /// Accesses the ArrowStyle of a starting point.
    /// </summary>
    public ArrowStyle StartArrowStyle
    {
        // The start arrow is the arrow style stored in the RadiusStyle, so setting it copies
        // values into that style.
        get => ((RadiusStyle)this.DimensionStyle).ArrowStyle;
        set => ((RadiusStyle)this.DimensionStyle).ArrowStyle.Set(value);
    }

    /// <inheritdoc />
    public override object? GetAttribute(int id)
    {
        // Radius-specific attributes are tried first; the base class handles an id only when that
        // lookup returns null.
        var ret = ShapeAttribute.GetAttribute((RadiusStyle)this.DimensionStyle, id);
        if (ret != null)
        {
            return ret;
        }
        return base.GetAttribute(id);
    }
    /// <inheritdoc />
    public override object? SetAttribute(int id, object attr)
    {
        if (attr == null)
        {
            return null;
        }
        var ret = ShapeAttribute.SetAttribute((RadiusStyle)this.DimensionStyle, id, attr);
        if (ret != null)
        {
            return ret;
        }
        return base.SetAttribute(id, attr);
    }

    /// <inheritdoc />
    public override CadShape Clone()
    {
        var shape = new RadiusShape();
        shape.P0.Set(P0);
        shape.P1.Set(P1);
        this.Copy(shape);
        return shape;
    }

    /// <inheritdoc />
    public override CadShape Create() => new RadiusShape();

    /// <inheritdoc />
    public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
    {
        // When the caller accepts radius shapes, the dimension is passed on whole as one clone
        // instead of being split.
        if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWRADIUS))
        {
            shapes.Add(this.Clone());
            return 1;
        }
        return base.GetShapeSegment(d, shapes, flag);
    }

    /// <inheritdoc />
    internal override bool ReadParams(ParSerializeReader r, string tag)
    {
        switch (tag)
        {
            case "p0":
                this.P0 = r.ReadPoint();
                return true;
            case "p1":
                this.P1 = r.ReadPoint();
                return true;
            default:
                return false;
        }
    }
    /// <inheritdoc />
    internal override void WriteParams(ParSerializeWriter w)
    {
        w.WritePoint("p0", P0);
        w.WritePoint("p1", P1);
    }

    /// <inheritdoc />
    public override void Transform(TransformMatrix m)
    {
        P0 = m * P0;
        P1 = m * P1;
        this.Invalidate();
    }
    /// <inheritdoc />
    public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
    {
        // Only the linear part of m is used here, because text size and offset lengths do not
        // depend on translation.
        var rm = new Matrix2D(m.A, m.B, m.C, m.D);
        // font
        {
            // The text style is transformed using the label angle worked out from the points
            // before they move, so this must run before Transform.
            var (_, rad) = GetDimensionPoint(P0, P1, TextPosition, DimensionStyle.TextOffset);
            TextShape.TransformTextStyle(this.TextStyle, this.TextStyle.FontHeight, this.TextStyle.FontHeight, rad, rm);
        }

        var style = (RadiusStyle)DimensionStyle;
        // The text offset lies perpendicular to P0→P1 and the extension lies along it; each is
        // mapped through the matrix and its new length is stored. With a uniform scale of 2, both
        // values double.
        var v1 = (P1 - P0).UnitPoint();
        var v = v1.RotatePoint(RAD90) * style.TextOffset;
        var ex = v1 * style.DimensionLineExtension;

        var vdst = rm * v;
        var exdst = rm * ex;
        style.TextOffset = (float)vdst.Hypot();
        style.DimensionLineExtension = (float)exdst.Hypot();

        this.Transform(m);
        if (withLine)
        {
            this.LineStyle.TransformWithParameter(m);
            this.StartArrowStyle.TransformWithParameter(m);
            this.FillStyle.TransformWithParameter(m);
        }
    }
    /// <inheritdoc />
    public override void Scale(CadPoint p0, double mx, double my)
    {
        P0.Magnify(p0, mx, my);
        P1.Magnify(p0, mx, my);
        this.Invalidate();
    }
    /// <inheritdoc />
    public override void Offset(CadPoint dp)
    {
        this.Invalidate();
        // The points are moved after Invalidate here, unlike Scale, which invalidates afterwards.
        P0 += dp;
        P1 += dp;
    }
    /// <inheritdoc />
    public override void Rotate(CadPoint p0, double rad)
    {
        this.Invalidate();
        P0.Rotate(p0, rad);
        P1.Rotate(p0, rad);
    }

    /// <inheritdoc />
    protected override int NumHandle() => 3;
    /// <inheritdoc />
    protected override CadPoint GetHandle(int i, DrawContext d)
    {
        // Handle 2 is the text point: with P0 (0,0), P1 (10,0) and TextPosition 0.5 it sits at
        // (5,0). Any other index falls back to P0.
        return i switch
        {
            0 => P0,
            1 => P1,
            2 => (P1 - P0) * TextPosition + P0,
            _ => P0,
        };
    }
    /// <inheritdoc />
    protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
    {
        this.Invalidate();
        switch (i)
        {
            case 0:
                P0.Set(p);
                break;
            case 1:
                P1.Set(p);
                break;
            case 2:
                // Moving the text handle updates the text position through the helper instead of
                // moving a stored point.
                DimensionShapeHelper.SetDimensionTextPoint(this, P0, P1, p);
                break;
        }

        return i;
    }
    /// <inheritdoc />
    protected override SnapPoint[] GetSnapPointArray(DrawContext d)
    {
        var points = new SnapPoint[2];
        points[0] = new SnapPoint(P0, SnapFlag.Vertex);
        points[1] = new SnapPoint(P1, SnapFlag.Vertex);
        return points;
    }

    /// <inheritdoc />
    protected override CadShapeArray CreateShapes(DrawContext d)
    {
        var shapes = new CadShapeArray();

        var style = (RadiusStyle)this.DimensionStyle;
        // draw radius line
        var line = new LineShape();
        line.LineStyle.Set(this.LineStyle);
        line.P0.Set(P0);
        line.P1.Set(P1);

        // arrow
        var dimLine = new LineShape();
        dimLine.LineStyle.Set(this.LineStyle);
        dimLine.P0.Set(P0);
        dimLine.P1.Set(P1);

        // Auto-fit means TextPosition is below one, so the label lies between P0 and P1.
        var autoFit = TextPosition < 1;
        // The condition is true when FromText is set or auto-fit is off; the main line then starts
        // at the text point instead of at P0.
        if (autoFit && style.FromText || !autoFit)
        {
            line.P0.Set((P1 - P0) * TextPosition + P0);
        }
        // The main line carries the arrow at P1 in Auto mode, in Inner mode with auto-fit, and in
        // Outer mode without it.
        if (style.ArrowMode == DimensionArrowMode.Auto || (style.ArrowMode == DimensionArrowMode.Inner && autoFit) || (style.ArrowMode == DimensionArrowMode.Outer && !autoFit))
        {
            line.EndArrowStyle.Set(style.ArrowStyle);
        }
        var vdn = (P1 - P0);
        vdn.Unit();
        if (autoFit)
        {
            // With auto-fit and Outer mode, the second segment runs from beyond P1 back to P1 and
            // carries the arrow; in other modes it collapses to P1.
            dimLine.P0.Set(style.ArrowMode == DimensionArrowMode.Outer ? P1 + vdn * style.DimensionLineExtension : P1);
            if (style.ArrowMode == DimensionArrowMode.Outer)
            {
                dimLine.EndArrowStyle.Set(style.ArrowStyle);
            }
        }
        else
        {
            // Without auto-fit, Inner and Outer both draw the extension length just inside P1, and
            // only Inner gives it an arrow; Auto with FromText collapses it to P1.
            switch (style.ArrowMode)
            {
                case DimensionArrowMode.Auto:
                    if (style.FromText)
                    {
                        dimLine.P0.Set(P1);
                    }
                    break;
                case DimensionArrowMode.Inner:
                    dimLine.P0.Set(P1 - vdn * style.DimensionLineExtension);
                    dimLine.EndArrowStyle.Set(style.ArrowStyle);
                    break;
                case DimensionArrowMode.Outer:
                    dimLine.P0.Set(P1 - vdn * style.DimensionLineExtension);
                    break;
            }
        }
        // Lines that fail IsValid are left out, which is how a collapsed second segment is
        // dropped.
        if (line.IsValid(d))
        {
            shapes.Add(line);
        }
        if (dimLine.IsValid(d))
        {
            shapes.Add(dimLine);
        }

        var ts = CreateTextShape(TextPosition, d);
        shapes.Add(ts);
        this.AddToleranceShape(d, shapes, ts);

        return shapes;
    }

    /// <summary>
    /// Create TextShape from points
    /// </summary>
    /// <param name="tp">Sample: If tp is 0.5, the input is the point between p0 and p1 is the midpoint.</param>
    private TextShape CreateTextShape(float tp, DrawContext d)
    {

        var ts = new TextShape()
        {
            Basis = ShapeBasis.BottomCenter
        };

        var direction = (P1 - P0);
        // The label length is P0 to P1 converted into document units with the style's unit of
        // length.
        var dist = d.PaperToDoc(direction.Hypot(), this.GetRadiusStyle().UnitOfLength);

        // The direction is flipped to point right, or up when vertical, so the text reads upright:
        // P0 (0,0) and P1 (-3,-4) give (3,4).
        if (direction.X < 0)
        {
            direction.Negative();
        }

        if (CadMath.FloatEQ(direction.X, 0))
        {
            direction.Y = System.Math.Abs(direction.Y);
        }

        ts.Angle = direction.GetAngle360();
        // The unit direction turned 90 degrees and scaled by TextOffset lifts the text off the
        // dimension line.
        direction.Unit();
        direction.Rotate90();
        direction *= this.DimensionStyle.TextOffset;

        ts.P0.Set((P1 - P0) * tp + P0 + direction);
        // With auto dimension enabled, the stored Text is overwritten by the formatted length each
        // time shapes are built.
        if (this.EnableAutoDimension)
        {
            Text = this.DimensionStyle.FormatStyle.Convert(dist);
        }
        ts.Text = Text;
        ts.TextStyle.Set(this.DimensionStyle.TextStyle);
        ts.FillStyle.Set(this.FillStyle);
        ts.InitSize(d);
        return ts;


    }
}
