/*
 * Copies the current layer's settings into the controls when the dialog is built, and writes them
 * back to that layer only when OK gets past its name checks. When there is no current layer, the
 * whole window is disabled and OK closes it with false. Only the rename goes through the view
 * model, between UndoEdit and UndoUpdate. The flags, colour, line type and width are then assigned
 * straight to the layer object.
 */
using System.Linq;
using System.Windows;
using PreCad.Document;
using PreCad.Shape.Style;
using PreCad.ViewModel;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Edits the current layer: name, flags, colour, line type and width. The layer changes only
    /// on OK; a renamed layer goes through DocumentViewModel so the rename can be undone.
    /// </summary>
    internal partial class LayerSettingDialog : Window
    {
        private readonly DocumentViewModel mViewModel;
        /// <summary>
        /// Taken once in the constructor, so a later change of the current layer does not move the
        /// dialog to another layer.
        /// </summary>
        private readonly CadLayer? mLayer;

        public LayerSettingDialog(DocumentViewModel vm)
        {
            InitializeComponent();
            mViewModel = vm;
            mLayer = vm.CurrentLayer;

            // Bound before the null check, so the lists are filled even when the window ends up
            // disabled.
            Part_LineType.ItemsSource = UiLineTypeManager.LineTypeListForLayer;
            Part_LineWidth.ItemsSource = LineWidthManager.LineWidthArray;
            if (mLayer == null)
            {
                IsEnabled = false;
                return;
            }
            Part_Name.Text = mLayer.Name;
            Part_Visible.IsChecked = mLayer.Visible;
            Part_Editable.IsChecked = mLayer.Editable;
            Part_Printable.IsChecked = mLayer.Printable;
            Part_Color.CadColor = CadColor.FromColor(mLayer.Color);
            // Matched by name, not by reference; when no entry has the layer's name, the layer's
            // own LineType object is given instead.
            Part_LineType.SelectedItem = UiLineTypeManager.LineTypeListForLayer.FirstOrDefault(x => x.Name == mLayer.LineType.Name) ?? mLayer.LineType;
            Part_LineWidth.SelectedItem = mLayer.LineWidth;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (mLayer == null)
            {
                DialogResult = false;
                return;
            }

            // Trimmed before comparing, so " A " against a layer named "A" counts as unchanged and
            // no rename happens.
            var name = Part_Name.Text.Trim();
            if (name != mLayer.Name)
            {
                // Returning without a DialogResult keeps the dialog open; nothing has been written
                // to the layer yet at this point.
                if (name.Length == 0)
                {
                    MessageBox.Show(this, Properties.Resources.Error_EmptyLayerName);
                    return;
                }
                if (!mViewModel.IsNewLayerNameValid(name))
                {
                    MessageBox.Show(this, Properties.Resources.Error_SameLayerName);
                    return;
                }
                // The undo calls wrap only ChangeLayerName.
                mViewModel.UndoEdit();
                mViewModel.ChangeLayerName(mLayer, name);
                mViewModel.UndoUpdate();
            }

            // These assignments come after UndoUpdate, outside the bracket around the rename.
            mLayer.Visible = Part_Visible.IsChecked == true;
            mLayer.Editable = Part_Editable.IsChecked == true;
            mLayer.Printable = Part_Printable.IsChecked == true;
            // A null colour from the picker leaves the layer's colour as it was.
            if (Part_Color.CadColor != null)
            {
                mLayer.Color = Part_Color.CadColor.Color;
            }
            if (Part_LineType.SelectedItem is LineType lineType)
            {
                mLayer.LineType = lineType;
            }
            // Only a boxed float matches; any other selected item leaves the width unchanged.
            if (Part_LineWidth.SelectedItem is float width)
            {
                mLayer.LineWidth = width;
            }
            DialogResult = true;
        }
    }
}
