/*
 * Handle shapes, Rect or Circle, with fixed values 0 and 1.
 */
namespace PreCad.Tool;

public enum HandleType
{
    Rect = 0,
    Circle = 1,
}
