using PreCad.Parts;
using PreCad.UI.UIControl;
using PreCad.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PreCad.UI.DocumentControl
{
    /// <summary>
    /// PartsControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class PartsControl : UserControl
    {
        /// <summary>
        /// Clipboard-style format of a part dragged out of the list; the editor accepts it
        /// (MainWindow.Part_ShapeEditor_PreviewDragOver).
        /// </summary>
        private const string DragFormat = "PreCad.CadParts";

        private Point? mDragStartPos;

        public PartsControl()
        {
            InitializeComponent();
            EditableTextBlock.ListViewItemEditableTextBlock(this.Part_ListParts, "Part_Name");
            this.Part_ListParts.PreviewMouseLeftButtonDown += Part_ListParts_PreviewMouseLeftButtonDown;
            this.Part_ListParts.PreviewMouseMove += Part_ListParts_PreviewMouseMove;
        }

        private void Part_ListParts_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mDragStartPos = e.GetPosition(this.Part_ListParts);
        }

        /// <summary>
        /// Dragging a part onto the editor places it there: while it is dragged over the editor the
        /// cursor follows it, and after the drop the part is pasted at that point.
        /// </summary>
        private void Part_ListParts_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || mDragStartPos == null)
            {
                mDragStartPos = null;
                return;
            }
            var diff = e.GetPosition(this.Part_ListParts) - mDragStartPos.Value;
            if (System.Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            mDragStartPos = null;

            if (this.DataContext is not DrawController vm || e.OriginalSource is not DependencyObject d)
            {
                return;
            }
            if (ItemsControl.ContainerFromElement(this.Part_ListParts, d) is not ListViewItem item || item.DataContext is not CadParts parts)
            {
                return;
            }

            vm.PartsViewModel.Parts = parts;
            var result = DragDrop.DoDragDrop(this.Part_ListParts, new DataObject(DragFormat, parts), DragDropEffects.Copy);
            if (result == DragDropEffects.Copy && vm.SimpleCommand.CanExecute("PartsPaste"))
            {
                vm.SimpleCommand.Execute("PartsPaste");
            }
        }

        // 編集確定
        private void Part_Name_EditFinished(object sender, RoutedEventArgs e)
        {
            if (e is not EditableTextBlock.EditableTextBlockEventArgs args)
            {
                return;
            }
            // An empty name is not taken; a new name is saved to the group file by PartsViewModel,
            // which watches every part.
            args.Canceled = string.IsNullOrWhiteSpace(args.NewText);
            if (!args.Canceled && (sender as FrameworkElement)?.DataContext is CadParts parts)
            {
                parts.Name = args.NewText;
            }
        }
    }
}
