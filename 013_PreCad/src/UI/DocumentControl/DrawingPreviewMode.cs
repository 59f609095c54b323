/*
 * Preview scope choices, Layer, Sheet or Page, valued 0 to 2.
 */
namespace PreCad.UI.DocumentControl;

enum DrawingPreviewMode
{
    Layer = 0,
    Sheet = 1,
    Page = 2,
}
