/*
 * Undoes a layer rename by finding the layer under its new name and giving it the old one. It
 * returns a node with the names swapped so the rename can be redone. If no layer has the new name,
 * nothing changes and UndoNoneNode is returned.
 */
using PreCad.ViewModel;
using PreCad.Utility;

namespace PreCad.Document.Undo {
   internal class UndoChangeLayerNameNode : IUndoNode {
      private readonly string mOldName;
      private readonly string mNewName;

      public UndoChangeLayerNameNode(string oldName, string newName) {
         mOldName = oldName;
         mNewName = newName;
      }

      public IUndoNode Back(DrawController dc) {
         DebugLog.Log(this, "Back");
         dc.UIManager.SelectDocumentControl(UI.UIManager.DocumentControlTab.Layer);

         var layer = dc.DocumentViewModel.GetLayer(mNewName);
         if (layer == null) return new UndoNoneNode();
         layer.Name = mOldName;

         return new UndoChangeLayerNameNode(mNewName, mOldName);
      }
   }
}
