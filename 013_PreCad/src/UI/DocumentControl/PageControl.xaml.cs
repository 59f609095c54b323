using PreCad.Document;
using PreCad.UI.UIControl;
using PreCad.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.DocumentControl
{
    /// <summary>
    /// PageControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class PageControl : UserControl
    {
        private ListViewDragDropManager<CadPage>? mDragDropManager;

        public PageControl()
        {
            InitializeComponent();
            EditableTextBlock.ListViewItemEditableTextBlock(this.Part_ListPage, "Part_Name");
            this.Loaded += PageControl_Loaded;
        }

        private void PageControl_Loaded(object sender, RoutedEventArgs e)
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
            this.mDragDropManager = new ListViewDragDropManager<CadPage>(this.Part_ListPage, () => { return vm.DocumentViewModel.Pages; }, "PageListItem", true,
                (int oldIndex, int newIndex, DragEventArgs a) =>
                {
                    var dvm = vm.DocumentViewModel;
                    DocumentListDrop.Drop(dvm, dvm.Pages.Count, oldIndex, newIndex, a, dvm.MovePage);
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
            // Only the shown page can be renamed, and a click that selects another page switches
            // to it first; a title edited on a page not yet shown is dropped.
            var page = vm.DocumentViewModel.CurrentPage;
            args.Canceled = page == null || (sender as FrameworkElement)?.DataContext != page;
            if (!args.Canceled)
            {
                vm.DocumentViewModel.UndoEdit();
                vm.DocumentViewModel.ChangeCurrentPageTitle(args.NewText);
                vm.DocumentViewModel.UndoUpdate();
            }
        }
    }
}
