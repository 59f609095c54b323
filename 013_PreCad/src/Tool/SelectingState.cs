/*
 * Holds the state of a selection gesture: the drag flag, the start and end points in document
 * coordinates, and the SelectMode flag set that the boolean properties decode. StartSelecting,
 * SetEndPoint and EndSelecting follow a drag from press to release, while Click puts both points
 * on one position with no drag. The two points are fixed objects updated in place by Set and
 * Offset, so anything holding a reference sees every change. With the default mode both
 * IsToggleIndividual and IsToggleMultiple are true, and adding ToggleIndividualOnly turns only the
 * multiple one off.
 */
using CadMath2D;

namespace PreCad.Tool
{
    /// <summary>
    /// 選択状態管理
    /// </summary>
    internal class SelectingState
    {
        /// <summary>
        /// ドラッグ中フラグ
        /// </summary>
        public bool IsDragging { get; set; } = false;

        /// <summary>
        /// 選択部分一致判定距離
        /// </summary>
        public double IntersectionDelta { get; set; } = 5.0;

        /// <summary>
        /// 選択開始ドキュメント座標
        /// </summary>
        public readonly CadPoint SelectingStartPoint = new();

        /// <summary>
        /// 選択終了ドキュメント座標
        /// </summary>
        public readonly CadPoint SelectingEndPoint = new();

        /// <summary>
        /// 選択範囲モード
        /// </summary>
        public Helper.SelectType SelectMode { get; set; } = Helper.SelectType.IndividualMode | Helper.SelectType.ToggleOption;

        /// <summary>
        /// 単体×個別選択モード時有効
        /// </summary>
        public bool IsIndividualModeEnable => (SelectMode & Helper.SelectType.IndividualMode) != 0;

        /// <summary>
        /// 単体×線分連続選択モード時有効
        /// </summary>
        public bool IsConnectedLineModeEnable => (SelectMode & Helper.SelectType.ConnectedLineMode) != 0;

        /// <summary>
        /// データ外クリック選択クリア選択モード
        /// </summary>
        public bool IsMissSelectAllClear => (SelectMode & Helper.SelectType.MissSelectAllClearOption) != 0;

        /// <summary>
        /// いずれかの矩形範囲選択サブモード時有効
        /// </summary>
        public bool IsAnyRectModeEnable => (SelectMode & (Helper.SelectType.RectMode | Helper.SelectType.RectWholeMode | Helper.SelectType.RectPartMode)) != 0;

        /// <summary>
        /// 連続線分交点検出モード
        /// </summary>
        public bool IsLineIntersectionModeEnable => (SelectMode & Helper.SelectType.LineIntersectionMode) != 0;

        /// <summary>
        /// ドラッグ完了時に部分一致判定か
        /// </summary>
        public bool IsRectPartSelecting {
            get {
                // RectPartMode is tested first and wins if RectMode is also set. In mixed RectMode
                // a drag counts as partial only when it moves left by more than IntersectionDelta.
                // For example, start X 100 and end X 90 give 10 > 5, which is partial; end X 97
                // gives 3, which is whole; any rightward drag is whole.
                if ((SelectMode & Helper.SelectType.RectPartMode) != 0)
                {
                    // RectPart固定
                    return true;
                }
                else if ((SelectMode & Helper.SelectType.RectMode) != 0)
                {
                    // Rect混合では部分一致判定
                    return SelectingStartPoint.X - SelectingEndPoint.X > IntersectionDelta;
                }
                // With no rectangle mode set, matching is never partial.
                return false;
            }
        }

        /// <summary>
        /// 複数トグルモードである
        /// </summary>
        public bool IsToggleMultiple => SelectMode.HasFlag(Helper.SelectType.ToggleOption) && !SelectMode.HasFlag(Helper.SelectType.ToggleIndividualOnly);

        /// <summary>
        /// 単体トグルモードである
        /// </summary>
        public bool IsToggleIndividual => SelectMode.HasFlag(Helper.SelectType.ToggleOption);

        /// <summary>
        /// 選択開始時の処理
        /// </summary>
        /// <param name="p">選択開始座標</param>
        public void StartSelecting( CadPoint p )
        {
            SelectingStartPoint.Set( p );
            SelectingEndPoint.Set( p );
            // Start and end begin equal, so the rectangle stays empty until SetEndPoint moves the
            // end.
            IsDragging = true;
        }

        /// <summary>
        /// 選択完了時の処理
        /// </summary>
        /// <param name="p">選択終了座標</param>
        public void EndSelecting( CadPoint p )
        {
            SelectingEndPoint.Set( p );
            // Only the end point changes, and the start stays where the press was.
            IsDragging = false;
        }

        /// <summary>
        /// 選択座標の更新時の処理
        /// </summary>
        /// <param name="p">選択座標</param>
        public void SetEndPoint(CadPoint p)
        {
            // Does not touch IsDragging, so it tracks the cursor during a drag without starting or
            // ending one.
            SelectingEndPoint.Set(p);
        }

        /// <summary>
        /// 単体選択
        /// </summary>
        /// <param name="p">選択クリック座標</param>
        public void Click( CadPoint p )
        {
            // ドラッグ選択は成立しない
            SelectingStartPoint.Set(p);
            SelectingEndPoint.Set(p);
            // Sets up the points the same way as StartSelecting but with dragging off, so a single
            // click never reads as a drag.
            IsDragging = false;
        }

        /// <summary>
        /// 選択範囲座標をオフセットする
        /// </summary>
        /// <param name="dp">座標移動</param>
        public void Offset(CadPoint dp)
        {
            // Both corners move by the same amount, which keeps the rectangle's size and shape.
            SelectingStartPoint.Offset(dp);
            SelectingEndPoint.Offset(dp);
        }

        /// <summary>
        /// ドラッグモードのキャンセル
        /// </summary>
        public void CancelDragging()
        {
            // The points are left as they are, and only the drag flag is cleared.
            IsDragging = false;
        }

        /// <summary>
        /// 選択範囲矩形の取得
        /// </summary>
        /// <returns>選択矩形</returns>
        public CadRect GetSelectingRect()
        {
            // The rectangle is built straight from the start and end points, so a reversed drag
            // passes reversed corners to CadRect.
            return new CadRect( SelectingStartPoint, SelectingEndPoint );
        }
    }
}
