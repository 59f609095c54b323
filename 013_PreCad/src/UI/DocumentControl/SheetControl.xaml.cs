/*
 * Shows the sheet list of the DrawController in DataContext, with each item's Part_Name editable
 * in place and drag reordering attached on load. A drop goes to DocumentListDrop with MoveSheet. A
 * finished name edit is checked with IsSheetNameValid and applied through ChangeSheetName between
 * UndoEdit and UndoUpdate.
 */
using PreCad.Document;
using PreCad.UI.UIControl;
using PreCad.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.DocumentControl
{
    /// <summary>
    /// SheetControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class SheetControl : UserControl
    {
        /// <summary>
        /// Stays null until a Loaded finds a DrawController, so a later Loaded tries again.
        /// </summary>
        private ListViewDragDropManager<Sheet>? mDragDropManager;

        public SheetControl()
        {
            InitializeComponent();
            EditableTextBlock.ListViewItemEditableTextBlock(this.Part_ListSheet, "Part_Name");
            this.Loaded += SheetControl_Loaded;
        }

        private void SheetControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again when the tab is shown again; one manager per list is enough.
            if (this.mDragDropManager != null)
            {
                return;
            }
            var vm = this.DataContext as DrawController;
            if (vm == null)
            {
                return;
            }
            // The list getter reads vm.DocumentViewModel.Sheets at each call, so drags work on
            // whatever sheet list is current.
            this.mDragDropManager = new ListViewDragDropManager<Sheet>(this.Part_ListSheet, () => { return vm.DocumentViewModel.Sheets; }, "SheetListItem", true,
                (int oldIndex, int newIndex, DragEventArgs a) =>
                {
                    var dvm = vm.DocumentViewModel;
                    // When there is no sheet list the drop does nothing and records no undo step.
                    if (dvm.Sheets == null)
                    {
                        return;
                    }
                    // The lambda passes the copy flag from DocumentListDrop through to MoveSheet
                    // unchanged.
                    DocumentListDrop.Drop(dvm, dvm.Sheets.Count, oldIndex, newIndex, a, (o, n, copy) => dvm.MoveSheet(o, n, copy));
                }
            );
        }

        // 編集確定
        private void Part_Name_EditFinished(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is not DrawController vm)
            {
                return;
            }
            if (e is not EditableTextBlock.EditableTextBlockEventArgs args)
            {
                return;
            }
            // An invalid or duplicate name keeps the old one.
            args.Canceled = !vm.DocumentViewModel.IsSheetNameValid(args.NewText);
            if (!args.Canceled)
            {
                vm.DocumentViewModel.UndoEdit();
                // OldText names the sheet being renamed; the change sits between UndoEdit and
                // UndoUpdate so it can be undone.
                vm.DocumentViewModel.ChangeSheetName(args.OldText, args.NewText);
                vm.DocumentViewModel.UndoUpdate();
            }
        }
    }
}
