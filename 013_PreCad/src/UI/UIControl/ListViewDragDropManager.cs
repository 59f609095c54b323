/*
 * Lets a ListView reorder its own items by dragging. The constructor enables dropping, hooks the
 * mouse, drag and selection events, and forces single selection. A left press records the start
 * point. Moving past the system drag distance with the button held starts a drag from the item
 * under the pointer, carrying that item under mItemTag and remembering the current SelectedIndex.
 * A drop on the same list computes the target index and hands both indexes to mMoveAction, which
 * changes the data. The handlers keep one item selected whenever the list is not empty.
 */
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable enable

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// ListViewの表示順変更をドラッグアンドドロップで行うマネージャークラス
    /// </summary>
    internal class ListViewDragDropManager<T> where T : class
    {
        /// <summary>
        /// Measured relative to the window root, because GetPosition is called with null.
        /// </summary>
        private Point mDragStartPos;

        /// <summary>
        /// Taken from the ListView's SelectedIndex when a drag starts. A drop resets it to -1,
        /// which blocks any further move until the next drag.
        /// </summary>
        private int mDragStartIndex;

        private ListView mListView;

        /// <summary>
        /// Called at drop time, so the index lookup sees the list as it is then. A null result
        /// makes the drop do nothing.
        /// </summary>
        private Func<IReadOnlyList<T>?> mGetItemList;

        /// <summary>
        /// The data format name that marks a drag as coming from this manager.
        /// </summary>
        private string mItemTag;

        /// <summary>
        /// When true, a drop on empty space in the list moves the item to the end, at index Count.
        /// </summary>
        private bool mEnableOutOfItems;

        /// <summary>
        /// 実際にデータに対して処理を行うアクション
        /// indexのものをindex2の位置に持って行く
        /// </summary>
        private Action<int, int, DragEventArgs> mMoveAction;


        /// <summary>
        /// ドラッグアンドドロップマネージャー
        /// </summary>
        public ListViewDragDropManager(
            ListView view,
            Func<IReadOnlyList<T>?> getItemList,
            string itemTag,
            bool enableOutOfItems,
            Action<int, int, DragEventArgs> moveAction)
        {
            mListView = view;
            mGetItemList = getItemList;
            mItemTag = itemTag;
            mEnableOutOfItems = enableOutOfItems;
            mMoveAction = moveAction;

            mListView.AllowDrop = true;
            mListView.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
            mListView.PreviewMouseMove += PreviewMouseMove;
            mListView.DragEnter += DragEnter;
            mListView.Drop += Drop;
            mListView.SelectionChanged += MListView_SelectionChanged;
            // Forced to single selection, so in practice the Multiple branch of the selection
            // handler is not used unless this is changed later.
            mListView.SelectionMode = SelectionMode.Single;
        }

        private void MListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When a change leaves nothing selected while items remain, the first removed item is
            // selected again. This keeps a valid start index for the next drag.
            if (mListView.SelectedItems.Count == 0 && mListView.Items.Count > 0 && e.RemovedItems.Count > 0)
            {
                if (mListView.SelectionMode == SelectionMode.Single)
                {
                    mListView.SelectedIndex = mListView.Items.IndexOf(e.RemovedItems[0]);
                }
                else
                {
                    mListView.SelectedItems.Add(e.RemovedItems[0]);
                }
                e.Handled = true;
            }
        }

        public void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mDragStartPos = e.GetPosition(null);
        }

        public void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var currentPos = e.GetPosition(null);
            var diff = mDragStartPos - currentPos;

            // A drag starts only when the pointer has moved more than the system minimum along
            // either axis while the left button is down.
            if (e.LeftButton == MouseButtonState.Pressed
                && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {

                // The event source can be any element inside an item's template, so the search
                // walks up to its ListViewItem. Moves over empty space start no drag.
                var listViewItem = WindowHelper.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);

                if (listViewItem is null)
                {
                    return;
                }

                var data = mListView.ItemContainerGenerator.ItemFromContainer(listViewItem) as T;

                if (data is null)
                {
                    return;
                }

                mDragStartIndex = mListView.SelectedIndex;

                var dragData = new DataObject(mItemTag, data);
                // Blocks until the drop or cancel finishes.
                DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);
            }
        }

        public void DragEnter(object sender, DragEventArgs e)
        {
            // Drags without the tag, or whose Source is not the ListView itself, get no effect.
            if (!e.Data.GetDataPresent(mItemTag) || !ReferenceEquals(sender, e.Source))
            {
                e.Effects = DragDropEffects.None;
                return;
            }
        }

        public void Drop(object sender, DragEventArgs e)
        {
            var itemList = mGetItemList();
            if (itemList is null)
            {
                return;
            }

            // Drops coming from elsewhere, or without the tag, are ignored.
            if (e.Data.GetDataPresent(mItemTag) && ReferenceEquals(sender, e.Source))
            {
                var listView = sender as ListView;

                var listViewItem = WindowHelper.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);

                if (listView is null || (listViewItem is null && !mEnableOutOfItems))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }

                // Defaults to the end of the list for drops on empty space. For example, dropping
                // the first of three items below the last calls mMoveAction(0, 3, e).
                int dragOverIndex = itemList.Count;
                if (listViewItem is not null)
                {
                    var dragOverData = mListView.ItemContainerGenerator.ItemFromContainer(listViewItem) as T;

                    // ドラッグが継続できるようにDropEffectsの値を変更しておく
                    e.Effects = DragDropEffects.Move;

                    // ドラッグ中に他の要素の上に来たターゲット要素
                    dragOverIndex = CollectionHelper.IndexOf(itemList, dragOverData!);
                }

                e.Effects = DragDropEffects.Move;

                // A negative start index or lookup result skips the move, but the start index is
                // still reset.
                if (mDragStartIndex >= 0 && dragOverIndex >= 0)
                {
                    mMoveAction.Invoke(mDragStartIndex, dragOverIndex, e);
                }
                // ドロップ処理を無効化
                mDragStartIndex = -1;
            }
        }
    }
}
