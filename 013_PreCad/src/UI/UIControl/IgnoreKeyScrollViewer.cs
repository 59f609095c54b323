/*
 * A ScrollViewer subclass with no members or overrides, so it behaves as a plain ScrollViewer
 * under its own type name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

#nullable enable

namespace PreCad.UI.UIControl
{
    internal class IgnoreKeyScrollViewer : ScrollViewer
    {
    }
}
