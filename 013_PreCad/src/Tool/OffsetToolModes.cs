/*
 * Modes the offset tool applies to Bezier, ellipse and spline shapes; Simple is 0 in each, so it
 * is the default value.
 */
namespace PreCad.Tool;

enum OffsetToolBezierMode
{
    Simple = 0,
    Split = 1,
}

enum OffsetToolEllipseMode
{
    Simple = 0,
    FixedFlatness = 1,
    Bezier = 2,
}

enum OffsetToolSplineMode
{
    Simple = 0,
    Bezier = 1,
}
