/*
 * The constructor takes the view model's current sheet and copies its name, flags and scale name
 * into the controls, or disables the window when there is no sheet. ScaleButton_Click holds a
 * pending PaperScale chosen in a nested dialog. OkButton_Click checks the name, wraps the rename
 * and rescale between UndoEdit and UndoUpdate, then writes the three check boxes straight to the
 * sheet.
 */
using CadMath2D;
using System.Windows;
using PreCad.Document;
using PreCad.ViewModel;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Edits the current sheet: name, flags and drawing scale. The sheet changes only on OK; the
    /// rename and the new scale go through DocumentViewModel as one undo step.
    /// </summary>
    internal partial class SheetSettingDialog : Window
    {
        private readonly DocumentViewModel mViewModel;
        private readonly Sheet? mSheet;
        /// <summary>
        /// Pending scale: it starts as the sheet's own scale and is replaced only when the nested
        /// dialog closes with OK.
        /// </summary>
        private PaperScale? mPaperScale;

        public SheetSettingDialog(DocumentViewModel vm)
        {
            InitializeComponent();
            mViewModel = vm;
            mSheet = vm.CurrentSheet;
            if (mSheet == null)
            {
                // With no sheet every control is off; OkButton_Click checks mSheet again and
                // closes with false.
                IsEnabled = false;
                return;
            }
            mPaperScale = mSheet.PaperScale;
            Part_Name.Text = mSheet.Name;
            Part_Visible.IsChecked = mSheet.Visible;
            Part_Editable.IsChecked = mSheet.Editable;
            Part_Printable.IsChecked = mSheet.Printable;
            Part_Scale.Text = mPaperScale.Name;
        }

        private void ScaleButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new PaperScaleSettingDialog { Owner = this };
            if (mPaperScale != null)
            {
                // Seeding the nested dialog with the pending scale means that reopening it shows
                // the last choice, not the saved one.
                dlg.PaperScale = mPaperScale;
            }
            if (dlg.ShowDialog() == true)
            {
                mPaperScale = dlg.PaperScale;
                Part_Scale.Text = mPaperScale.Name;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (mSheet == null)
            {
                DialogResult = false;
                return;
            }

            var name = Part_Name.Text.Trim();
            // The name is trimmed first, so typing " A " for a sheet named "A" is not a rename and
            // skips both checks.
            var rename = name != mSheet.Name;
            if (rename)
            {
                if (name.Length == 0)
                {
                    MessageBox.Show(this, Properties.Resources.Error_EmptySheetName);
                    // Returning without setting DialogResult keeps the dialog open so the name can
                    // be corrected.
                    return;
                }
                if (!mViewModel.IsSheetNameValid(name))
                {
                    MessageBox.Show(this, Properties.Resources.Error_SameSheetName);
                    return;
                }
            }
            // The rescale is decided with CadMath.FloatEQ against the sheet's present scale, so
            // picking the same scale again records nothing.
            var rescale = mPaperScale != null && !CadMath.FloatEQ(mPaperScale.Scale, mSheet.GetScale());

            if (rename || rescale)
            {
                mViewModel.UndoEdit();
                if (rename)
                {
                    // mSheet.Name still holds the old name here, which is how the view model finds
                    // the sheet to rename.
                    mViewModel.ChangeSheetName(mSheet.Name, name);
                }
                if (rescale)
                {
                    mViewModel.ChangeSheetScale(mPaperScale!.Scale);
                }
                mViewModel.UndoUpdate();
            }

            mSheet.Visible = Part_Visible.IsChecked == true;
            mSheet.Editable = Part_Editable.IsChecked == true;
            mSheet.Printable = Part_Printable.IsChecked == true;
            DialogResult = true;
        }
    }
}
