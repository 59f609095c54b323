/*
 * An undo step that changes nothing; its Back returns another such step.
 */
using PreCad.ViewModel;

namespace PreCad.Document.Undo {
   internal class UndoNoneNode : IUndoNode {
      public IUndoNode Back(DrawController dc) {
         return new UndoNoneNode();
      }
   }
}
