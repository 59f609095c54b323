using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;
using MediaColor = System.Windows.Media.Color;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Picks any colour with the RGB sliders. The colours chosen with OK are kept, newest first,
    /// as a list to pick from again; Save writes that list to the settings folder and it is read
    /// back the first time the dialog opens.
    /// </summary>
    internal partial class ColorSelectDialog : Window
    {
        private const string mHeader = "filetype(precad_colors)";
        private const string mFileName = "colors.par";
        private const int mMaxCustomColors = 16;

        private static ObservableCollection<MediaColor>? mCustomColors;

        public ColorSelectDialog()
        {
            InitializeComponent();
            Part_CustomColors.ItemsSource = GetCustomColors();
        }

        /// <summary>
        /// The chosen colour, alpha included; the sliders change only red, green and blue.
        /// </summary>
        public System.Drawing.Color SelectedColor
        {
            get
            {
                var c = Part_RGB.Value;
                return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            }
            set
            {
                Part_RGB.Value = MediaColor.FromArgb(value.A, value.R, value.G, value.B);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var list = GetCustomColors();
            var c = Part_RGB.Value;
            list.Remove(c);
            list.Insert(0, c);
            while (list.Count > mMaxCustomColors)
            {
                list.RemoveAt(list.Count - 1);
            }
            DialogResult = true;
        }

        private void CustomColor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is MediaColor c)
            {
                Part_RGB.Value = c;
            }
        }

        /// <summary>
        /// Writes the kept colours; nothing is written before the dialog has been used.
        /// </summary>
        public static void Save()
        {
            if (mCustomColors == null)
            {
                return;
            }
            try
            {
                using (var sw = new StreamWriter(Path.Combine(SystemUtility.GetSettingRootFolder(), mFileName), false))
                {
                    sw.WriteLine(mHeader);
                    var w = new ParSerializeWriter(sw, true, null);
                    foreach (var c in mCustomColors)
                    {
                        w.WriteColor("Color", (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B);
                    }
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("ColorSelectDialog", "Save(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the list once; a missing or unreadable file gives an empty list.
        /// </summary>
        private static ObservableCollection<MediaColor> GetCustomColors()
        {
            if (mCustomColors != null)
            {
                return mCustomColors;
            }
            mCustomColors = new ObservableCollection<MediaColor>();
            try
            {
                var fileName = Path.Combine(SystemUtility.GetSettingRootFolder(), mFileName);
                if (File.Exists(fileName))
                {
                    using (var sr = new StreamReader(fileName))
                    {
                        if (sr.ReadLine() != mHeader)
                        {
                            throw new FormatException("color file: header is not found.");
                        }
                        var r = new ParSerializeReader(sr, null);
                        var colors = mCustomColors;
                        r.ReadTags2((reader, tag) =>
                        {
                            if (tag != "Color")
                            {
                                return false;
                            }
                            int argb = reader.ReadInt();
                            if (colors.Count < mMaxCustomColors)
                            {
                                colors.Add(MediaColor.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
                            }
                            return true;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("ColorSelectDialog", "Load: " + ex.ToString());
            }
            return mCustomColors;
        }
    }
}
