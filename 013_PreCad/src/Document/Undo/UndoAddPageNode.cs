using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// ページ追加用undoノード。
	/// ページを追加/複製時に使用する。
	/// </summary>
	internal class UndoAddPageNode : IUndoNode
	{
		/// <summary>
		/// 追加ページ
		/// </summary>
		readonly CadPage mNewPage;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="newPage">追加ページ</param>
		public UndoAddPageNode(CadPage newPage)
		{
			mNewPage = newPage;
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
			// A negative position means the page was not in the document; a no-op node keeps the
			// redo chain going without trying to reinsert it.
			int page_pos = dc.DocumentViewModel.Document.PageManager.RemovePage(mNewPage);
			if (page_pos < 0)
			{
				return new UndoNoneNode();
			}
			// The removal index is recorded so redo puts the page back in its old slot.
			return new UndoRemovePageNode(page_pos, mNewPage);
		}
	}
}
