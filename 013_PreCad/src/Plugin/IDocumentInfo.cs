/*
 * Document data offered to plugins: paper size, print scale, centre and area, and the area covered
 * by objects in a draw context, optionally leaving out hidden or non-printable ones.
 */
using CadMath2D;
using PreCad.CopyPaste;
using PreCad.Document;
using PreCad.Document.Undo;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.ViewModel;

namespace PreCad.Plugin
{
    public interface IDocumentInfo
    {
        PaperSize PaperSize { get; }
        double PrintScale { get; set; }
        CadPoint PrintCenter { get; set; }
        CadRect PrintArea { get; }
        public CadRect GetObjectArea(DrawContext drawContext, bool excludeNotVisible, bool excludeNotPrintable);
    }
}
