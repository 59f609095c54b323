/*
 * Sheet display states with the same names and values as LayerVisibility.
 */
namespace PreCad.UI.ShapeEditor;

public enum SheetVisibility
{
    Visible = 0,
    Gray = 1,
    Invisible = 2,
}
