/*
 * Undo nodes for adding, removing, renaming, reordering and rescaling sheets. Each Back reverses
 * its edit on the DocumentViewModel and returns the node that reapplies it, so undo and redo
 * alternate between paired nodes. The add and remove nodes hand off to each other with their
 * current-sheet names swapped. Sheets are mostly looked up by name at undo time; a missing sheet
 * gives UndoNoneNode, while a null Sheets or Layers collection in the remove and move nodes
 * throws.
 */
using PreCad.Shape;
using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;
using System;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// シート追加用Undoノード
	/// </summary>
	internal class UndoAddSheetNode : IUndoNode
	{
		/// <summary>
		/// 追加したシート
		/// </summary>
		private readonly string mSheetName;

		/// <summary>
		/// Undo時にかえるシート
		/// 追加前のカレントシート
		/// </summary>
		private readonly string mOldCurrentSheetName;

		/// <summary>
		/// Redo時にかえるシート
		/// 追加後のカレントシート
		/// </summary>
		private readonly string mNewCurrentSheetName;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sheet"></param>
		/// <param name="oldCurrentSheetName"></param>
		/// <param name="newCurrentSheetName"></param>
		public UndoAddSheetNode(Sheet sheet, string oldCurrentSheetName, string newCurrentSheetName)
		{
			// Only names are kept, so the node finds any sheet with that name but loses track of a
			// sheet that has since been renamed.
			mSheetName = sheet.Name;
			mOldCurrentSheetName = oldCurrentSheetName;
			mNewCurrentSheetName = newCurrentSheetName;
		}
		public UndoAddSheetNode(Sheet sheet, Sheet oldCurrentSheet, Sheet newCurrentSheet)
			: this(sheet, oldCurrentSheet.Name, newCurrentSheet.Name)
		{
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");
			//シートパネルに移動してから再描画
			dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);

			// Switching to the pre-add sheet first means the sheet about to be removed is no
			// longer current. A missing pre-add sheet is only logged.
			Sheet? sheet = dc.DocumentViewModel.GetSheet(mOldCurrentSheetName);
			if(sheet != null)
			{
				dc.DocumentViewModel.CurrentSheet = sheet;
			}
			else
			{
				DebugLog.Log(this, "Not found OldCurrentSheet : " +  mOldCurrentSheetName);
			}

			var targetSheet = dc.DocumentViewModel.GetSheet(mSheetName);
			if(targetSheet == null)
			{
				DebugLog.Log(this, "Back(): Not found sheet: " + mSheetName);
				return new UndoNoneNode();
			}
			// A missing post-add sheet is only logged, and its name is still carried into the redo
			// node.
			if(dc.DocumentViewModel.GetSheet(mNewCurrentSheetName) == null)
			{
				DebugLog.Log(this, "Not found NewCurrentSheet : " + mNewCurrentSheetName);
			}

			// A null Sheets collection gives -1 and leads to the same no-op as a missing sheet.
			var pos = dc.DocumentViewModel.Sheets?.IndexOf(targetSheet) ?? -1;
			if (pos < 0)
			{
				DebugLog.Log(this, "Back(): Cannot remove sheet : " + mSheetName);
				return new UndoNoneNode();
			}
			dc.DocumentViewModel.Sheets?.RemoveAt(pos);
			// The names are swapped for redo. Adding S2 while S1 was current gives (S2, S1, S2).
			// Back makes S1 current, removes S2 at p and returns a remove node with old S2 and new
			// S1. That node's Back reinserts S2 at p, makes S2 current and returns (S2, S1, S2)
			// again.
			return new UndoRemoveSheetNode(pos, targetSheet, mNewCurrentSheetName, mOldCurrentSheetName);
		}
	}

	/// <summary>
	/// シート削除用Undoノード
	/// </summary>
	internal class UndoRemoveSheetNode : IUndoNode
	{
		/// <summary>
		/// 削除前のシートの順番
		/// </summary>
		private readonly int mPos;

		/// <summary>
		/// 削除したシート
		/// </summary>
		private readonly Sheet mRemovedSheet;

		/// <summary>
		/// Undo時にかえるシート
		/// 削除前のカレントシート
		/// </summary>
		private readonly string mOldCurrentSheetName;

		/// <summary>
		/// Redo時にかえるシート
		/// 削除後のカレントシート
		/// </summary>
		private readonly string mNewCurrentSheetName;
		public UndoRemoveSheetNode(int pos, Sheet removedSheet, string oldCurrentSheetName, string newCurrentSheetName)
		{
			mPos = pos;
			mRemovedSheet = removedSheet;
			mOldCurrentSheetName = oldCurrentSheetName;
			mNewCurrentSheetName = newCurrentSheetName;
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");
			//シートパネルに移動してから再描画
			dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);
			var layers = dc.DocumentViewModel.Layers;
			if (layers == null)
			{
				throw new Exception("UndoRemoveSheetNode.Bakc() Layers is null.");
			}
			var sheets = dc.DocumentViewModel.Sheets;
			if (sheets == null)
			{
				throw new Exception("UndoRemoveSheetNode.Bakc() Sheets is null.");
			}
			//削除しているのでレイヤ集合が変わっている可能性がある
			//このため、入れ直す処理で作り直す

			Sheet removedSheet = mRemovedSheet.RenewSheet(layers);
			// Insertion uses the position recorded at removal, so the sheet returns to its old
			// place when the list is otherwise as it was then.
			sheets.Insert(mPos, removedSheet);

			// The sheet made current is the pre-removal current sheet, which may be the reinserted
			// sheet itself.
			Sheet? sheet = dc.DocumentViewModel.GetSheet(mOldCurrentSheetName);
			if (sheet != null)
			{
				dc.DocumentViewModel.CurrentSheet = sheet;
			}
			else
			{
				DebugLog.Log(this, "Not found OldCurrentSheet : " + mOldCurrentSheetName);
			}
			// The add node gets the renewed instance and swapped names, so undoing the reinsert
			// first switches to this node's post-removal sheet and then removes the renewed sheet.
			return new UndoAddSheetNode(removedSheet, mNewCurrentSheetName, mOldCurrentSheetName);
		}
	}

	/// <summary>
	/// シート名変更用Undoノード
	/// </summary>
	internal class UndoChangeSheetNameNode : IUndoNode
	{
		/// <summary>
		/// 変更前の名前
		/// </summary>
		private readonly string mOldName;

		/// <summary>
		/// 変更後の名前
		/// </summary>
		private readonly string mNewName;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oldName"></param>
		/// <param name="newName"></param>
		public UndoChangeSheetNameNode(string oldName, string newName)
		{
			mOldName = oldName;
			mNewName = newName;
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");
			//シートパネルに移動してから再描画
			dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);
			// The sheet is looked up under its new name. If it has been renamed again since, no
			// sheet is found and nothing changes.
			var targetSheet = dc.DocumentViewModel.GetSheet(mNewName);
			if (targetSheet == null)
			{
				return new UndoNoneNode();
			}
			targetSheet.Name = mOldName;
			return new UndoChangeSheetNameNode(mNewName, mOldName);
		}
	}

	/// <summary>
	/// シート移動用Undoノード
	/// </summary>
	internal class UndoMoveSheetNode : IUndoNode
	{
		/// <summary>
		/// 移動前の場所
		/// </summary>
		private readonly int mOldIndex;

		/// <summary>
		/// 移動後の場所
		/// </summary>
		private readonly int mNewIndex;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oldIndex"></param>
		/// <param name="newIndex"></param>
		public UndoMoveSheetNode(int oldIndex, int newIndex)
		{
			mOldIndex = oldIndex;
			mNewIndex = newIndex;
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");
			//シートパネルに移動してから再描画
			dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);
			var sheets = dc.DocumentViewModel.Sheets;
			if (sheets == null)
			{
				throw new Exception("UndoMoveSheetNode.Bakc() Sheets is null.");
			}
			// Moving from the new index back to the old one reverses the edit. With old 0 and new
			// 2, the sheet at 2 moves to 0, and the returned node (2, 0) moves it from 0 back to
			// 2.
			sheets.Move(mNewIndex, mOldIndex);
			return new UndoMoveSheetNode(mNewIndex, mOldIndex);
		}
	}

	/// <summary>
	/// シートスケール変更用Undoノード
	/// </summary>
	internal class UndoChangeSheetScaleNode : IUndoNode
	{
		/// <summary>
		/// 変更前
		/// </summary>
		private readonly double mOldScale;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oldScale"></param>
		public UndoChangeSheetScaleNode(double oldScale)
		{
			mOldScale = oldScale;
		}

		/// <summary>
		/// undo
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		/// <returns>REDO用UndoNode</returns>
		public IUndoNode Back(DrawController dc)
		{
			DebugLog.Log(this, "Back");
			// The scale is restored on whichever sheet is current at undo time, which
			// UndoPack.DoUndo sets from the pack's target sheet before running nodes.
			Sheet? sheet = dc.DocumentViewModel.CurrentSheet;
			if(sheet == null)
			{
				return new UndoNoneNode();
			}

			// The scale in force before the restore is captured so the returned node can reapply
			// it on redo.
			double currentScale = sheet.GetScale();
			sheet.SetScale(mOldScale, true);
			return new UndoChangeSheetScaleNode(currentScale);
		}
	}

}
