namespace HpglHelper.Commands;

/// <summary>
/// A figure drawn by HP-GL/2 commands. Lengths and points are in millimetres from the plotter
/// origin, angles in degrees counter-clockwise from the X axis.
/// </summary>
public abstract class HpglShape
{
    /// <summary>
    /// The pen that draws the figure (SP).
    /// </summary>
    public int PenNumber { get; set; }
}

/// <summary>
/// A stroke of the pen (PD, PA, PR, PE with the pen down).
/// </summary>
public class HpglLineShape : HpglShape
{
    public HpglPoint P0 { get; set; }
    public HpglPoint P1 { get; set; }
}

/// <summary>
/// A circle (CI). Flatness is the Y radius over the X radius: other than 1 only when the user
/// scale (SC) differs in X and Y, which turns the circle into an ellipse on the paper.
/// </summary>
public class HpglCircleShape : HpglShape
{
    public HpglPoint Center { get; set; }
    public double Radius { get; set; }
    public double Flatness { get; set; } = 1;
}

/// <summary>
/// An arc (AA, AR, AT, RT). The angles are parameter angles of the ellipse when Flatness is not 1;
/// a negative sweep runs clockwise.
/// </summary>
public class HpglArcShape : HpglShape
{
    public HpglPoint Center { get; set; }
    public double Radius { get; set; }
    public double Flatness { get; set; } = 1;
    public double StartAngleDeg { get; set; }
    public double SweepAngleDeg { get; set; }
}

/// <summary>
/// The outline of a rectangle (EA, ER); P0 and P1 are opposite corners.
/// </summary>
public class HpglEdgeRectangleShape : HpglShape
{
    public HpglPoint P0 { get; set; }
    public HpglPoint P1 { get; set; }
}

/// <summary>
/// A filled rectangle (RA, RR); P0 and P1 are opposite corners.
/// </summary>
public class HpglFillRectangleShape : HpglShape
{
    public HpglPoint P0 { get; set; }
    public HpglPoint P1 { get; set; }
}

/// <summary>
/// The outline of a pie slice (EW): the arc and the two radii.
/// </summary>
public class HpglEdgeWedgeShape : HpglShape
{
    public HpglPoint Center { get; set; }
    public double Radius { get; set; }
    public double Flatness { get; set; } = 1;
    public double StartAngleDeg { get; set; }
    public double SweepAngleDeg { get; set; }
}

/// <summary>
/// A filled pie slice (WG).
/// </summary>
public class HpglFillWedgeShape : HpglShape
{
    public HpglPoint Center { get; set; }
    public double Radius { get; set; }
    public double Flatness { get; set; } = 1;
    public double StartAngleDeg { get; set; }
    public double SweepAngleDeg { get; set; }
}

/// <summary>
/// A label (LB). Origin tells which point of the text block sits at P0, in reading order:
/// 1 top left, 2 top centre, 3 top right, 4 middle left, 5 middle centre, 6 middle right,
/// 7 bottom left, 8 bottom centre, 9 bottom right; 11 to 19 are the same corners moved half a
/// character away from P0 (the reader and writer translate HP-GL's LO numbers to and from these).
/// FontWidth and FontHeight are the character size (SI) and LetterSpace the extra space between
/// characters (ES), all in millimetres; AngleDeg is the text direction (DI).
/// </summary>
public class HpglLabelShape : HpglShape
{
    public HpglPoint P0 { get; set; }
    public string Text { get; set; } = "";
    public int Origin { get; set; } = 7;
    public double FontWidth { get; set; }
    public double FontHeight { get; set; }
    public double AngleDeg { get; set; }
    public double LetterSpace { get; set; }
}

/// <summary>
/// A polygon built in polygon mode (PM) and drawn by EP (outline: EdgePen is the pen, FillPen -1)
/// or FP (fill: FillPen is the pen, EdgePen -1). Each buffer is one closed subpolygon made of
/// lines, arcs or a circle; the fill takes the subpolygons together, so inner ones make holes.
/// </summary>
public class HpglPolygonShape : HpglShape
{
    public int EdgePen { get; set; } = -1;
    public int FillPen { get; set; } = -1;
    public List<List<HpglShape>> PolygonBufferList { get; } = new();
}
