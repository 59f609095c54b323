/*
 * Backs the view settings page: the control binds to itself, and its properties hold an editable
 * copy of the saved application settings. Most properties are read from Settings.Default once,
 * when the control is built, and are written back only when OnOk is called. ResetToolBar is the
 * exception: it reads and writes Settings.Default directly and raises PropertyChanged, so the
 * choice made in its confirmation dialog is stored at once.
 */
using Microsoft.Win32;
using PreCad.Properties;
using PreCad.UI.ShapeEditor;
using PreCad.Utility;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.UIControl.Settings
{
    using Settings = PreCad.Properties.Settings;

    internal partial class ViewSettingsControl : System.Windows.Controls.UserControl, ISettingsControl, INotifyPropertyChanged
    {
        #region PublicProps

        public double CoordinateFontScalePercent { get; set; } = Settings.Default.CoordinateFontScalePercent;
        public bool UseBackgroundImage { get; set; } = Settings.Default.UseBackgroundImage;
        public double BackgroundOpacity { get; set; } = Settings.Default.BackgroundOpacity;
        public bool UsePlaceholder { get; set; } = Settings.Default.UsePlaceholder;
        /// <summary>
        /// The setting is stored as an int, and IntToEnum converts it with Trim passed as the
        /// fallback value.
        /// </summary>
        public BackgroundArrangement BackgroundArrangement { get; set; } = General.IntToEnum<BackgroundArrangement>(Settings.Default.BackgroundArrangement, BackgroundArrangement.Trim);
        public bool ResetToolBar
        {
            get { return Settings.Default.ResetToolBar; }
            // The early return stops PropertyChanged from being raised when the value does not
            // change.
            set { if (Settings.Default.ResetToolBar == value) return; Settings.Default.ResetToolBar = value; OnPropertyChanged(nameof(ResetToolBar)); }
        }

        #endregion

        #region FunctionProps

        public int CoordinateFractionDigits { get; set; } = Settings.Default.CoordinateFractionDigits;

        /// <summary>
        /// These are the choices for the number of decimal places in coordinates, from zero to
        /// five.
        /// </summary>
        private int[] mCoordinateFractionDigitsList = new int[] { 0, 1, 2, 3, 4, 5 };

        public int[] CoordinateFractionDigitsList
        {
            get { return mCoordinateFractionDigitsList; }
        }

        #endregion

        #region PublicFunctions

        public ViewSettingsControl()
        {
            InitializeComponent();

            // Setting DataContext to the control itself lets bindings in the XAML that name no
            // source resolve against these properties.
            DataContext = this;
            // The background image path lives in the text box rather than in a property, so it is
            // loaded into it here and read back from it in OnOk.
            Part_BackgroundImage.Text = Settings.Default.BackgroundImage;
        }

        public void OnOk()
        {
            Settings.Default.BackgroundImage = Part_BackgroundImage.Text;
            Settings.Default.UseBackgroundImage = UseBackgroundImage;
            // The opacity is rounded to the nearest whole number before it is stored, so 37.6
            // becomes 38.
            Settings.Default.BackgroundOpacity = (int)Math.Round(BackgroundOpacity); ;
            Settings.Default.BackgroundArrangement = (int)BackgroundArrangement;
            Settings.Default.UsePlaceholder = UsePlaceholder;
            Settings.Default.CoordinateFontScalePercent = CoordinateFontScalePercent;
            Settings.Default.CoordinateFractionDigits = CoordinateFractionDigits;
        }

        #endregion

        #region PrivateMethod

        private void Part_BuckgroundButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "Image file(*.jpeg;*.jpg;*png)|*.jpeg;*.jpg;*.png";
            // ShowDialog returns a nullable bool, and comparing it with true treats both false and
            // null as a cancel, which leaves the path unchanged.
            if (dlg.ShowDialog().Equals(true))
                Part_BackgroundImage.Text = dlg.FileName;
        }

        private void ToolBarReset_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(Properties.Resources.Message_ResetToolbar,
                                         Properties.Resources.Confirmation, MessageBoxButton.YesNoCancel);
            // Cancel, which is also the result of closing the box, matches no case, so
            // ResetToolBar keeps its current value.
            switch (result)
            {
                case MessageBoxResult.Yes:
                    ResetToolBar = true;
                    break;
                case MessageBoxResult.No:
                    ResetToolBar = false;
                    break;
            }
        }

        #endregion

        #region EventDefinition

        /// <summary>バインド対象変数が変更された際に発行</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region PrivateMethod

        /// <summary>プロパティの値変更イベント</summary>
        /// <param name="propertyName">プロパティ名</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


    }
}
