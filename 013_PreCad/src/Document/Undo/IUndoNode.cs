/*
 * Back performs an undo step on a DrawController and may return another node or null.
 */
using PreCad.Document;
using PreCad.ViewModel;

namespace PreCad.Document.Undo
{
    interface IUndoNode
    {
        public IUndoNode? Back(DrawController dc);
    }
}
