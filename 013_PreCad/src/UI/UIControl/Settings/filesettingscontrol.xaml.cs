/*
 * Lets the user choose the paper size and scale for new drawings. Both values are read from
 * application settings when the control is created, and OnOk writes them back. Each button opens a
 * modal dialog seeded with the current value, and the value is replaced only if the dialog returns
 * true. A change notification for NewFileString then refreshes the bound summary text.
 */
using PreCad.Document;
using PreCad.UI.Dialog;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.UIControl.Settings
{
    /// <summary>
    /// FileSettingsControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class FileSettingsControl : UserControl, INotifyPropertyChanged, ISettingsControl
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        //図面サイズ
        public PaperSize NewFilePaperSize { get; set; } = PaperSizeManager.GetPaperSize(new CadMath2D.CadSize(Properties.Settings.Default.NewPaperWidth, Properties.Settings.Default.NewPaperHeight));

        //図面スケール
        public PaperScale NewFilePaperScale { get; set; } = PaperScaleManager.GetScale(Properties.Settings.Default.NewPaperScale);

        public FileSettingsControl()
        {
            InitializeComponent();

            // Binding to this instance lets the XAML reach NewFileString and the two paper
            // properties defined here.
            DataContext = this;
        }

        /// <summary>
        /// This summary has no notification of its own, so the click handlers raise PropertyChanged
        /// for it by name after a dialog closes.
        /// </summary>
        public string NewFileString => $" {NewFilePaperSize}  {NewFilePaperScale}";
        public void OnOk()
        {
            // The size is persisted as separate width and height values, and the NewFilePaperSize
            // initializer turns that pair back into a PaperSize through PaperSizeManager.
            Properties.Settings.Default.NewPaperWidth = this.NewFilePaperSize.GetSize().Width;
            Properties.Settings.Default.NewPaperHeight = this.NewFilePaperSize.GetSize().Height;
            Properties.Settings.Default.NewPaperScale = this.NewFilePaperScale.Scale;
        }

        private void NewFilePaper_Click(object sender, RoutedEventArgs e)
        {
            PaperSizeSettingDialog dialog = new()
            {
                Owner = Window.GetWindow(this)
            };
            dialog.SetPaperSize(NewFilePaperSize);
            if (dialog.ShowDialog() == true)
            {
                NewFilePaperSize = dialog.GetPaperSize();
            }
            // This is raised even when the dialog was cancelled, in which case the text simply
            // comes out the same.
            OnPropertyChanged(nameof(NewFileString));
        }

        private void NewFileScale_Click(object sender, RoutedEventArgs e)
        {
            PaperScaleSettingDialog dialog = new()
            {
                Owner = Window.GetWindow(this),
                PaperScale = NewFilePaperScale
            };
            if (dialog.ShowDialog() == true)
            {
                NewFilePaperScale = dialog.PaperScale;
            }
            OnPropertyChanged(nameof(NewFileString));
        }

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
