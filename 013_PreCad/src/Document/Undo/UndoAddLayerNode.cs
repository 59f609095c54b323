/*
 * Reverses the addition of a layer. Back first makes the previously current layer current again,
 * then removes the added layer from every sheet and from the layer list. It returns an
 * UndoRemoveLayerNode that can put everything back. Layers are stored and looked up by name, and
 * if the added layer or the lists cannot be found, Back changes nothing further and returns
 * UndoNoneNode.
 */
using PreCad.ViewModel;

namespace PreCad.Document.Undo {
   internal class UndoAddLayerNode : IUndoNode {
      private readonly string mLayerName;
      private readonly string mOldCurrentLayerName;
      private readonly string mNewCurrentLayerName;

      public UndoAddLayerNode(CadLayer layer, string oldCurrentLayerName, string newCurrentLayerName) {
         mLayerName = layer.Name;
         mOldCurrentLayerName = oldCurrentLayerName;
         mNewCurrentLayerName = newCurrentLayerName;
      }

      public UndoAddLayerNode(CadLayer layer, CadLayer oldCurrentLayer, CadLayer newCurrentLayer) :
         this(layer, oldCurrentLayer.Name, newCurrentLayer.Name) {
      }

      public IUndoNode Back(DrawController dc) {
         Utility.DebugLog.Log(this, "Back()");
         dc.UIManager.SelectDocumentControl(UI.UIManager.DocumentControlTab.Layer);

         var oldLayer = dc.DocumentViewModel.GetLayer(mOldCurrentLayerName);
         if (oldLayer != null) {
            dc.DocumentViewModel.CurrentLayer = oldLayer;
         } else {
            Utility.DebugLog.Log(this, "Not found OldCurrentLayer : " + mOldCurrentLayerName);
         }
         var layer = dc.DocumentViewModel.GetLayer(mLayerName);
         if (layer == null) {
            Utility.DebugLog.Log(this, "Back(): Not found layer: " + mLayerName);
            return new UndoNoneNode();
         }

         var newLayer = dc.DocumentViewModel.GetLayer(mNewCurrentLayerName);
         if (newLayer == null) {
            Utility.DebugLog.Log(this, "Not found NewCurrentLayer : " + mNewCurrentLayerName);
         }

         var sheets = dc.DocumentViewModel.Sheets;
         var layers = dc.DocumentViewModel.Layers;

         if (sheets == null || layers == null) {
            Utility.DebugLog.Log(this, "Back(): sheets or layers is nll");
            return new UndoNoneNode();
         }

         // The index is recorded so the returned node can reinsert the layer at the same place.
         int pos = layers.IndexOf(layer);
         if (pos < 0) {
            Utility.DebugLog.Log(this, $"Back(): layer is not contains layers list: {layer.Name}, layers size={layers.Count}");
            return new UndoNoneNode();
         }

         // Keyed by sheet name. Only sheets that actually held shapes on this layer get an entry,
         // although RemoveLayer drops the layer from every sheet.
         var undoShapesDic = new Dictionary<string, Shape.CadShapeArray>();
         foreach (var surface in sheets) {
            var shapes = surface.RemoveLayer(layer);
            if (shapes.Count > 0) {
               undoShapesDic.Add(surface.Name, shapes);
            }
         }

         layers.RemoveAt(pos);
         // The current-layer names are passed swapped, so when this removal is undone again the
         // layer that was current after the add becomes current once more.
         return new UndoRemoveLayerNode(pos, layer, mNewCurrentLayerName, mOldCurrentLayerName, undoShapesDic);
      }
   }
}
