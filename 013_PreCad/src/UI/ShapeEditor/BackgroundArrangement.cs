/*
 * Background arrangement choices, with Trim as 0 and Fit as 1.
 */
namespace PreCad.UI.ShapeEditor;

enum BackgroundArrangement
{
    Trim = 0,
    Fit = 1,
}
