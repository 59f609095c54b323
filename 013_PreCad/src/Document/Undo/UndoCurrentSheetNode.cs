/*
 * Undo step that switches the current sheet back to one remembered by name, and returns a step
 * that switches it back again.
 */
using PreCad.Utility;
using PreCad.ViewModel;
using PreCad.UI;
using System.Linq;

namespace PreCad.Document.Undo
{
    internal class UndoCurrentSheetNode : IUndoNode
    {
        private readonly string mOldCurrentSheetName;

        public UndoCurrentSheetNode(Sheet oldCurrentSheet)
        {
            mOldCurrentSheetName = oldCurrentSheet.Name;
        }

        public IUndoNode Back(DrawController dc)
        {
            DebugLog.Log(this, "Back");
            dc.UIManager.SelectDocumentControl(UIManager.DocumentControlTab.Sheet);

            // The first sheet with a matching name is used; a null sheet list or no match gives
            // null.
            var oldCurrentSheet = dc.DocumentViewModel.Sheets?.FirstOrDefault(x => x.Name == mOldCurrentSheetName);
            var currentSheet = dc.DocumentViewModel.CurrentSheet;

            // Returns a no-op node without changing the current sheet.
            if (oldCurrentSheet == null || currentSheet == null)
                return new UndoNoneNode();

            dc.DocumentViewModel.CurrentSheet = oldCurrentSheet;
            // Holds the sheet that was current, so applying it reverses this step.
            return new UndoCurrentSheetNode(currentSheet);
        }
    }
}
