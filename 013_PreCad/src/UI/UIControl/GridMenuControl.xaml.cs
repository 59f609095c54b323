/*
 * Shows ItemsSource in Part_ListView as a menu and reports the user's choice through the
 * OnSelected callback. Enter or a mouse release passes the list's selected item, and Escape passes
 * null. ColumnSize defaults to 3 and is exposed as a dependency property for the markup. The list
 * takes keyboard focus on every load, while its key and mouse handlers are attached only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#nullable enable

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// GridMenuControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class GridMenuControl : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GridMenuControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ColumnSizeProperty =
            DependencyProperty.Register(nameof(ColumnSize), typeof(int), typeof(GridMenuControl), new PropertyMetadata(3));

        public IEnumerable? ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int ColumnSize
        {
            get { return (int)GetValue(ColumnSizeProperty); }
            set { SetValue(ColumnSizeProperty, value); }
        }

        /// <summary>
        /// Invoked with the chosen item, or with null for Escape. It can also receive null when
        /// nothing is selected at the time of Enter or the mouse release. Nothing happens if it is
        /// unset.
        /// </summary>
        public Action<object?>? OnSelected;

        public GridMenuControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set on the first Loaded event and never cleared.
        /// </summary>
        private bool handlersAttached;

        /// <summary>
        /// Handlers are attached on the first Loaded event only, so reloading the control
        /// does not add another set.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, before the early return, so the keys reach the list each
            // time the control is shown.
            Part_ListView.Focus();

            if (handlersAttached) return;
            handlersAttached = true;

            EventHandler<KeyEventArgs> eventHandler = (a, b) =>
            {
                // Reacts on key release, so a key already held when the control appears fires once
                // it is let go.
                switch (b.Key)
                {
                    case Key.Enter: { OnSelected?.Invoke(Part_ListView.SelectedItem); break; }
                    case Key.Escape: { OnSelected?.Invoke(null); break; }
                    default: { break; }
                }
            };
            Part_ListView.KeyUp += new KeyEventHandler(eventHandler);

            EventHandler<MouseButtonEventArgs> eventHandler2 = (s, c) =>
            {
                // Any mouse button released over the list reports the current selection.
                OnSelected?.Invoke(Part_ListView.SelectedItem);
            };
            Part_ListView.MouseUp += new MouseButtonEventHandler(eventHandler2);
        }
    }
}
