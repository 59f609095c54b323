/*
 * Undoes a layer reorder by moving the layer from its new index back to its old one. It returns a
 * node with the indices swapped: a move from 2 to 5 is undone by moving 5 to 2, and redone by
 * moving 2 to 5.
 */
using PreCad.ViewModel;

namespace PreCad.Document.Undo {
   internal class UndoMoveLayerNode : IUndoNode {
      private readonly int mOldIndex;
      private readonly int mNewIndex;

      public UndoMoveLayerNode(int oldIndex, int newIndex) {
         mOldIndex = oldIndex;
         mNewIndex = newIndex;
      }

      public IUndoNode Back(DrawController dc) {
         Utility.DebugLog.Log(this, "Back");
         var sheets = dc.DocumentViewModel.Sheets;
         var layers = dc.DocumentViewModel.Layers;
         if (sheets == null || layers == null ) return new UndoNoneNode();
         dc.UIManager.SelectDocumentControl(UI.UIManager.DocumentControlTab.Layer);
         layers.Move(mNewIndex, mOldIndex);
         return new UndoMoveLayerNode(mNewIndex, mOldIndex);
      }
   }
}
