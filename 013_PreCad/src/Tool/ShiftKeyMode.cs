/*
 * Shift key modes with fixed values: None, VH and Isometric.
 */
namespace PreCad.Tool;

public enum ShiftKeyMode
{
    None = 0,
    VH = 1,
    Isometric = 2,
}
