using System.Windows;
using System.Windows.Controls;
using PreCad.Tool.Helper;
using PreCad.ViewModel;

namespace PreCad.UI.ToolControl
{
    /// <summary>
    /// Find and replace over the texts of the current sheet, in the select tool's option panel:
    /// the search and replace words, the case option, previous and next with the n/m index, the
    /// matches (a pick selects its shape), replace, replace all, and finish.
    /// </summary>
    internal partial class TextSearchPanel : UserControl
    {
        private readonly DrawController mDrawController;
        private readonly TextSearchManager mManager;

        public TextSearchPanel(DrawController dc)
        {
            InitializeComponent();
            mDrawController = dc;
            DataContext = mManager = new TextSearchManager(dc);
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e) => mManager.Search(true);

        private void NextButton_Click(object sender, RoutedEventArgs e) => mManager.Search(false);

        private void ReplaceButton_Click(object sender, RoutedEventArgs e) => mManager.Replace();

        private void ReplaceAllButton_Click(object sender, RoutedEventArgs e) => mManager.ReplaceAll();

        private void Results_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mManager.UpdateSelection();
            mDrawController.InvalidateView(false);
        }

        /// <summary>
        /// Ends the search and takes the panel off the option panel.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            mManager.Finish();
            mDrawController.ClearOptionItems();
        }
    }
}
