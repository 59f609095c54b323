/*
 * Reverses the removal of a layer. Back reinserts the same layer object at its old index and hands
 * each sheet, matched by name, the shapes it had on that layer. It then makes the recorded current
 * layer current again. It returns an UndoAddLayerNode with the current-layer names swapped for
 * redo.
 */
using PreCad.ViewModel;

namespace PreCad.Document.Undo {
   internal class UndoRemoveLayerNode : IUndoNode {
      private readonly int mPos;
      private readonly CadLayer mLayer;
      private readonly string mOldCurrentLayerName;
      private readonly string mNewCurrentLayerName;
      /// <summary>
      /// Sheet name to the shapes that sheet held on the layer. Sheets with no shapes there are
      /// absent.
      /// </summary>
      private readonly Dictionary<string, Shape.CadShapeArray> mShapesDic;

      public UndoRemoveLayerNode(int pos, CadLayer layer, string oldCurrentLayerName, string newCurrentLayerName, Dictionary<string, Shape.CadShapeArray> shapesDic) {
         mPos = pos;
         mLayer = layer;
         mOldCurrentLayerName = oldCurrentLayerName;
         mNewCurrentLayerName = newCurrentLayerName;
         mShapesDic = shapesDic;
      }

      public UndoRemoveLayerNode(int pos, CadLayer layer, CadLayer oldCurrentLayer, CadLayer newCurrentLayer, Dictionary<string, Shape.CadShapeArray> shapesDic) :
         this(pos, layer, oldCurrentLayer.Name, newCurrentLayer.Name, shapesDic) {
      }

      public IUndoNode Back(DrawController dc) {
         Utility.DebugLog.Log(this, "Back");
         dc.UIManager.SelectDocumentControl(UI.UIManager.DocumentControlTab.Layer);

         var sheets = dc.DocumentViewModel.Sheets;
         var layers = dc.DocumentViewModel.Layers;

         if (sheets == null || layers == null) {
            return new UndoNoneNode();
         }

         // mPos must still be a valid insert position in the list, so this relies on the list
         // being in the state it had right after the removal.
         layers.Insert(mPos, mLayer);
         foreach (var kv in mShapesDic) {
            var sheet = dc.DocumentViewModel.GetSheet(kv.Key);
            if (sheet != null) {
               // RemoveLayer dropped the sheet's entry, so GetShapes creates a fresh array for
               // mLayer here and the saved shapes are appended to it. A sheet renamed since then
               // is not found, and its shapes are only logged, not restored.
               sheet.GetShapes(mLayer).AddRange(kv.Value);
            } else {
               Utility.DebugLog.Log(this, "Back sheet is null." + kv.Key);
            }
         }

         {
            var layer = dc.DocumentViewModel.GetLayer(mOldCurrentLayerName);
            if (layer != null) {
               dc.DocumentViewModel.CurrentLayer = layer;
            } else {
               Utility.DebugLog.Log(this, "Not found OldCurrentLayer : " + mOldCurrentLayerName);
            }
         }
         {
            var layer = dc.DocumentViewModel.GetLayer(mNewCurrentLayerName);
            if (layer == null) {
               Utility.DebugLog.Log(this, "Not found NewCurrentLayer : " + mNewCurrentLayerName);
            }
         }

         return new UndoAddLayerNode(mLayer, mNewCurrentLayerName, mOldCurrentLayerName);
      }
   }
}
