using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// TextBlock whose text can be edited in place. BeginEdit lays a TextBox over the block; Enter
    /// or leaving the box commits, Escape cancels. A committed change raises EditFinished, and a
    /// handler that sets Canceled keeps the old text.
    /// </summary>
    /// <example>
    /// <code>&lt;uic:EditableTextBlock x:Name="Part_Name" Text="{Binding Name}" EditFinished="Part_Name_EditFinished" /&gt;</code>
    /// </example>
    public class EditableTextBlock : TextBlock
    {
        /// <summary>
        /// Arguments of EditFinished: the text before and after the edit. Setting Canceled rejects
        /// the new text.
        /// </summary>
        public class EditableTextBlockEventArgs : RoutedEventArgs
        {
            public EditableTextBlockEventArgs(RoutedEvent routedEvent, object source, string oldText, string newText)
                : base(routedEvent, source)
            {
                OldText = oldText;
                NewText = newText;
            }

            public string OldText { get; }

            public string NewText { get; }

            public bool Canceled { get; set; }
        }

        public static readonly RoutedEvent EditFinishedEvent =
            EventManager.RegisterRoutedEvent(nameof(EditFinished), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditableTextBlock));

        /// <summary>
        /// Raised with EditableTextBlockEventArgs when an edit is committed with a changed text.
        /// </summary>
        public event RoutedEventHandler EditFinished
        {
            add { AddHandler(EditFinishedEvent, value); }
            remove { RemoveHandler(EditFinishedEvent, value); }
        }

        private EditAdorner? mAdorner;

        public bool IsEditing => mAdorner != null;

        /// <summary>
        /// Shows the edit box over the text. Without an adorner layer above the block (no window
        /// yet) nothing happens.
        /// </summary>
        public void BeginEdit()
        {
            if (IsEditing)
            {
                return;
            }
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
            {
                return;
            }

            var textBox = new TextBox
            {
                Text = Text,
                MinWidth = Math.Max(ActualWidth, 40),
                FontFamily = FontFamily,
                FontSize = FontSize,
                Padding = new Thickness(0),
                Margin = new Thickness(-2, -1, 0, 0),
            };
            textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    EndEdit(true);
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    EndEdit(false);
                    e.Handled = true;
                }
            };
            textBox.LostKeyboardFocus += (s, e) => EndEdit(true);

            mAdorner = new EditAdorner(this, textBox);
            layer.Add(mAdorner);

            textBox.Dispatcher.BeginInvoke(() =>
            {
                textBox.Focus();
                textBox.SelectAll();
            });
        }

        /// <summary>
        /// Removes the edit box. On commit a changed text is offered to the EditFinished handlers
        /// and taken unless one of them cancels it.
        /// </summary>
        public void EndEdit(bool commit)
        {
            var adorner = mAdorner;
            if (adorner == null)
            {
                return;
            }
            // Cleared first: removing the adorner moves the focus, which would call this again.
            mAdorner = null;
            AdornerLayer.GetAdornerLayer(this)?.Remove(adorner);

            var oldText = Text;
            var newText = adorner.TextBox.Text;
            if (!commit || newText == oldText)
            {
                return;
            }

            var args = new EditableTextBlockEventArgs(EditFinishedEvent, this, oldText, newText);
            RaiseEvent(args);
            if (!args.Canceled)
            {
                // SetCurrentValue keeps a binding on Text; the handler has usually updated the
                // source already.
                SetCurrentValue(TextProperty, newText);
            }
        }

        /// <summary>
        /// Makes the EditableTextBlock named <paramref name="name"/> in the items of the list
        /// editable: F2 edits the selected item, and a click on the name of an item that is already
        /// selected starts editing, as in Explorer.
        /// </summary>
        public static void ListViewItemEditableTextBlock(ListView listView, string name)
        {
            EditableTextBlock? pressed = null;

            listView.PreviewKeyDown += (s, e) =>
            {
                if (e.Key != Key.F2)
                {
                    return;
                }
                if (listView.ItemContainerGenerator.ContainerFromItem(listView.SelectedItem) is ListViewItem item
                    && FindDescendant(item, name) is EditableTextBlock block)
                {
                    block.BeginEdit();
                    e.Handled = true;
                }
            };

            // The press only remembers the block; editing starts on the release, so a press that
            // begins a drag does not open the edit box.
            listView.PreviewMouseLeftButtonDown += (s, e) =>
            {
                pressed = null;
                if (e.ClickCount != 1 || e.OriginalSource is not DependencyObject d)
                {
                    return;
                }
                var block = FindAncestor(d);
                if (block == null || block.Name != name || block.IsEditing)
                {
                    return;
                }
                if (ItemsControl.ContainerFromElement(listView, block) is ListViewItem item && item.IsSelected)
                {
                    pressed = block;
                }
            };

            listView.PreviewMouseLeftButtonUp += (s, e) =>
            {
                var block = pressed;
                pressed = null;
                if (block != null && e.OriginalSource is DependencyObject d && FindAncestor(d) == block)
                {
                    block.BeginEdit();
                }
            };
        }

        private static EditableTextBlock? FindAncestor(DependencyObject? d)
        {
            while (d != null)
            {
                if (d is EditableTextBlock block)
                {
                    return block;
                }
                // Runs inside a TextBlock are content elements, which have no visual parent.
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return null;
        }

        private static EditableTextBlock? FindDescendant(DependencyObject parent, string name)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is EditableTextBlock block && block.Name == name)
                {
                    return block;
                }
                var found = FindDescendant(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Hosts the edit box over the adorned block, at least as wide as the block.
        /// </summary>
        private class EditAdorner : Adorner
        {
            private readonly VisualCollection mVisuals;

            public TextBox TextBox { get; }

            public EditAdorner(UIElement adornedElement, TextBox textBox) : base(adornedElement)
            {
                TextBox = textBox;
                mVisuals = new VisualCollection(this) { textBox };
            }

            protected override int VisualChildrenCount => mVisuals.Count;

            protected override Visual GetVisualChild(int index) => mVisuals[index];

            protected override Size MeasureOverride(Size constraint)
            {
                TextBox.Measure(constraint);
                return new Size(Math.Max(AdornedElement.RenderSize.Width, TextBox.DesiredSize.Width), TextBox.DesiredSize.Height);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                TextBox.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
