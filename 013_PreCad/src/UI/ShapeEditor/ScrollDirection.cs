/*
 * Scroll steps in four directions, single or by page, with None as 0.
 */
namespace PreCad.UI.ShapeEditor;

enum ScrollDirection
{
    None = 0,
    Left = 1,
    Right = 2,
    Up = 3,
    Down = 4,
    PageLeft = 5,
    PageRight = 6,
    PageUp = 7,
    PageDown = 8,
}
