/*
 * Finds a search word in the drawing's text shapes and groups, and keeps the matches as an ordered
 * result list with a cursor. It can also replace matches by queuing modify commands on the current
 * tool. The first Search snapshots every shape into Source. Later calls either re-filter Source,
 * when the search word, replace word or case option has changed (_isDirty), or only move the
 * cursor forward or back. Results whose shape has left the document are dropped as the cursor
 * passes them. Settings hold the words and options, and each change raises PropertyChanged so the
 * bound counter and current item refresh.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.Utility;
using PreCad.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;


namespace PreCad.Tool.Helper
{
    internal class TextSearchManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Shown by IndexPerSize whenever there are no results.
        /// </summary>
        public static string IndexPerSizeNull = "0/0";

        private DrawController _drawController;

        /// <summary>
        /// カーソルが指すIndex
        /// </summary>
        int _currentIndex = -1;
        /// <summary>
        /// Matches from the last filtering of Source, in Source order; null before the first
        /// search, after Finish, and after stepping runs off either end.
        /// </summary>
        ObservableCollection<TextSearchItem> _searchResultList;

        /// <summary>
        /// True means the next Search rebuilds the result list from Source instead of moving the
        /// cursor; replace commands also use it to decide whether to search first.
        /// </summary>
        bool _isDirty = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public TextSearchManager(DrawController drawController)
        {
            _drawController = drawController;
        }

        public ObservableCollection<TextSearchItem> SearchResultList
        {
            get => _searchResultList;
            private set
            {
                // Only a different instance raises events; IndexPerSize is notified too because it
                // depends on the list's Count.
                if (_searchResultList == value)
                    return;
                _searchResultList = value;
                OnPropertyChanged(nameof(SearchResultList));
                OnPropertyChanged(nameof(IndexPerSize));
            }
        }

        /// <summary>
        /// 大文字小文字区別する
        /// </summary>
        public bool CaseSensitive
        {
            get => Settings.Default.SearchCaseSensitive;
            set
            {
                if (Settings.Default.SearchCaseSensitive == value)
                    return;

                Settings.Default.SearchCaseSensitive = value;
                // Unlike SearchText and ReplaceText, a change here re-runs a forward search at
                // once, so the results follow the option immediately.
                _isDirty = true;
                OnPropertyChanged(nameof(CaseSensitive));
                Search(false);
            }
        }

        /// <summary>
        /// カーソルが指すIndex
        /// </summary>
        public int CurrentIndex
        {
            get => _currentIndex;
            private set
            {
                if (_currentIndex == value)
                    return;

                _currentIndex = value;
                // Current and IndexPerSize are both derived from the index, so both are notified
                // when it moves.
                OnPropertyChanged(nameof(Current));
                OnPropertyChanged(nameof(IndexPerSize));
            }
        }


        public int Count
        {
            // No list counts as zero results.
            get => SearchResultList?.Count ?? 0;
        }

        public string SearchText
        {
            get => Settings.Default.SearchWord;
            set
            {
                if (Settings.Default.SearchWord == value)
                    return;

                Settings.Default.SearchWord = value;
                // Only marks the results stale; nothing is searched until Search or a replace
                // command runs.
                _isDirty = true;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// hitShapeListのSelection.
        /// </summary>
        public List<HitShape> Source { get; private set; }

        public string ReplaceText
        {
            get => Settings.Default.ReplaceWord;
            set
            {
                if (Settings.Default.ReplaceWord == value)
                    return;

                Settings.Default.ReplaceWord = value;
                // A new replace word also marks the results stale, so the next Replace searches
                // again before it replaces anything.
                _isDirty = true;
                OnPropertyChanged(nameof(ReplaceText));
            }
        }

        public bool ReplaceOpen
        {
            get => Settings.Default.ReplaceOpen;
            set
            {
                if (Settings.Default.ReplaceOpen == value)
                    return;

                Settings.Default.ReplaceOpen = value;
                OnPropertyChanged(nameof(ReplaceOpen));
            }
        }


        public string IndexPerSize
        {
            get
            {
                if (Count <= 0)
                    return IndexPerSizeNull;

                // Shown 1-based, e.g. index 2 of 5 results gives "3 / 5"; a cleared cursor (-1)
                // with results shows "0 / 5".
                return $"{CurrentIndex + 1} / {Count}";
            }
        }

        public TextSearchItem Current
        {
            get
            {
                if (CurrentIndex >= 0 && CurrentIndex < Count)
                    return SearchResultList[CurrentIndex];
                else
                    return null;
            }
            set
            {
                if (SearchResultList == null)
                    return;
                // Setting an item that is not in the list makes IndexOf return -1, which clears
                // the cursor.
                if (value == Current)
                    return;
                if (value == null)
                {
                    CurrentIndex = -1;
                    return;
                }

                CurrentIndex = SearchResultList.IndexOf(value);
            }
        }


        /// <summary>
        /// Removes the item under the cursor from the results and its HitShape from Source, so it
        /// is gone from later re-filtering too. The index is kept, so the cursor now points at the
        /// next item, or becomes -1 if the last item went. Example: 3 results at index 2, removed,
        /// Count 2, 2 &gt;= 2, so -1.
        /// </summary>
        public void RemoveCurrent()
        {
            if (CurrentIndex >= 0 && CurrentIndex < Count)
            {
                int index = CurrentIndex;
                TextSearchItem delItem = SearchResultList?.ElementAt(index);
                SearchResultList?.RemoveAt(CurrentIndex);
                if (index >= Count)
                {
                    CurrentIndex = -1;
                }
                else
                {
                    CurrentIndex = index;
                }

                if (delItem != null)
                    Source?.Remove(delItem.HitShape);
            }
            // Raised even when the index is unchanged, because Count changed and the counter text
            // depends on it.
            OnPropertyChanged(nameof(IndexPerSize));
        }

        public void Search(bool isPrev)
        {
            var toolMouse = _drawController.CurrentTool;

            if (Source == null) // 初回サーチ
            {
                // The temporary context is used only to measure extents for the stored center
                // points.
                var tempDc = DrawContext.GetTemporaryDC();
                List<HitShape> all = new List<HitShape>();
                // The predicate accepts every shape, so Source holds the whole document as it
                // stands at this first search.
                foreach (var hitShape in _drawController.CaptureAllShapes((s) => true))
                {
                    var hs = new HitShape(hitShape, hitShape.Shape.GetCachedExtent(tempDc).Center());
                    all.Add(hs);
                }
                Search(all, isPrev);
                _isDirty = false;
            }
            else
            {
                if (_isDirty)
                {
                    // Re-filters the Source captured earlier rather than rescanning the document,
                    // so shapes added since then are not found until the state is reset.
                    Search(null, isPrev);
                    _isDirty = false;
                }
                else
                {
                    if (isPrev)
                        Prev();
                    else
                        Next();

                    // When stepping runs past either end, the selection and all state are cleared,
                    // so the next Search does a fresh full scan and starts over.
                    if (CurrentIndex < 0)
                    {
                        toolMouse.SelectedShapes.Clear();
                        this.SearchResultList = null;
                        this.Source = null;
                    }
                }
            }

            // Selects the current match, scrolls to it and redraws; it runs on every path,
            // including the cleared one.
            UpdateSelection();
            _drawController.InvalidateView(false);
        }

        /// <summary>
        /// A null source keeps the existing Source; a new result list is always created, which
        /// notifies bound views.
        /// </summary>
        private void Search(IReadOnlyList<HitShape> source, bool isPrev)
        {
            if (source != null)
            {
                this.Source = new List<HitShape>(source);
            }

            this.SearchResultList = new ObservableCollection<TextSearchItem>();

            if (this.Source == null)
            {
                return;
            }

            var option = GetCompareOption();

            foreach (var res in this.Source)
            {
                if (IsWordInShape(res.Shape, option))
                {
                    SearchResultList.Add(CreateSearchItem(res));
                }
            }
            // Prev starts at the last match and forward at the first. With no matches this gives
            // -1 or 0, and Current yields null for either.
            if (isPrev)
                CurrentIndex = this.SearchResultList.Count - 1;
            else
                CurrentIndex = 0;
        }

        public void Replace()
        {
            // Replace works in two presses: if the results are stale or nothing is current, it
            // searches and returns, so the match is shown before it is replaced.
            if (!ReplacePresearch()) return;
            // ↑↑(bool)現在の検索文字列は使えない場合はSearch()して、return
            // ↓↓現在の検索文字列が使える場合はそのまま置き換え

            if (this.Current == null) return;

            var option = GetCompareOption();
            var newShape = CreateTextReplacedShape(option);     // 全置き換え

            if (newShape != null)
            {
                var toolMouse = this._drawController.CurrentTool;
                // The command records the old hit (shape and layer) and the edited clone; it is
                // queued on the current tool, and then UpdateShape is called.
                toolMouse.ModifyCommands.Add(new ModifyShapeCommand(this.Current.HitShape.Hit, newShape));
                toolMouse.UpdateShape();
            }
            // The item is removed even when no clone was built, for example when its shape was
            // deleted, so the cursor moves on to the following match.
            RemoveCurrent();

            UpdateSelection();
            this._drawController.InvalidateView(true);
        }

        public void ReplaceAll()
        {
            // The presearch runs only when the results are stale or nothing is current, so the
            // list is fresh before the loop.
            ReplacePresearch();
            // Start from the first match so matches before the cursor are also replaced.
            CurrentIndex = 0;

            // 現在の検索文字列は使えるので全置き換え
            var option = GetCompareOption();
            var toolMouse = this._drawController.CurrentTool;
            // RemoveCurrent keeps the index at 0, so each pass handles the next remaining match
            // until the list is empty and Current becomes null.
            while (this.Current != null)
            {
                var newShape = CreateTextReplacedShape(option);
                if (newShape != null)
                {
                    toolMouse.ModifyCommands.Add(new ModifyShapeCommand(this.Current.HitShape.Hit, newShape));
                }
                RemoveCurrent();
            }
            // UpdateShape is called once, after every command has been queued.
            toolMouse.UpdateShape();

            UpdateSelection();
            var dc = toolMouse.DrawController;
            dc.InvalidateView(true);
        }

        public void Finish()
        {
            // Clearing Source makes the next Search rescan the whole document.
            this.SearchResultList = null;
            this.Source = null;
            this.CurrentIndex = -1;
        }

        public void UpdateSelection()
        {
            var toolMouse = _drawController.CurrentTool;
            // The tool's selection is replaced by the current match alone, or emptied when there
            // is none.
            toolMouse.SelectedShapes.Clear();
            if (this.Current != null)
            {
                toolMouse.SelectedShapes.Add(this.Current.HitShape);
                var center = this.Current.HitShape.Shape.GetCachedExtent(DrawContext.GetTemporaryDC()).Center();
                _drawController.UIManager.ScrollTo(center);
            }
        }

        /// <summary>
        /// 大文字小文字を区別するかどうかのオプション取得
        /// </summary>
        /// <returns></returns>
        private CompareOptions GetCompareOption()
        {
            // Width differences are always ignored, so full-width and half-width forms match; case
            // is ignored unless CaseSensitive is set.
            return (CompareOptions.IgnoreWidth | (CaseSensitive ? 0 : CompareOptions.IgnoreCase));
        }

        /// <summary>
        /// CurrentのShapeが文書内に存在するか確認
        /// </summary>
        /// <returns></returns>
        private bool IsCurrentExist()
        {
            if (this.Current == null) return false;

            var doc = _drawController.DocumentViewModel;
            var shape = this.Current.HitShape.Shape;

            // The check uses the layer stored in the hit; a null shape list counts as not present.
            var shapes = doc.GetHitTestableShapes(this.Current.HitShape.Hit.Layer);

            return shapes?.Contains(shape) ?? false;
        }

        /// <summary>
        /// Textを置き換えた新しいTextShapeまたはGroupShapeを作成する。
        /// 作成したShapeをDocumentに登録はしない。
        /// </summary>
        /// <param name="option"></param>
        private CadShape CreateTextReplacedShape(CompareOptions option)
        {
            // Returns null for a shape that is no longer in its layer, and for a shape that is
            // neither a group nor a text shape.
            if (!IsCurrentExist())
                return null;

            var oldShape = this.Current?.HitShape?.Shape;
            if (oldShape is GroupShape)
            {
                // Only a clone is edited, so the document keeps the old shape until the queued
                // modify command swaps it for the new one.
                var newShape = oldShape.Clone();
                this.ReplaceGroupShape((GroupShape)newShape, option);
                return newShape;
            }
            else if (oldShape is ITextShape)
            {
                var newText = oldShape.Clone();
                ReplaceTextShape((ITextShape)newText, option);
                return newText;
            }
            return null;
        }

        private bool Next()
        {
            // Starting from -1 this lands on 0. A stale entry is removed in place, so the loop
            // re-tests the same index, which now holds the next item.
            CurrentIndex++;
            while (CurrentIndex < Count && CurrentIndex >= 0)
            {
                if (IsCurrentExist())
                    return true;

                RemoveCurrent();
            }
            // Running past the end leaves the cursor at -1, which Search treats as the end of the
            // list.
            CurrentIndex = -1;
            return false;
        }

        private bool Prev()
        {
            // With no results, or with the cursor already at -1, the loop is skipped and the
            // cursor ends at -1.
            while (Count > 0 && CurrentIndex >= 0)
            {
                CurrentIndex--;
                if (CurrentIndex < 0)
                    return false;

                if (IsCurrentExist())
                    return true;

                // After the removal the same index holds the following item, and the next pass
                // decrements past it to the earlier one.
                RemoveCurrent();
            }

            CurrentIndex = -1;
            return false;
        }

        /// <summary>
        /// Builds the list text: a text shape shows its own text, a group shows its texts joined,
        /// and any other shape shows an empty string.
        /// </summary>
        private TextSearchItem CreateSearchItem(HitShape hs)
        {
            var shape = hs.Shape;
            var text = shape as ITextShape;
            if (text != null)
            {
                return new TextSearchItem(hs, text.Text);
            }
            else if (shape is GroupShape group)
            {
                var sb = new StringBuilder();
                MakeGroupText(group, sb);
                return new TextSearchItem(hs, sb.ToString());
            }
            return new TextSearchItem(hs, "");
        }

        /// <summary>
        /// Flattens nested groups depth-first, bracketing each text; e.g. a group with texts "A"
        /// and "B" and a subgroup with "C" gives "[A][B][C]".
        /// </summary>
        private void MakeGroupText(GroupShape group, StringBuilder sb)
        {
            var tempDc = DrawContext.GetTemporaryDC();

            foreach (var shape in group.GetShapes(tempDc))
            {
                var text = shape as ITextShape;
                if (text != null)
                {
                    sb.Append('[');
                    sb.Append(text.Text);
                    sb.Append(']');
                }
                else if (shape is GroupShape groupShape)
                {
                    MakeGroupText(groupShape, sb);
                }
            }
        }

        private bool ReplacePresearch()
        {
            // If the results are stale or nothing is current, it runs a forward search and reports
            // false so the caller does not replace yet.
            if (_isDirty || this.Current == null)
            {
                Search(false);
                return false;
            }
            return (this.Current != null);
        }

        private void ReplaceTextShape(ITextShape text, CompareOptions option)
        {
            // Uses the same culture CompareInfo and options as IsWordInShape, so the replacement
            // changes what the search matched.
            text.Text = General.StringReplace(text.Text, SearchText, ReplaceText,
                -1, CultureInfo.CurrentCulture.CompareInfo, option);
        }

        private void ReplaceGroupShape(GroupShape group, CompareOptions option)
        {
            var tempDc = DrawContext.GetTemporaryDC();

            // Edits the shapes that GetShapes returns for the given group, recursing into
            // subgroups.
            foreach (var shape in group.GetShapes(tempDc))
            {
                if (shape is GroupShape groupShape)
                {
                    ReplaceGroupShape(groupShape, option);
                }
                else if (shape is ITextShape textShape)
                {
                    ReplaceTextShape(textShape, option);
                }
            }
        }

        private bool IsWordInShape(CadShape shape, CompareOptions flag)
        {
            if (shape is ITextShape text)
            {
                // CompareInfo.IndexOf returns 0 for an empty search word, so an empty word matches
                // every text shape.
                return CultureInfo.CurrentCulture.CompareInfo.IndexOf(text.Text, SearchText, flag) >= 0;
            }
            else if (shape is GroupShape group)
            {
                var tempDc = DrawContext.GetTemporaryDC();
                // A group matches as soon as any nested shape matches; the walk stops at the first
                // match.
                foreach (var s in group.GetShapes(tempDc))
                {
                    if (IsWordInShape(s, flag))
                        return true;
                }
            }

            return false;
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
