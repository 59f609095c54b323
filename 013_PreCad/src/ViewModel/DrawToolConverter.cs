/*
 * Converts between a drawing tool and its text in a WPF binding. Forward conversion gives the
 * tool's ToolID, and back conversion looks the text up by DisplayName in the ToolManager list.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PreCad.Tool;

namespace PreCad.ViewModel
{
    internal class DrawToolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return "";
            }
            return ((DrawTool)value).ToolID;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            var tool = ToolManager.GetInstance().ToolList.Find(x => 
            {
                return x.DisplayName == name;
            });
            if(tool != null)
            {
                return tool.Tool;
            }
            // UnsetValue tells the binding that no tool matched, so the bound source is left
            // unchanged.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
