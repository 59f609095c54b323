using PreCad.ViewModel;
using System;
using System.Windows;

namespace PreCad.UI.DocumentControl
{
    /// <summary>
    /// A drop within the page list or the sheet list, as ListViewDragDropManager reports it.
    /// </summary>
    internal static class DocumentListDrop
    {
        /// <summary>
        /// Moves the item at oldIndex to newIndex as one undo step, or copies it when Ctrl is held
        /// while dropping; the copy may go after the last item. count is the number of items.
        /// </summary>
        public static void Drop(DocumentViewModel dvm, int count, int oldIndex, int newIndex, DragEventArgs a, Action<int, int, bool> move)
        {
            var copy = a.KeyStates.HasFlag(DragDropKeyStates.ControlKey);
            if (!copy)
            {
                if (newIndex >= count)
                {
                    newIndex = count - 1;
                }
                // Dropping in place records no undo step.
                if (oldIndex == newIndex)
                {
                    return;
                }
            }
            dvm.UndoEdit();
            move(oldIndex, newIndex, copy);
            dvm.UndoUpdate();
        }
    }
}
