/*
 * Layer display states, visible, grayed or invisible, valued 0 to 2.
 */
namespace PreCad.UI.ShapeEditor;

public enum LayerVisibility
{
    Visible = 0,
    Gray = 1,
    Invisible = 2,
}
