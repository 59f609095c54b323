using System;

namespace PreCad.Tool.Helper
{
    /// <summary>
    /// 選択ツールの選択モード。
    /// Individual modes pick one shape per click, the rectangle modes pick by a dragged box, and
    /// the options change what a click on an empty place or on a selected shape does. Scripts
    /// read the values as ints (PreCad.Script.Wrapper.SelectType), so they must stay stable.
    /// </summary>
    [Flags]
    public enum SelectType
    {
        None = 0,
        /// <summary>単体×個別選択</summary>
        IndividualMode = 1,
        /// <summary>単体×線分連続選択</summary>
        ConnectedLineMode = 1 << 1,
        /// <summary>矩形選択(左から右は全体一致、右から左は部分一致)</summary>
        RectMode = 1 << 2,
        /// <summary>矩形選択(全体一致)</summary>
        RectWholeMode = 1 << 3,
        /// <summary>矩形選択(部分一致)</summary>
        RectPartMode = 1 << 4,
        /// <summary>連続線分交点検出</summary>
        LineIntersectionMode = 1 << 5,
        /// <summary>データ外クリックで選択解除</summary>
        MissSelectAllClearOption = 1 << 6,
        /// <summary>選択済み図形のクリックで選択解除</summary>
        ToggleOption = 1 << 7,
        /// <summary>トグルは単体選択のときだけ</summary>
        ToggleIndividualOnly = 1 << 8,
    }
}
