namespace SfcHelper;

// The features of an .sfc file that describe shapes. Coordinates and lengths are millimetres on
// the sheet (origin at its lower-left corner, Y up), angles are degrees counter-clockwise.
// Color, LineType, LineWidth and Font are numbers of entries in SxfTable's maps; Layer is the
// number of an entry in SxfTable.LayerMap.

/// <summary>
/// A feature that is placed on a layer.
/// </summary>
public abstract class SxfShape
{
    public int Layer { get; set; }
}

/// <summary>
/// A shape drawn with a line style.
/// </summary>
public abstract class SxfLineStyleShape : SxfShape
{
    public int Color { get; set; }
    public int LineType { get; set; }
    public int LineWidth { get; set; }
}

/// <summary>
/// point_marker_feature. MarkerCode 1..7 = asterisk, circle, dot, plus, square, triangle, x.
/// </summary>
public class SxfPointMarker : SxfShape
{
    public int Color { get; set; }
    public double StartX { get; set; }
    public double StartY { get; set; }
    public int MarkerCode { get; set; }
    public double RotateAngle { get; set; }
    public double Scale { get; set; }
}

/// <summary>
/// line_feature.
/// </summary>
public class SxfLineShape : SxfLineStyleShape
{
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
}

/// <summary>
/// polyline_feature.
/// </summary>
public class SxfPolylineShape : SxfLineStyleShape
{
    public List<double> VertexX { get; } = new();
    public List<double> VertexY { get; } = new();
}

/// <summary>
/// circle_feature.
/// </summary>
public class SxfCircleShape : SxfLineStyleShape
{
    public double CenterX { get; set; }
    public double CenterY { get; set; }
    public double Radius { get; set; }
}

/// <summary>
/// arc_feature. Direction 0 = counter-clockwise from StartAngle to EndAngle, 1 = clockwise. (Not
/// derived from SxfCircleShape: the converter tests for a circle before an arc.)
/// </summary>
public class SxfArcShape : SxfLineStyleShape
{
    public double CenterX { get; set; }
    public double CenterY { get; set; }
    public double Radius { get; set; }
    public int Direction { get; set; }
    public double StartAngle { get; set; }
    public double EndAngle { get; set; }
}

/// <summary>
/// ellipse_feature.
/// </summary>
public class SxfEllipseShape : SxfLineStyleShape
{
    public double CenterX { get; set; }
    public double CenterY { get; set; }
    public double RadiusX { get; set; }
    public double RadiusY { get; set; }
    public double RotateAngle { get; set; }
}

/// <summary>
/// ellipse_arc_feature. Direction as for SxfArcShape. (Not derived from SxfEllipseShape, for the
/// same reason.)
/// </summary>
public class SxfEllipseArcShape : SxfLineStyleShape
{
    public double CenterX { get; set; }
    public double CenterY { get; set; }
    public double RadiusX { get; set; }
    public double RadiusY { get; set; }
    public double RotateAngle { get; set; }
    public int Direction { get; set; }
    public double StartAngle { get; set; }
    public double EndAngle { get; set; }
}

/// <summary>
/// text_string_feature. (TextX, TextY) is the reference point BPnt (1..9 = top-left, top-centre,
/// top-right, middle-left, centre, middle-right, bottom-left, bottom-centre, bottom-right); Width is
/// the width of the whole string, Spc the spacing between characters; Direct 1 = horizontal,
/// 2 = vertical.
/// </summary>
public class SxfTextShape : SxfShape
{
    public int Color { get; set; }
    public int Font { get; set; }
    public string Str { get; set; } = "";
    public double TextX { get; set; }
    public double TextY { get; set; }
    public double Height { get; set; }
    public double Width { get; set; }
    public double Spc { get; set; }
    public double Angle { get; set; }
    public double Slant { get; set; }
    public int BPnt { get; set; }
    public int Direct { get; set; }
}

/// <summary>
/// spline_feature: the points through which the curve is defined.
/// </summary>
public class SxfSplineShape : SxfLineStyleShape
{
    public List<double> VertexX { get; } = new();
    public List<double> VertexY { get; } = new();
}

/// <summary>
/// The text of a dimension, label or balloon (text_string_feature's fields that they carry).
/// </summary>
public abstract class SxfDimensionTextShape : SxfLineStyleShape
{
    public int Font { get; set; }
    public string Str { get; set; } = "";
    public double TextX { get; set; }
    public double TextY { get; set; }
    public double Height { get; set; }
    public double Width { get; set; }
    public double Angle { get; set; }
    public int BPnt { get; set; }
}

/// <summary>
/// linear_dim_feature. Sun* = the ends of the dimension line; Ho1*/Ho2* = the two extension lines
/// (X0/Y0 the point measured, X1/Y1 the start, X2/Y2 the end) present when Flag2/Flag3 is 1;
/// Arr1*/Arr2* = the arrows (Code1 the kind, Code2 0 = none, X/Y the tip, R the size ratio); the
/// text is shown when Flag4 is 1.
/// </summary>
public class SxfLinearDimShape : SxfDimensionTextShape
{
    public double SunX1 { get; set; }
    public double SunY1 { get; set; }
    public double SunX2 { get; set; }
    public double SunY2 { get; set; }
    public int Flag2 { get; set; }
    public double Ho1X0 { get; set; }
    public double Ho1Y0 { get; set; }
    public double Ho1X1 { get; set; }
    public double Ho1Y1 { get; set; }
    public double Ho1X2 { get; set; }
    public double Ho1Y2 { get; set; }
    public int Flag3 { get; set; }
    public double Ho2X0 { get; set; }
    public double Ho2Y0 { get; set; }
    public double Ho2X1 { get; set; }
    public double Ho2Y1 { get; set; }
    public double Ho2X2 { get; set; }
    public double Ho2Y2 { get; set; }
    public int Arr1Code1 { get; set; }
    public int Arr1Code2 { get; set; }
    public double Arr1X { get; set; }
    public double Arr1Y { get; set; }
    public double Arr1R { get; set; }
    public int Arr2Code1 { get; set; }
    public int Arr2Code2 { get; set; }
    public double Arr2X { get; set; }
    public double Arr2Y { get; set; }
    public double Arr2R { get; set; }
    public int Flag4 { get; set; }
}

/// <summary>
/// angular_dim_feature: the dimension arc about (SunX, SunY) with SunRadius from SunAngle0 to
/// SunAngle1; the other fields as for SxfLinearDimShape.
/// </summary>
public class SxfAngularDimShape : SxfDimensionTextShape
{
    public double SunX { get; set; }
    public double SunY { get; set; }
    public double SunRadius { get; set; }
    public double SunAngle0 { get; set; }
    public double SunAngle1 { get; set; }
    public int Flag2 { get; set; }
    public double Ho1X0 { get; set; }
    public double Ho1Y0 { get; set; }
    public double Ho1X1 { get; set; }
    public double Ho1Y1 { get; set; }
    public double Ho1X2 { get; set; }
    public double Ho1Y2 { get; set; }
    public int Flag3 { get; set; }
    public double Ho2X0 { get; set; }
    public double Ho2Y0 { get; set; }
    public double Ho2X1 { get; set; }
    public double Ho2Y1 { get; set; }
    public double Ho2X2 { get; set; }
    public double Ho2Y2 { get; set; }
    public int Arr1Code1 { get; set; }
    public int Arr1Code2 { get; set; }
    public double Arr1X { get; set; }
    public double Arr1Y { get; set; }
    public double Arr1R { get; set; }
    public int Arr2Code1 { get; set; }
    public int Arr2Code2 { get; set; }
    public double Arr2X { get; set; }
    public double Arr2Y { get; set; }
    public double Arr2R { get; set; }
    public int Flag4 { get; set; }
}

/// <summary>
/// radius_dim_feature: the dimension line from (SunX1, SunY1) to (SunX2, SunY2), one arrow; the
/// text is shown when Flag is 1.
/// </summary>
public class SxfRadiusDimShape : SxfDimensionTextShape
{
    public double SunX1 { get; set; }
    public double SunY1 { get; set; }
    public double SunX2 { get; set; }
    public double SunY2 { get; set; }
    public int ArrCode1 { get; set; }
    public int ArrCode2 { get; set; }
    public double ArrX { get; set; }
    public double ArrY { get; set; }
    public double ArrR { get; set; }
    public int Flag { get; set; }
}

/// <summary>
/// diameter_dim_feature: as SxfRadiusDimShape with an arrow at each end.
/// </summary>
public class SxfDiameterDimShape : SxfDimensionTextShape
{
    public double SunX1 { get; set; }
    public double SunY1 { get; set; }
    public double SunX2 { get; set; }
    public double SunY2 { get; set; }
    public int Arr1Code1 { get; set; }
    public int Arr1Code2 { get; set; }
    public double Arr1X { get; set; }
    public double Arr1Y { get; set; }
    public double Arr1R { get; set; }
    public int Arr2Code1 { get; set; }
    public int Arr2Code2 { get; set; }
    public double Arr2X { get; set; }
    public double Arr2Y { get; set; }
    public double Arr2R { get; set; }
    public int Flag { get; set; }
}

/// <summary>
/// label_feature: a leader through the vertices (the first one carries the arrow ArrCode, size
/// ratio ArrR) with a text.
/// </summary>
public class SxfLabelShape : SxfDimensionTextShape
{
    public List<double> VertexX { get; } = new();
    public List<double> VertexY { get; } = new();
    public int ArrCode { get; set; }
    public double ArrR { get; set; }
}

/// <summary>
/// balloon_feature: a leader through the vertices ending at a circle of Radius that holds the text.
/// </summary>
public class SxfBalloonShape : SxfDimensionTextShape
{
    public List<double> VertexX { get; } = new();
    public List<double> VertexY { get; } = new();
    public double Radius { get; set; }
    public int ArrCode { get; set; }
    public double ArrR { get; set; }
}

/// <summary>
/// sfig_locate_feature: the composite figure Name placed at (X, Y), scaled by RatioX/RatioY, then
/// turned by Angle. Layer 0 keeps each member on its own layer.
/// </summary>
public class SxfSfiglocShape : SxfShape
{
    public string Name { get; set; } = "";
    public double X { get; set; }
    public double Y { get; set; }
    public double Angle { get; set; }
    public double RatioX { get; set; }
    public double RatioY { get; set; }
}

/// <summary>
/// A fill bounded by the composite curve OutId with holes InId (ids of composite_curve_org_feature).
/// </summary>
public abstract class SxfFillAreaShape : SxfShape
{
    public int OutId { get; set; }
    public List<int> InId { get; } = new();
}

/// <summary>
/// fill_area_style_colour_feature: a solid fill.
/// </summary>
public class SxfFillAreaStyleColorShape : SxfFillAreaShape
{
    public int Color { get; set; }
}

/// <summary>
/// fill_area_style_hatching_feature: up to four families of parallel lines.
/// </summary>
public class SxfFillAreaStyleHatchingShape : SxfFillAreaShape
{
    public List<SxfHatchingPattern> HatchingPatternList { get; } = new();
}

/// <summary>
/// One family of hatching lines: through (StartX, StartY) at Angle, Spacing apart.
/// </summary>
public class SxfHatchingPattern
{
    public int Color { get; set; }
    public int LineType { get; set; }
    public int LineWidth { get; set; }
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double Spacing { get; set; }
    public double Angle { get; set; }
}

/// <summary>
/// fill_area_style_tiles_feature: the externally defined symbol Name, scaled by PatternScaleX/Y and
/// turned by PatternAngle, repeated from (PatternX, PatternY) along two vectors given as length
/// and angle.
/// </summary>
public class SxfFillAreaStyleTilesShape : SxfFillAreaShape
{
    public string Name { get; set; } = "";
    public int Color { get; set; }
    public double PatternX { get; set; }
    public double PatternY { get; set; }
    public double PatternVector1 { get; set; }
    public double PatternVector1Angle { get; set; }
    public double PatternVector2 { get; set; }
    public double PatternVector2Angle { get; set; }
    public double PatternScaleX { get; set; }
    public double PatternScaleY { get; set; }
    public double PatternAngle { get; set; }
}

/// <summary>
/// sfig_org_feature: a composite figure definition. Flag 1/2 = a partial drawing (its own sheet),
/// 3 = a drawing group, 4 = a drawing part.
/// </summary>
public class SxfSfigOrg
{
    public string Name { get; set; } = "";
    public int Flag { get; set; }
    public List<SxfShape> Shapes { get; } = new();
}

/// <summary>
/// composite_curve_org_feature: a curve made of the member shapes in order (the boundary of a
/// fill); Flag 0 = not shown, 1 = shown.
/// </summary>
public class SxfCcurveOrg
{
    public int Color { get; set; }
    public int LineType { get; set; }
    public int LineWidth { get; set; }
    public int Flag { get; set; }
    public List<SxfShape> Shapes { get; } = new();
}
