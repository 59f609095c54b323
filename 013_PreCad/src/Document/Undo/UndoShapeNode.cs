using PreCad.Shape;
using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// シェイプ追加用Undoノード
	/// </summary>
	internal class UndoAddShapeNode : IUndoNode
	{
		/// <summary>
		/// シェイプが入っていたレイヤ名
		/// </summary>
		private readonly string mLayerName;

		/// <summary>
		/// シェイプのレイヤ内の順番
		/// </summary>
		private readonly int mPos;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="pos"></param>
		public UndoAddShapeNode(CadLayer layer, int pos)
		{
			// The layer is stored by name and looked up again in Back, because layer objects may
			// be rebuilt, as RenewSheet does for sheets.
			mLayerName = layer.Name;
			mPos = pos;
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");
			CadLayer? layer = dc.DocumentViewModel.GetLayer(mLayerName);
			if (layer == null)
			{
				return new UndoNoneNode();
			}
			// Removal is by index, so the undo is correct only if nothing was inserted ahead of
			// mPos in this layer after the add was recorded.
			var shape = dc.DocumentViewModel.RemoveShapeAt(layer, mPos);
			if (shape == null)
			{
				return new UndoNoneNode();
			}
			// The removed shape object is kept so redo reinserts the same instance.
			return new UndoRemoveShapeNode(layer, mPos, shape);
		}
	}


	/// <summary>
	/// シェイプ削除用Undoノード
	/// </summary>
	internal class UndoRemoveShapeNode : IUndoNode
	{
		/// <summary>
		/// シェイプが入っていたレイヤ名
		/// </summary>
		private readonly string mLayerName;

		/// <summary>
		/// シェイプのレイヤ内の順番
		/// </summary>
		private readonly int mPos;

		/// <summary>
		/// 削除したシェイプ
		/// </summary>
		private readonly CadShape mShape;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="pos"></param>
		/// <param name="s"></param>
		public UndoRemoveShapeNode(CadLayer layer, int pos, CadShape s)
		{
			mLayerName = layer.Name;
			mPos = pos;
			mShape = s;
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");
			CadLayer? layer = dc.DocumentViewModel.GetLayer(mLayerName);
			if (layer == null)
			{
				return new UndoNoneNode();
			}
			ShapePosition pos = new(mShape, layer);
			// The index returned by InsertShape is used rather than mPos, because that is where
			// the shape actually landed.
			var new_pos = dc.DocumentViewModel.InsertShape(mPos, pos);
			return new UndoAddShapeNode(layer, new_pos);
		}
	}

	/// <summary>
	/// シェイプ変更用Undoノード
	/// </summary>
	internal class UndoModifyShapeNode : IUndoNode
	{
		/// <summary>
		/// シェイプが入っていたレイヤ名
		/// </summary>
		private readonly string layerName;


		/// <summary>
		/// 変更前のシェイプ
		/// </summary>
		private readonly CadShape shape;

		/// <summary>
		/// 変更後
		/// </summary>
		private readonly CadShape newShape;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="target"></param>
		/// <param name="newShape"></param>
		public UndoModifyShapeNode(ShapePosition target, CadShape newShape)
		{
			// The shape object before the edit is stored, not a copy; changing it later would
			// corrupt this undo step.
			layerName = target.Layer.Name;
			shape = target.Shape;
			this.newShape = newShape;
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");

			CadLayer? layer = dc.DocumentViewModel.GetLayer(layerName);
			if (layer == null)
			{
				return new UndoNoneNode();
			}

			ShapePosition pos = new(shape, layer);
			ShapePosition newPos = new(newShape, pos.Layer);
			// The view model swaps newShape for the old shape; the returned node has the roles
			// swapped, so redo swaps them back.
			dc.DocumentViewModel.ChangeShape(newPos, pos.Shape);
			return new UndoModifyShapeNode(newPos, pos.Shape);
		}
	}

}
