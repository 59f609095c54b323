/*
 * Code-behind for the layer list: it turns on in-place renaming of list items and, once the
 * control is loaded, drag-and-drop reordering of the document's layers. Both renames and moves go
 * through the document view model, and each change is wrapped in UndoEdit and UndoUpdate calls.
 */
using PreCad.Document;
using PreCad.UI.UIControl;
using PreCad.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.DocumentControl
{
    /// <summary>
    /// LayerControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class LayerControl : UserControl
    {
        private ListViewDragDropManager<CadLayer>? mDragDropManager;

        public LayerControl()
        {
            InitializeComponent();
            EditableTextBlock.ListViewItemEditableTextBlock(this.Part_ListLayer, "Part_Name");
            this.Loaded += LayerControl_Loaded;
        }

        private void LayerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so this guard keeps a single drag-drop manager.
            if (this.mDragDropManager != null)
            {
                return;
            }
            var vm = this.DataContext as DrawController;
            // If the DataContext is not a DrawController yet, no manager is created, and a later
            // Loaded event tries again.
            if (vm == null)
            {
                return;
            }
            // The layer list is fetched through a delegate on each use, so the manager sees the
            // view model's current collection.
            this.mDragDropManager = new ListViewDragDropManager<CadLayer>(this.Part_ListLayer, () => { return vm.DocumentViewModel.Layers; }, "LayerListItem", true,
                (int oldIndex, int newIndex, DragEventArgs a) =>
                {
                    // With Ctrl held, the move is passed on with its third argument true, and the
                    // target index is not clamped.
                    if (a.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
                    {
                        vm.DocumentViewModel.UndoEdit();
                        vm.DocumentViewModel.MoveLayer(oldIndex, newIndex, true);
                        vm.DocumentViewModel.UndoUpdate();
                        return;
                    }

                    var d = vm.DocumentViewModel.Layers;
                    if (d != null)
                    {
                        // A drop past the last item targets the end of the list; for example, with
                        // 5 layers index 5 becomes 4.
                        if (newIndex >= d.Count)
                        {
                            newIndex = d.Count - 1;
                        }
                        if (oldIndex != newIndex)
                        {
                            vm.DocumentViewModel.UndoEdit();
                            vm.DocumentViewModel.MoveLayer(oldIndex, newIndex, false);
                            vm.DocumentViewModel.UndoUpdate();
                        }
                    }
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
            var args = e as EditableTextBlock.EditableTextBlockEventArgs;
            if (args == null)
            {
                return;
            }
            // Setting Canceled rejects an invalid name in the text block; a valid rename looks up
            // the layer by its old name.
            args.Canceled = !vm.DocumentViewModel.IsNewLayerNameValid(args.NewText);
            if (!args.Canceled)
            {
                var layer = vm.DocumentViewModel.GetLayer(args.OldText);
                if (layer != null)
                {
                    vm.DocumentViewModel.UndoEdit();
                    vm.DocumentViewModel.ChangeLayerName(layer, args.NewText);
                    vm.DocumentViewModel.UndoUpdate();
                }
            }
        }
    }
}
