/*
 * Grid drawing styles, Line or Cross, valued 0 and 1.
 */
namespace PreCad.UI.ShapeEditor;

public enum GridType
{
    Line = 0,
    Cross = 1,
}
