/*
 * A named item that draws a preview onto a Graphics within a given rectangle.
 */
using System.Drawing;

namespace PreCad.UI.UIControl;

public interface IImagePreviewable
{
    string Name { get; }
    void Preview(Graphics g, Rectangle extent);
}
