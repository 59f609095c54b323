using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// ページ移動用Undoノード。
	/// </summary>
	internal class UndoMovePageNode : IUndoNode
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
		public UndoMovePageNode(int oldIndex, int newIndex)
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
			//ページパネルに移動してから再描画
			dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Page);
			// The page is moved back from the new index to the old one; the returned node has the
			// indexes swapped so redo moves it forward again.
			dc.DocumentViewModel.Pages.Move(mNewIndex, mOldIndex);
			return new UndoMovePageNode(mNewIndex, mOldIndex);
		}
	}
}
