/*
 * Undo node that switches the current page back and returns a node that switches it forward again.
 */
using PreCad.UI;
using PreCad.Utility;
using PreCad.ViewModel;
using System.Linq;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// カレントページ変更用Undoノード
	/// </summary>
	internal class UndoCurrentPageNode : IUndoNode
	{
		/// <summary>
		/// 変更前のページ
		/// </summary>
		private readonly string mOldPageDrawingName;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oldCurrentPage"></param>
		public UndoCurrentPageNode(CadPage oldCurrentPage)
		{
			mOldPageDrawingName = oldCurrentPage.DrawingName;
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
			// The page is found by DrawingName rather than held by reference. If that page is gone
			// or no page is current, nothing changes and a no-op node is returned.
			var page = dc.DocumentViewModel.Pages.FirstOrDefault(x => x.DrawingName == mOldPageDrawingName);
			var cur = dc.DocumentViewModel.CurrentPage;
			if (page == null || cur == null)
			{
				return new UndoNoneNode();
			}
			dc.DocumentViewModel.CurrentPage = page;
			return new UndoCurrentPageNode(cur);
		}
	}
}
