using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using PreCad.Utility;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Reads the latest version number from Resources.CheckUpdate_URL (a text file whose first
    /// line is the version, such as "1.2.3.4") and tells whether it is newer than this program.
    /// </summary>
    internal partial class CheckUpdateDialog : Window
    {
        public CheckUpdateDialog()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var current = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var text = await client.GetStringAsync(Properties.Resources.CheckUpdate_URL);
                var firstLine = new StringReader(text).ReadLine()?.Trim() ?? "";
                if (!Version.TryParse(firstLine, out var latest))
                {
                    throw new FormatException("Version file: " + firstLine);
                }

                Part_Message.Text = latest > current ? Properties.Resources.Message_UpdateNewVersion : Properties.Resources.Message_UpdateNoNeed;
                Part_Versions.Text = $"{current} / {latest}";
            }
            catch (Exception ex)
            {
                // No network, no file or an unreadable number all count as "could not check".
                DebugLog.Log(this, "CheckUpdate: " + ex);
                Part_Message.Text = Properties.Resources.Message_UpdateCouldNotCheck;
                Part_Versions.Text = current.ToString();
            }
        }
    }
}
