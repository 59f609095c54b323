using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace PreCad.Utility
{
    /// <summary>
    /// Helpers for the WPF element tree, window placement and the conversion between WPF and
    /// System.Drawing coordinates.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Paper coordinates (mm) at or beyond this size cannot be drawn reliably, so results such
        /// as circles from almost parallel lines are dropped above it.
        /// </summary>
        public const double COORDINATE_MAX = 1.0e6;

        /// <summary>
        /// WPF point to a System.Drawing point; fractions are rounded to the nearest pixel.
        /// </summary>
        public static System.Drawing.Point ToDrawingPoint(this Point p)
        {
            return new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }

        public static System.Drawing.PointF GetCenter(System.Drawing.Rectangle r)
        {
            return new System.Drawing.PointF(r.Left + r.Width / 2.0f, r.Top + r.Height / 2.0f);
        }

        /// <summary>
        /// The nearest element of type T, starting with current itself and going up through the
        /// visual parents (the logical parent where there is no visual one). Null when none is found.
        /// </summary>
        public static T? FindAnchestor<T>(DependencyObject? current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T t)
                {
                    return t;
                }
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Walks up from current itself and returns the first element for which match returns true,
        /// or null when none does.
        /// </summary>
        public static DependencyObject? FindAnchestor(DependencyObject? current, Func<DependencyObject, bool> match)
        {
            while (current != null)
            {
                if (match(current))
                {
                    return current;
                }
                current = GetParent(current);
            }
            return null;
        }

        private static DependencyObject? GetParent(DependencyObject current)
        {
            if (current is Visual || current is Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(current);
                if (parent != null)
                {
                    return parent;
                }
            }
            return LogicalTreeHelper.GetParent(current);
        }

        /// <summary>
        /// Depth-first search below element (element itself included) for a FrameworkElement of
        /// exactly the given type and name. Templates are applied on the way so that template parts
        /// can be found before the element is shown.
        /// </summary>
        public static Visual? GetDescendantByType(Visual? element, Type type, string name)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type && element is FrameworkElement fe && fe.Name == name)
            {
                return element;
            }
            if (element is FrameworkElement frameworkElement)
            {
                frameworkElement.ApplyTemplate();
            }
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var found = GetDescendantByType(VisualTreeHelper.GetChild(element, i) as Visual, type, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Places the window just below the control, moved back inside the work area where it would
        /// stick out. Screen pixels are converted to device-independent units first.
        /// </summary>
        public static void PlaceWindow(Window window, Control control)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;

            var screen = control.PointToScreen(new Point(0, control.ActualHeight));
            var source = PresentationSource.FromVisual(control);
            if (source?.CompositionTarget != null)
            {
                screen = source.CompositionTarget.TransformFromDevice.Transform(screen);
            }

            // Before the window is shown its actual size is unknown; the requested size is the best
            // estimate.
            var width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            var height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;

            var area = SystemParameters.WorkArea;
            var left = Math.Min(screen.X, area.Right - width);
            var top = Math.Min(screen.Y, area.Bottom - height);
            window.Left = Math.Max(left, area.Left);
            window.Top = Math.Max(top, area.Top);
        }
    }
}
