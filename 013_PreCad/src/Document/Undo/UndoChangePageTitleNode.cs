using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// ページタイトル変更用Undoノード
	/// </summary>
	internal class UndoChangePageTitleNode : IUndoNode
	{
		/// <summary>
		/// 変更したページ
		/// </summary>
		private readonly CadPage mPage;

		/// <summary>
		/// 変更前
		/// </summary>
		private readonly string mOldName;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="page"></param>
		/// <param name="oldName"></param>
		public UndoChangePageTitleNode(CadPage page, string oldName)
		{
			mPage = page;
			mOldName = oldName;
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
			// The current title is captured before it is overwritten so the returned node can
			// restore it on redo.
			var tmp = mPage.Title;
			mPage.Title = mOldName;
			dc.DocumentViewModel.CurrentPage = mPage;
			return new UndoChangePageTitleNode(mPage, tmp);
		}
	}
}
