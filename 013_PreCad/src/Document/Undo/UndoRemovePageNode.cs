using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// ページ削除用Undoノード。
	/// ページ削除時に使用する。
	/// </summary>
	internal class UndoRemovePageNode : IUndoNode
	{
		/// <summary>
		/// 削除前のページ順序
		/// </summary>
		readonly int mPos;

		/// <summary>
		/// 削除したページ
		/// </summary>
		readonly CadPage mPage;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="pos">削除したページの順番</param>
		/// <param name="page">削除したページ</param>
		public UndoRemovePageNode(int pos, CadPage page)
		{
			mPos = pos;
			mPage = page;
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
			// Reinsertion uses the recorded index, which is valid only if the page list looks as
			// it did when the page was removed.
			dc.DocumentViewModel.Document.PageManager.InsertPage(mPos, mPage);
			dc.DocumentViewModel.CurrentPage = mPage;
			// Redo removes the same page object, not a copy.
			return new UndoAddPageNode(mPage);
		}
	}
}
