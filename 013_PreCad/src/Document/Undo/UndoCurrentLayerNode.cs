/*
 * Restores the previously current layer, found by name, and returns a node holding the layer that
 * was current until then, so redo switches back. It returns UndoNoneNode when the old layer or the
 * current layer is missing.
 */
using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad.Document.Undo {
   internal class UndoCurrentLayerNode : IUndoNode {
      private readonly string mOldCurrentLayerName;

      public UndoCurrentLayerNode(CadLayer oldCurrentLayer) {
         mOldCurrentLayerName = oldCurrentLayer.Name;
      }

      public IUndoNode Back(DrawController dc) {
         DebugLog.Log(this, "Back");
         dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Layer);

         var oldLayer = dc.DocumentViewModel.Layers?.FirstOrDefault(x => x.Name == mOldCurrentLayerName);
         var currentLayer = dc.DocumentViewModel.CurrentLayer;

         if (oldLayer == null || currentLayer == null) {
            return new UndoNoneNode();
         }

         dc.DocumentViewModel.CurrentLayer = oldLayer;
         return new UndoCurrentLayerNode(currentLayer);
      }
   }
}
