/*
 * Groups the undo nodes of one edit and remembers which page and sheet were shown. DoUndo shows
 * that page and sheet again, reverses the nodes, and builds the pack that reverses the undo.
 */
using PreCad.Utility;
using PreCad.ViewModel;
using System.Collections.Generic;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// アンドゥ用ノードをまとめてスタックするクラス。
	/// アンドゥでは通常複数ノードを使用するため。
	/// </summary>
	class UndoPack
	{
		/// <summary>
		/// ノードのスタック
		/// </summary>
		private readonly Stack<IUndoNode> mBuffer = new();

		/// <summary>
		/// ターゲットシートの名前。表示切替を行うため。
		/// </summary>
		private string mTargetSheetName = "";

		/// <summary>
		/// ターゲットページの名前。表示切替を行うため。
		/// </summary>
		private string mTargetPageDrawingName = "";


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UndoPack()
		{
		}

		/// <summary>
		/// 表示ターゲットの指定。
		/// アンドゥ/リドゥ時に編集前に表示されていたシート/ページを表示するために使用する。
		/// </summary>
		/// <param name="targetPage">ターゲットページ</param>
		/// <param name="targetSheet">ターゲットシート</param>
		public void SetTarget(CadPage targetPage, Sheet targetSheet)
		{
			mTargetPageDrawingName = targetPage.DrawingName;
			mTargetSheetName = targetSheet.Name;
		}

		/// <summary>
		/// アンドゥ用ノードを追加する。
		/// </summary>
		/// <param name="node">アンドゥ用ノード</param>
		public void Add(IUndoNode node)
		{
			mBuffer.Push(node);
		}

		/// <summary>
		/// バッファが空かどうかを取得する。
		/// </summary>
		/// <returns>バッファが空かどうか</returns>
		public bool IsEmpty()
		{
			return mBuffer.Count == 0;
		}

		/// <summary>
		/// アンドゥ時の挙動。
		/// </summary>
		/// <param name="dc">アンドゥ実行時の描画コントローラ</param>
		/// <returns>リドゥ用UndoPack</returns>
		public UndoPack DoUndo(DrawController dc)
		{
			// If the page is missing here, as after its removal, both the page switch and the
			// sheet switch are skipped, while the nodes still run.
			CadPage? targetPage = dc.DocumentViewModel.Document.PageManager.GetPageByDrawingName(mTargetPageDrawingName);
			if (targetPage == null)
			{
				//アンドゥでページが戻る時は、登録時のページが存在しないので、ターゲットページがみつからない
				DebugLog.Log(this, "DoUndo : target page is not found. Maybe undo command is remove page.");
			}
			else
			{
				dc.DocumentViewModel.CurrentPage = targetPage;
				Sheet? targetSheet = dc.DocumentViewModel.Document.PageManager.GetSheet(mTargetSheetName);
				if (targetSheet == null)
				{
					//アンドゥでシート復元は（まだ）ないので、ターゲットシートはみつからない可能性がある
					DebugLog.Log(this, "DoUndo : target sheet is not found. Maybe undo command is remove sheet.");
				}
				else
				{
					dc.DocumentViewModel.CurrentSheet = targetSheet;
				}
			}

			UndoPack pack = new();
			var page = dc.DocumentViewModel.CurrentPage;
			var sheet = dc.DocumentViewModel.CurrentSheet;
			// With no current page or sheet, no node runs and an empty pack is returned, which
			// UndoManager still stores for redo.
			if (page != null && sheet != null)
			{
				// Nodes run newest first, and each returned node is pushed onto the new pack,
				// which reverses the order again. Nodes A, B, C run as C, B, A, and redo then pops
				// A', B', C', the original order. Draining mBuffer means a pack can be used only
				// once.
				while (mBuffer.Count > 0)
				{
					var node = mBuffer.Pop();
					pack.Add(node.Back(dc));
				}
				pack.SetTarget(page, sheet);
			}
			return pack;
		}
	}
}
