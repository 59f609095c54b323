using System.Windows;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// AboutBox.xaml の相互作用ロジック
    /// </summary>
    internal partial class AboutBox : Window
    {
        private string mVersion = "";

        public AboutBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Version text shown under the program name, for example "1.2.0.0".
        /// </summary>
        public string Version
        {
            get => mVersion;
            set
            {
                mVersion = value ?? "";
                Part_Version.Text = "Version " + mVersion;
            }
        }
    }
}
