using CadMath2D;
using PreCad.CopyPaste;
using PreCad.Document;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Snap;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI;
using PreCad.UI.PropertyEditor;
using PreCad.UI.ShapeEditor;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace PreCad.ViewModel
{
    /// <summary>
    /// メインウィンドウのViewModel。
    /// Owns the document, snap and parts view models and the editing helpers, routes the
    /// editor's mouse events to the current tool in paper coordinates, converts between screen,
    /// paper, document and grid units, and dispatches every command string of the menus,
    /// toolbars, context menus and shortcuts.
    /// </summary>
    internal class DrawController : ViewModelBase
    {
        /// <summary>
        /// 選択ツールのID
        /// </summary>
        public static string SelectToolName => nameof(SelectTool);

        private DrawTool mCurrentTool = new NullTool();
        private DrawTool? mToolBeforeOneShot;
        private bool mIsLButtonDown;
        private bool mIsPrintAreaON;
        private string mStatusMessage = "";
        private string mErrorMessage = "";
        private UnitOfLength mUnitOfLength = UnitOfLength.Millimeter;
        private DrawContext? mHitTestContext;
        private readonly Dictionary<string, (Func<bool>, Action)> mCommands;

        public DrawController()
        {
            DrawContext = DrawContext.CreateDrawDC();
            DocumentViewModel = new DocumentViewModel(this);
            SnapViewModel = new SnapViewModel(this);
            PartsViewModel = new PartsViewModel(this);
            CopyPasteManager = new CopyPasteManager();
            // Execute and CanExecute both go to OnCommand; CanExecute passes checkOnly = true. A
            // null parameter becomes "", which OnCommand rejects.
            SimpleCommand = new RelayCommand(
                p => OnCommand(p?.ToString() ?? "", false),
                p => OnCommand(p?.ToString() ?? "", true));
            mCommands = CreateCommandTable();
        }

        /// <summary>
        /// UIManagerを設定する。ビューが揃った後に一度だけ呼ばれる。
        /// </summary>
        public void SetUIManager(UIManager uiManager)
        {
            UIManager = uiManager;
        }

        #region 所有物
        public DocumentViewModel DocumentViewModel { get; }
        public SnapViewModel SnapViewModel { get; }
        public PartsViewModel PartsViewModel { get; }
        /// <summary>
        /// Null until SetUIManager. Members that can run before it use UIManager?. or return early.
        /// </summary>
        public UIManager UIManager { get; private set; } = null!;
        internal CopyPasteManager CopyPasteManager { get; }

        /// <summary>
        /// 編集画面の描画コンテキスト
        /// </summary>
        public DrawContext DrawContext { get; }

        public CrossCursor CrossCursor { get; } = new();
        public AnchorPointer AnchorPointer { get; } = new();
        public MidPointer MidPointer { get; } = new();
        public Length2Pointer Length2Pointer { get; } = new();
        public SupportLine SupportLine { get; } = new();

        /// <summary>
        /// メニュー、ツールバー、ショートカットのコマンド。パラメータがコマンド文字列。
        /// </summary>
        public ICommand SimpleCommand { get; }

        /// <summary>
        /// 最後にクリック(ボタンを離)した用紙座標
        /// </summary>
        public CadPoint LastClickedPoint { get; } = new();
        #endregion

        #region ツール
        /// <summary>
        /// 現在のツール。設定すると前のツールを無効にして新しいツールを有効にする。
        /// </summary>
        public DrawTool CurrentTool
        {
            get => mCurrentTool;
            set
            {
                // A null tool becomes a NullTool, so mCurrentTool is never null.
                value ??= new NullTool();
                if (mCurrentTool == value)
                {
                    // Picking the current tool again starts it over.
                    value.Restart();
                    return;
                }
                // Choosing a tool directly drops any pending one-shot return.
                mToolBeforeOneShot = null;
                ChangeTool(value);
                var tm = ToolManager.GetInstance();
                // The select tool never enters the recent tool list.
                if (value.ToolID != SelectToolName)
                {
                    tm.AddRecentTool(value);
                }
            }
        }

        /// <summary>
        /// 現在のツールのID
        /// </summary>
        public string CurrentToolID => mCurrentTool.ToolID;

        private void ChangeTool(DrawTool tool)
        {
            var old = mCurrentTool;
            // The old tool is deactivated and its anchor hidden before the new tool is activated.
            // The error is cleared so the status bar shows the new tool's message.
            old.Deactivate(this);
            HideAnchorPoint();
            mCurrentTool = tool;
            mErrorMessage = "";
            tool.Activate(this);
            ToolManager.GetInstance().UpdateState(tool);
            UIManager?.UpdateShortcut(tool.ToolID);
            OnPropertyChanged(nameof(CurrentTool));
            OnPropertyChanged(nameof(CurrentToolID));
            UpdateStatusMessage();
            InvalidateView(false);
        }

        /// <summary>
        /// 一時的なツール(印刷範囲、グリッド原点など)に切り替える。FinishOneShotToolで元のツールに戻る。
        /// </summary>
        public void SetOneShotTool(DrawTool tool)
        {
            // Chained one-shot tools keep the first tool to return to. For example, tool A, then
            // print area, then grid origin returns to A.
            var back = mToolBeforeOneShot ?? mCurrentTool;
            ChangeTool(tool);
            mToolBeforeOneShot = back;
        }

        /// <summary>
        /// 一時的なツールを終えて元のツールに戻る
        /// </summary>
        public void FinishOneShotTool()
        {
            // With nothing stored, the select tool is the fallback.
            var back = mToolBeforeOneShot ?? ToolManager.GetInstance().GetSelectTool();
            mToolBeforeOneShot = null;
            ChangeTool(back);
        }

        /// <summary>
        /// ステータスバーに出すメッセージ(エラーがあればエラー)
        /// </summary>
        public string StatusMessage => mStatusMessage;

        /// <summary>
        /// Recomputes StatusMessage from the tool and the last error.
        /// </summary>
        public void UpdateStatusMessage()
        {
            // A pending error hides the tool's own message.
            var s = string.IsNullOrEmpty(mErrorMessage) ? mCurrentTool.StatusMessage : mErrorMessage;
            if (s == mStatusMessage)
            {
                return;
            }
            mStatusMessage = s;
            OnPropertyChanged(nameof(StatusMessage));
        }

        /// <summary>
        /// エラーメッセージをステータスバーに出す。次のクリックかツールの切り替えで消える。
        /// </summary>
        public void SetErrorMessage(string message)
        {
            // Null is treated as empty. Only a non-empty error beeps.
            mErrorMessage = message ?? "";
            UpdateStatusMessage();
            if (!string.IsNullOrEmpty(mErrorMessage))
            {
                UIManager.MessageBeep(UIManager.MessageBeepType.MB_ICONEXCLAMATION);
            }
        }

        /// <summary>
        /// メッセージを一定時間(ミリ秒)だけステータスバーに出す
        /// </summary>
        public void SetTemporaryMessage(string message, int duration)
        {
            // The earlier timer is stopped so its tick cannot clear this newer message.
            mTemporaryMessageTimer?.Stop();
            mErrorMessage = message ?? "";
            UpdateStatusMessage();
            // A negative duration is clamped to 0 ms.
            var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(duration, 0)) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                // A newer message or error replaces this one and is left alone.
                if (mTemporaryMessageTimer == timer)
                {
                    mTemporaryMessageTimer = null;
                    if (mErrorMessage == message)
                    {
                        mErrorMessage = "";
                        UpdateStatusMessage();
                    }
                }
            };
            mTemporaryMessageTimer = timer;
            timer.Start();
        }

        private System.Windows.Threading.DispatcherTimer? mTemporaryMessageTimer;

        /// <summary>
        /// オプションパネルに項目を追加する
        /// </summary>
        public void AddOptionItem(OptionItem item, string title = "", int width = 80, string toolTip = "")
        {
            // The item gets its controller before its control is created.
            item.DrawController = this;
            UIManager?.AddOptionItem(item, title, width, toolTip);
        }

        /// <summary>
        /// 図形オプションの項目をオプションパネルに追加する
        /// </summary>
        public void AddShapeOptions(ShapeOptions options)
        {
            options.InitOptions(this);
        }

        /// <summary>
        /// オプションパネルを空にする
        /// </summary>
        public void ClearOptionItems()
        {
            UIManager?.ClearOptionPanel();
        }

        /// <summary>
        /// 現在の作図属性
        /// </summary>
        public object? GetShapeAttribute(int id)
        {
            return mCurrentTool.GetShapeAttribute(id);
        }

        /// <summary>
        /// 作図属性を変更する(選択ツールでは選択図形にも適用される)
        /// </summary>
        public void SetShapeAttribute(int id, object attrValue)
        {
            mCurrentTool.SetShapeAttribute(id, attrValue);
            InvalidateView(false);
        }

        /// <summary>
        /// Re-reads the attribute bindings of the Line, Fill and Text toolbars.
        /// </summary>
        public void OnShapeAttributeChanged()
        {
            OnPropertyChanged(nameof(LineColor));
            OnPropertyChanged(nameof(LineWidth));
            OnPropertyChanged(nameof(LineType));
            OnPropertyChanged(nameof(FillColor));
            OnPropertyChanged(nameof(TextColor));
        }

        /// <summary>
        /// 線の色(線ツールバー)。ByLayerはレイヤーの色。
        /// </summary>
        public CadColor? LineColor
        {
            // Null when the current tool has no line style; the toolbar then shows no value.
            get => GetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE) is LineStyle ls
                ? (ls.IsColorByLayer ? CadColor.ByLayer() : CadColor.FromColor(ls.Color)) : null;
            set => ChangeLineStyle(value, s =>
            {
                // Turning ByLayer on keeps the last fixed color, so turning it off again brings
                // that color back.
                s.IsColorByLayer = value!.IsByLayer;
                s.Color = value.IsByLayer ? s.Color : value.Color;
            });
        }

        /// <summary>
        /// 線の太さ(線ツールバー)。LineWidthListForUIの項目か、入力された太さ(mm)。
        /// </summary>
        public CadLineWidth? LineWidth
        {
            get => GetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE) is LineStyle ls
                ? (ls.IsWidthByLayer ? new CadLineWidth(0, CadLineWidth.LINEWIDTH_FLAG_BYLAYER) : new CadLineWidth(ls.Width)) : null;
            set => ChangeLineStyle(value, s =>
            {
                s.IsWidthByLayer = value!.Flag == CadLineWidth.LINEWIDTH_FLAG_BYLAYER;
                // As with color, ByLayer keeps the last fixed width.
                s.Width = s.IsWidthByLayer ? s.Width : value.Width;
            });
        }

        /// <summary>
        /// 線種(線ツールバー)。補助線とByLayerはフラグで表す。
        /// </summary>
        public LineType? LineType
        {
            get
            {
                if (GetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE) is not LineStyle ls)
                {
                    return null;
                }
                if (ls.IsTypeByLayer)
                {
                    return LineTypeManager.ByLayerLineType;
                }
                if (ls.IsConstruction)
                {
                    return LineTypeManager.ConstructionLineType;
                }
                // The item of LineTypeList with the same name is returned, so the toolbar's list
                // can select it. The style's own line type is the fallback.
                return LineTypeList.FirstOrDefault(x => x.Name == ls.LineType.Name) ?? ls.LineType;
            }
            set => ChangeLineStyle(value, s =>
            {
                s.IsTypeByLayer = value == LineTypeManager.ByLayerLineType;
                s.IsConstruction = value == LineTypeManager.ConstructionLineType;
                // For ByLayer or construction, the named line type is left as it was.
                s.LineType = s.IsTypeByLayer || s.IsConstruction ? s.LineType : value!;
            });
        }

        public IReadOnlyList<CadLineWidth> LineWidthList => LineWidthManager.LineWidthListForUI;

        public IReadOnlyList<LineType> LineTypeList => UiLineTypeManager.LineTypeListForUI;

        /// <summary>
        /// 塗りの色(塗りツールバー)。グラデーションの時はnull。
        /// </summary>
        public CadColor? FillColor
        {
            get => GetShapeAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR) switch
            {
                FillByLayer => CadColor.ByLayer(),
                FillSolid fs => CadColor.FromColor(fs.Color),
                _ => null,
            };
            set
            {
                // Skips the set when the bound toolbar writes back the current color.
                if (value != null && !value.Equals(FillColor))
                {
                    SetShapeAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, FillColorManager.CreateFillColor(value.Color, value.IsByLayer));
                }
            }
        }

        /// <summary>
        /// 文字の色(文字ツールバー)
        /// </summary>
        public CadColor? TextColor
        {
            get => GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE) is TextStyle ts
                ? (ts.IsColorByLayer ? CadColor.ByLayer() : CadColor.FromColor(ts.Color)) : null;
            set
            {
                if (value == null || value.Equals(TextColor) || GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE) is not TextStyle ts)
                {
                    return;
                }
                // In TextStyle.Flag, the bit with value 1 marks the color as ByLayer.
                var flag = value.IsByLayer ? ts.Flag | 1 : ts.Flag & ~1;
                if (!value.IsByLayer && value.Color != ts.Color)
                {
                    // The fixed color is left alone when switching to ByLayer, so it returns when
                    // ByLayer is switched off.
                    SetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE_COLOR_INT, value.Color);
                }
                if (flag != ts.Flag)
                {
                    SetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE_FLAG_INT, flag);
                }
            }
        }

        /// <summary>
        /// Edits a copy of the current line style and sets only the parts that changed, so the
        /// selected shapes keep their other parts.
        /// </summary>
        private void ChangeLineStyle(object? value, Action<LineStyle> change)
        {
            if (value == null || GetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE) is not LineStyle ls)
            {
                return;
            }
            var s = new LineStyle();
            s.Set(ls);
            change(s);
            // The comparisons use a copy taken before any set below, so they hold even if the
            // attribute object changes during the sets.
            var old = new LineStyle();
            old.Set(ls);
            if (s.Color != old.Color)
            {
                SetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, s.Color);
            }
            if (s.Width != old.Width)
            {
                SetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT, s.Width);
            }
            if (s.LineType.Name != old.LineType.Name)
            {
                SetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING, s.LineType.Name);
            }
            if (s.Flag != old.Flag)
            {
                SetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE_FLAG_INT, s.Flag);
            }
        }
        #endregion

        #region マウス
        public void OnLButtonDown(System.Drawing.Point pt)
        {
            mIsLButtonDown = true;
            // A press clears the last error, as SetErrorMessage promises.
            mErrorMessage = "";
            OnMouseEvent(pt, ButtonAction.Down);
        }

        public void OnLButtonUp(System.Drawing.Point pt)
        {
            mIsLButtonDown = false;
            OnMouseEvent(pt, ButtonAction.Up);
        }

        public void OnLButtonDoubleClick(System.Drawing.Point pt)
        {
            // A double click also ends the drag state.
            mIsLButtonDown = false;
            OnMouseEvent(pt, ButtonAction.DoubleClick);
        }

        public void OnMouseMove(System.Drawing.Point pt)
        {
            // Move is reported only while the left button is held; otherwise the move is a hover
            // (None).
            OnMouseEvent(pt, mIsLButtonDown ? ButtonAction.Move : ButtonAction.None);
        }

        /// <summary>
        /// 右ボタン。補助入力中なら取り消し、そうでなければツールのコンテキストメニューを開く。
        /// </summary>
        public void OnRButtonUp(System.Drawing.Point pt)
        {
            if (!DocumentViewModel.IsDocumentReady)
            {
                return;
            }
            // Right button first cancels a running assist, in the same order as CancelAssist; only
            // otherwise does it reach the tool.
            if (Length2Pointer.IsEnable)
            {
                Length2Pointer.Cancel(this);
                return;
            }
            if (MidPointer.IsEnable)
            {
                MidPointer.Cancel(this);
                return;
            }
            try
            {
                var key = GetModifierKey();
                var p = GetCursorPoint(pt, key);
                // True from the tool means it used the click, and no context menu opens.
                if (mCurrentTool.OnRButtonUp(p, key))
                {
                    UpdateStatusMessage();
                    InvalidateView(false);
                    return;
                }
                UIManager.OpenContextMenu(GetContextMenuItems(), SimpleCommand);
            }
            catch (Exception e)
            {
                UIManager.ShowErrorMessage(e);
            }
        }

        /// <summary>
        /// The tool's menu items followed by the point assists.
        /// </summary>
        private List<ContextMenuItem> GetContextMenuItems()
        {
            var items = new List<ContextMenuItem>();
            mCurrentTool.GetContextMenuItems(items);
            // The separator appears only when the tool added items above it.
            if (items.Count > 0)
            {
                items.Add(new ContextMenuSeparator());
            }
            items.Add(new ContextCommandMenuItem(DrawTool.CancelCommand, Resources.Menu_Edit_Cancel, Resources.ToolTip_EditCancel, null, true));
            items.Add(new ContextCommandMenuItem("EditMidPoint", Resources.Menu_Edit_MidPoint, Resources.ToolTip_EditMidPoint, null, true));
            items.Add(new ContextCommandMenuItem("Edit2PointsDistance", Resources.Menu_2PointsDistance, Resources.ToolTip_2PointsDistance, null, true));
            items.Add(new ContextCommandMenuItem("Edit2PointsAngle", Resources.Menu_2PointsAngle, Resources.ToolTip_2PointsAngle, null, true));
            return items;
        }

        private void OnMouseEvent(System.Drawing.Point pt, ButtonAction buttonAction)
        {
            // Mouse input is ignored until a document is ready and SetUIManager has run.
            if (!DocumentViewModel.IsDocumentReady || UIManager == null)
            {
                return;
            }
            try
            {
                var key = GetModifierKey();
                var p = GetCursorPoint(pt, key);
                // A double click counts as a release, like Up.
                var isRelease = buttonAction == ButtonAction.Up || buttonAction == ButtonAction.DoubleClick;

                // 2点間の距離・角度の計測中は、ツールには渡さない
                if (Length2Pointer.IsEnable)
                {
                    // Measuring ignores Down; points are taken on move and release.
                    if (buttonAction != ButtonAction.Down)
                    {
                        Length2Pointer.SetPoint(this, p, isRelease);
                    }
                    return;
                }

                // 中点指定中は、基点とカーソルの中点をツールに渡す
                if (MidPointer.IsEnable)
                {
                    p = MidPointer.SetPoint(p, isRelease);
                }

                mCurrentTool.OnMouseEvent(p, buttonAction, key);

                // Only releases update LastClickedPoint, and only after the tool has seen the
                // point.
                if (isRelease)
                {
                    LastClickedPoint.Set(p);
                }
                UpdateStatusMessage();
            }
            catch (Exception e)
            {
                // After a failure the drag state and the tool's current step are reset, so the
                // next move is not taken as a drag. The view is still redrawn in finally.
                mIsLButtonDown = false;
                mCurrentTool.ResetProcess(false);
                UIManager.ShowErrorMessage(e);
            }
            finally
            {
                InvalidateView(false);
            }
        }

        /// <summary>
        /// Screen point to the snapped paper point the tool works with; with Shift held the point
        /// is also held to the tool's ShiftKeyMode directions from the anchor.
        /// </summary>
        private CadPoint GetCursorPoint(System.Drawing.Point pt, ModifierKey key)
        {
            var p0 = ScreenToPaper(pt);
            // The snap search leaves the point as it is for tools that turn snapping off.
            var p = CrossCursor.SetPoint(this, p0, SnapViewModel.GetSnapPoint);
            // Shift restricts only while an anchor is shown and the tool allows a ShiftKeyMode.
            if (key.HasFlag(ModifierKey.Shift) && AnchorPointer.Visible && mCurrentTool.ShiftKeyMode != ShiftKeyMode.None)
            {
                p = RestrictByShiftKey(AnchorPointer.Point, p, mCurrentTool.ShiftKeyMode);
                // The cursor is moved to the restricted point so the drawn cursor matches what the
                // tool gets.
                CrossCursor.CurrentPoint.Set(p);
            }
            return p;
        }

        /// <summary>
        /// Projects p onto the nearest allowed direction through the anchor: the grid's X and Y
        /// axes (VH) or the three isometric axes at 30, 90 and 150 degrees.
        /// </summary>
        private CadPoint RestrictByShiftKey(CadPoint anchor, CadPoint p, ShiftKeyMode mode)
        {
            var v = p - anchor;
            // Example with anchor (0,0), p (10,3) and GridAngle 0. VH gives dots 10 and 3, so the
            // result is (10,0). Isometric gives 10.16, 3 and -7.16, so the result is 10.16 along
            // 30 degrees, about (8.80,5.08).
            double[] angles = mode == ShiftKeyMode.Isometric ? new[] { 30.0, 90.0, 150.0 } : new[] { 0.0, 90.0 };
            CadPoint best = anchor.Copy();
            double bestDot = -1;
            foreach (var a in angles)
            {
                var u = CadPoint.Pole(CadMath.DegToRad(a + SnapViewModel.GridAngle));
                var dot = CadPoint.Dot(v, u);
                // The absolute value lets a point behind the anchor use the opposite direction of
                // the same axis. Starting at -1 makes the first axis win even when p equals the
                // anchor.
                if (Math.Abs(dot) > bestDot)
                {
                    bestDot = Math.Abs(dot);
                    best = anchor + u * dot;
                }
            }
            return best;
        }

        /// <summary>
        /// 押されている修飾キー
        /// </summary>
        public static ModifierKey GetModifierKey()
        {
            var m = Keyboard.Modifiers;
            var key = ModifierKey.None;
            if (m.HasFlag(ModifierKeys.Shift))
            {
                key |= ModifierKey.Shift;
            }
            if (m.HasFlag(ModifierKeys.Control))
            {
                key |= ModifierKey.Ctrl;
            }
            if (m.HasFlag(ModifierKeys.Alt))
            {
                key |= ModifierKey.Alt;
            }
            return key;
        }
        #endregion

        #region 補助表示
        public void SetAnchorPoint(CadPoint p)
        {
            // The cursor's snap is kept with the anchor when the anchor sits on it, so snaps
            // measured from the anchor (tangent, orthogonal) know its shape.
            var snap = CrossCursor.SnapPoint;
            AnchorPointer.SetPoint(p, true, CadPoint.PointEQ(snap.Point, p) ? snap : null);
        }

        public void HideAnchorPoint()
        {
            AnchorPointer.Visible = false;
        }

        /// <summary>
        /// 印刷範囲を表示する
        /// </summary>
        public bool IsPrintAreaON
        {
            get => mIsPrintAreaON;
            set
            {
                if (mIsPrintAreaON == value)
                {
                    return;
                }
                mIsPrintAreaON = value;
                OnPropertyChanged(nameof(IsPrintAreaON));
                InvalidateView(false);
            }
        }

        public bool IsBlackBackgroundON
        {
            // Stored in the user settings. There is no equality guard, so every set redraws the UI
            // and all shapes.
            get => Settings.Default.BlackBackgroundON;
            set
            {
                Settings.Default.BlackBackgroundON = value;
                OnPropertyChanged(nameof(IsBlackBackgroundON));
                UIManager?.InvalidateUI();
                InvalidateView(true);
            }
        }

        public bool IsShowCoordinateValue
        {
            get => Settings.Default.ShowCoordinateValue;
            set
            {
                Settings.Default.ShowCoordinateValue = value;
                OnPropertyChanged(nameof(IsShowCoordinateValue));
                InvalidateView(false);
            }
        }

        public bool IsFullScreenCrossCursor
        {
            get => Settings.Default.FulllScreenCrossCursor;
            set
            {
                Settings.Default.FulllScreenCrossCursor = value;
                OnPropertyChanged(nameof(IsFullScreenCrossCursor));
                InvalidateView(false);
            }
        }

        /// <summary>
        /// 再描画。fullなら図形も描き直す。
        /// </summary>
        public void InvalidateView(bool full = true)
        {
            UIManager?.InvalidateView(full);
        }

        /// <summary>
        /// バインドされているプロパティをすべて更新する
        /// </summary>
        public void InvalidateProperty()
        {
            // An empty name raises the change for every bound property.
            OnPropertyChanged("");
            DocumentViewModel.OnPropertyChanged("");
            SnapViewModel.OnPropertyChanged("");
            UpdateStatusMessage();
        }

        /// <summary>
        /// 用紙全体が見えるように拡大率を合わせる
        /// </summary>
        public void FitToPaper()
        {
            UIManager?.FitToPaper(DocumentViewModel.PaperSize.GetSize());
        }

        /// <summary>
        /// 約0.6秒ごとに呼ばれる
        /// </summary>
        public void PeriodicUpdate()
        {
            if (UIManager == null)
            {
                return;
            }
            // The snapshot lets an item's update change the option panel without breaking the
            // loop.
            foreach (var item in UIManager.OptionItems.ToArray())
            {
                item.OnPeriodicUpdate();
            }
            mCurrentTool.OnPeriodicUpdate();
        }

        /// <summary>
        /// アプリケーション終了時に呼ばれる
        /// </summary>
        public void OnClose()
        {
            mCurrentTool.Deactivate(this);
            DrawTool.SaveAttribute();
            DocumentViewModel.CloseApp();
        }
        #endregion

        #region 座標・単位の変換
        /// <summary>
        /// 表示倍率(1mmあたりのピクセル数)
        /// </summary>
        public float TranslateScale => UIManager?.TranslateScale ?? 1.0f;

        public double ScreenToPaper(double a)
        {
            // Returns the length unchanged until SetUIManager; the point overload below needs
            // UIManager.
            return UIManager?.ScreenToPaper(a) ?? a;
        }

        public CadPoint ScreenToPaper(System.Drawing.Point p)
        {
            return UIManager.ScreenToPaper(p);
        }

        /// <summary>
        /// 表示と入力に使う長さの単位
        /// </summary>
        public UnitOfLength UnitOfLength
        {
            get => mUnitOfLength;
            set
            {
                if (mUnitOfLength == value)
                {
                    return;
                }
                mUnitOfLength = value;
                OnPropertyChanged(nameof(UnitOfLength));
                // The grid size shown in real units depends on the unit, so it is raised again.
                SnapViewModel.OnPropertyChanged(nameof(SnapViewModel.GridSizeOnReal));
                mCurrentTool.OnNotifyChanged(NotifyMessage.UnitOfLength, NotifyArgs.Empty);
                InvalidateView(false);
            }
        }

        /// <summary>
        /// 選択できる長さの単位と名前
        /// </summary>
        public IReadOnlyDictionary<UnitOfLength, string> UnitOfLengthList => CadDocument.UnitOfLengthMap;

        private double SheetScale => DocumentViewModel.CurrentSheet?.GetScale() ?? 1.0;

        private double UnitRate => CadDocument.GetToPaperLengthRate(mUnitOfLength);

        /// <summary>
        /// 図面の長さを用紙の長さにする。enableUnitなら単位も換算する。
        /// </summary>
        public double DocToPaper(double x, bool enableUnit = true)
        {
            // Example: SheetScale 0.01 and UnitRate 1 turn 5000 into 50 on paper. enableUnit =
            // false skips only UnitRate.
            return x * SheetScale * (enableUnit ? UnitRate : 1.0);
        }

        public CadPoint DocToPaper(CadPoint p, bool enableUnit = true)
        {
            return new CadPoint(DocToPaper(p.X, enableUnit), DocToPaper(p.Y, enableUnit));
        }

        public double DocToPaper(OptionItemDouble item, bool enableUnit = true)
        {
            return DocToPaper(item.Value, enableUnit);
        }

        /// <summary>
        /// 用紙の長さを図面の長さにする。enableUnitなら単位も換算する。
        /// </summary>
        public double PaperToDoc(double x, bool enableUnit = true)
        {
            // Exact inverse of DocToPaper: 50 with SheetScale 0.01 and UnitRate 1 gives back 5000.
            return x / SheetScale / (enableUnit ? UnitRate : 1.0);
        }

        public CadPoint PaperToDoc(CadPoint p, bool enableUnit = true)
        {
            return new CadPoint(PaperToDoc(p.X, enableUnit), PaperToDoc(p.Y, enableUnit));
        }

        /// <summary>
        /// 用紙の長さを単位だけ換算する(縮尺なし)
        /// </summary>
        public double PaperToUnit(double x)
        {
            return x / UnitRate;
        }

        public double UnitToPaper(double x)
        {
            return x * UnitRate;
        }

        /// <summary>
        /// 用紙座標をグリッド座標(グリッド原点から、グリッドの角度で回した軸)にする
        /// </summary>
        public CadPoint PaperToGrid(CadPoint p)
        {
            var rad = CadMath.DegToRad(SnapViewModel.GridAngle);
            // Example with origin (10,0) and GridAngle 90: paper (10,5) becomes (0,5) from the
            // origin, and rotating by -90 degrees gives grid (5,0).
            return (p - SnapViewModel.GridOrigin).RotatePoint(-rad);
        }

        /// <summary>
        /// 角度(度)をグリッドの角度からの角度にする
        /// </summary>
        public double ConvertToGridAngle(double deg)
        {
            // Example with GridAngle 30: 10 degrees becomes -20, normalized to 340.
            return CadMath.NormalizeAngle360(deg - SnapViewModel.GridAngle);
        }
        #endregion

        #region 図形の操作
        /// <summary>
        /// 図形をレイヤーの最後に追加する(アンドゥ記録付き)。図形が不正なら追加しない。
        /// </summary>
        public bool AddShape(CadLayer layer, CadShape shape)
        {
            // A shape that fails IsValid is not added and records no undo.
            if (DocumentViewModel.CurrentSheet == null || !shape.IsValid(DrawContext))
            {
                return false;
            }
            // -1 appends; the undo node records the position actually used.
            var pos = DocumentViewModel.InsertShape(-1, new ShapePosition(shape, layer));
            DocumentViewModel.UndoManager.AddUndoNode(new Document.Undo.UndoAddShapeNode(layer, pos));
            return true;
        }

        /// <summary>
        /// 図形を指定位置に挿入する(アンドゥ記録付き)
        /// </summary>
        public bool InsertShape(int pos, ShapePosition target)
        {
            if (DocumentViewModel.CurrentSheet == null)
            {
                return false;
            }
            var newPos = DocumentViewModel.InsertShape(pos, target);
            DocumentViewModel.UndoManager.AddUndoNode(new Document.Undo.UndoAddShapeNode(target.Layer, newPos));
            return true;
        }

        /// <summary>
        /// 図形を新しい図形に置き換える(アンドゥ記録付き)
        /// </summary>
        public bool ModifyShape(ShapePosition target, CadShape newShape)
        {
            var sheet = DocumentViewModel.CurrentSheet;
            if (sheet == null)
            {
                return false;
            }
            var pos = DocumentViewModel.ChangeShape(target, newShape);
            if (pos >= 0)
            {
                DocumentViewModel.UndoManager.AddUndoNode(new Document.Undo.UndoModifyShapeNode(target, newShape));
            }
            else
            {
                // The old shape was gone, so the new one was appended to the layer instead.
                var last = sheet.GetShapes(target.Layer).Count - 1;
                DocumentViewModel.UndoManager.AddUndoNode(new Document.Undo.UndoAddShapeNode(target.Layer, last));
            }
            return true;
        }

        /// <summary>
        /// 図形を削除する(アンドゥ記録付き)
        /// </summary>
        public bool RemoveShape(ShapePosition target)
        {
            if (DocumentViewModel.CurrentSheet == null)
            {
                return false;
            }
            var pos = DocumentViewModel.RemoveShape(target);
            // A shape that was not found records no undo.
            if (pos < 0)
            {
                return false;
            }
            DocumentViewModel.UndoManager.AddUndoNode(new Document.Undo.UndoRemoveShapeNode(target.Layer, pos, target.Shape));
            return true;
        }

        /// <summary>
        /// 現在の図面の、選択できるレイヤーにある図形をすべて集める
        /// </summary>
        public List<ShapePosition> CaptureAllShapes(Func<CadShape, bool> filter)
        {
            return DocumentViewModel.CaptureAllShapes(DrawContext, filter);
        }

        /// <summary>
        /// 矩形で図形を集める。wholeなら矩形に全体が入る図形だけ。
        /// </summary>
        public List<ShapePosition> CaptureShapesByRectangle(CadRect r, bool whole, Func<CadShape, bool>? filter)
        {
            // The copy is sorted so a rectangle dragged in any direction works and the caller's
            // rectangle is left unchanged.
            var rect = r.Copy();
            rect.Sort();
            var captured = new List<ShapePosition>();
            DocumentViewModel.CaptureShapes(DrawContext, captured, rect, whole, filter ?? (_ => true));
            return captured;
        }

        /// <summary>
        /// 点にある一番上の図形。filterを通る図形だけを対象にする。
        /// </summary>
        public ShapePosition? HitTest(CadPoint p, Func<ShapePosition, bool>? filter = null)
        {
            var sheet = DocumentViewModel.CurrentSheet;
            if (sheet == null || !DocumentHelper.IsHitTestable(sheet))
            {
                return null;
            }
            // One hit-test context is made once and reused. PrepareHitTest's saved state is
            // restored in finally, even when a shape throws.
            var d = mHitTestContext ??= DrawContext.CreateHitTestDC();
            d.VariableManager = DocumentViewModel.Document.VariableManager;
            var saved = d.PrepareHitTest(p, TranslateScale);
            try
            {
                ShapePosition? result = null;
                // Returning false from the callback stops the layer walk at the first hit; true
                // goes on to the next layer.
                DocumentViewModel.EnumLayer(DocumentViewModel.GetHitTestFlag(), (layer, _) =>
                {
                    if (!DocumentHelper.IsHitTestable(layer))
                    {
                        return true;
                    }
                    d.Sheet = sheet;
                    d.Layer = layer;
                    var shapes = sheet.GetShapes(layer);
                    // The last shape is drawn on top, so it is tried first.
                    for (int i = shapes.Count - 1; i >= 0; i--)
                    {
                        var sp = new ShapePosition(shapes[i], layer);
                        if (filter != null && !filter(sp))
                        {
                            continue;
                        }
                        if (shapes[i].HitTest(d, p))
                        {
                            result = sp;
                            return false;
                        }
                    }
                    return true;
                });
                return result;
            }
            finally
            {
                d.EndHitTest(saved);
            }
        }
        #endregion

        #region コマンド
        /// <summary>
        /// コマンドを実行する。checkOnlyなら実行できるかどうかだけを返す。
        /// The current tool, the document, the snap settings and the parts panel are asked in turn;
        /// what none of them handles is one of the controller's own edit and view commands.
        /// </summary>
        public bool OnCommand(string cmd, bool checkOnly)
        {
            if (string.IsNullOrEmpty(cmd))
            {
                return false;
            }
            try
            {
                bool handled = OnCommandSub(cmd, checkOnly);
                // Status and redraw only for commands that were handled and actually run.
                if (handled && !checkOnly)
                {
                    UpdateStatusMessage();
                    InvalidateView(false);
                }
                return handled;
            }
            catch (Exception e)
            {
                // Errors during a check are silent, and the command shows as unavailable.
                if (!checkOnly)
                {
                    UIManager?.ShowErrorMessage(e);
                }
                return false;
            }
        }

        private bool OnCommandSub(string cmd, bool checkOnly)
        {
            // ツール選択
            if (cmd.StartsWith(DrawTool.ToolSelectCommandPrefix, StringComparison.Ordinal))
            {
                var tool = ToolManager.GetInstance().GetTool(cmd.Substring(DrawTool.ToolSelectCommandPrefix.Length));
                if (tool == null)
                {
                    return false;
                }
                if (!checkOnly)
                {
                    CurrentTool = tool;
                }
                return true;
            }

            // A running point assist is cancelled before the tool's own work.
            if (cmd == DrawTool.CancelCommand && (MidPointer.IsEnable || Length2Pointer.IsEnable))
            {
                return ViewModelBase.OnCommand(cmd, checkOnly, mCommands);
            }
            // The current tool is asked before the table, so it can take common commands such as
            // cancel for itself.
            if (mCurrentTool.OnCommand(cmd, checkOnly))
            {
                return true;
            }
            if (ViewModelBase.OnCommand(cmd, checkOnly, mCommands))
            {
                return true;
            }
            if (DocumentViewModel.OnCommand(cmd, checkOnly))
            {
                return true;
            }
            if (SnapViewModel.OnCommand(cmd, checkOnly))
            {
                return true;
            }
            return PartsViewModel.OnCommand(cmd, checkOnly);
        }

        private Dictionary<string, (Func<bool>, Action)> CreateCommandTable()
        {
            // The predicates read the state each time a command is checked.
            bool IsReady() => DocumentViewModel.IsDocumentReady;
            // Cut, copy and delete need the select tool with a selection.
            bool HasSelection() => IsReady() && mCurrentTool is SelectTool st && st.IsSelected;
            bool CanPaste() => IsReady() && CopyPasteManager.CanPaste();

            return new Dictionary<string, (Func<bool>, Action)>
            {
                // 編集
                ["EditUndo"] = (() => IsReady() && DocumentViewModel.UndoManager.IsUndoable(), Undo),
                ["EditRedo"] = (() => IsReady() && DocumentViewModel.UndoManager.IsRedoable(), Redo),
                ["EditCut"] = (HasSelection, () => { CopySelection(); DeleteSelection(); }),
                ["EditCopy"] = (HasSelection, CopySelection),
                ["EditCopyAsMetafile"] = (HasSelection, CopySelectionAsMetafile),
                ["EditPaste"] = (CanPaste, () => CopyPasteManager.Paste(this, false)),
                ["EditPasteSelectedLayer"] = (CanPaste, () => CopyPasteManager.Paste(this, true)),
                ["EditPasteSpecial"] = (CanPaste, () => CopyPasteManager.PasteSpecial(this, false)),
                ["EditCopyPasteSettings"] = (IsReady, () => CopyPasteManager.OpenSettings(this)),
                ["EditDelete"] = (HasSelection, DeleteSelection),
                ["EditSelectAll"] = (IsReady, SelectAll),
                ["EditInsertImage"] = (IsReady, InsertImage),
                [DrawTool.CancelCommand] = (() => MidPointer.IsEnable || Length2Pointer.IsEnable || mToolBeforeOneShot != null, CancelAssist),
                ["EditMidPoint"] = (() => IsReady() && !MidPointer.IsEnable, () => MidPointer.SetBasisPoint(CrossCursor.CurrentPoint)),
                ["Edit2PointsDistance"] = (IsReady, () => Length2Pointer.SetBasisPoint(CrossCursor.CurrentPoint, Length2Pointer.ValueType.Distance)),
                ["Edit2PointsAngle"] = (IsReady, () => Length2Pointer.SetBasisPoint(CrossCursor.CurrentPoint, Length2Pointer.ValueType.Angle)),
                ["EditFocusToInputPanel"] = (() => true, () => UIManager.FocusOnOptionControl()),

                // 表示
                ["ViewZoomIn"] = (IsReady, () => UIManager.Zoom(1.25f, true)),
                ["ViewZoomOut"] = (IsReady, () => UIManager.Zoom(0.8f, true)),
                ["ViewZoomFit"] = (IsReady, FitToPaper),
                ["ViewZoomObject"] = (IsReady, ZoomObject),
                ["ViewScrollUp"] = (IsReady, () => UIManager.Scroll(ScrollDirection.Up)),
                ["ViewScrollDown"] = (IsReady, () => UIManager.Scroll(ScrollDirection.Down)),
                ["ViewScrollLeft"] = (IsReady, () => UIManager.Scroll(ScrollDirection.Left)),
                ["ViewScrollRight"] = (IsReady, () => UIManager.Scroll(ScrollDirection.Right)),
                ["ViewScrollPageUp"] = (IsReady, () => UIManager.Scroll(ScrollDirection.PageUp)),
                ["ViewScrollPageDown"] = (IsReady, () => UIManager.Scroll(ScrollDirection.PageDown)),
                ["ViewScrollPageLeft"] = (IsReady, () => UIManager.Scroll(ScrollDirection.PageLeft)),
                ["ViewScrollPageRight"] = (IsReady, () => UIManager.Scroll(ScrollDirection.PageRight)),
                ["ViewBlackBackground"] = (() => true, () => IsBlackBackgroundON = !IsBlackBackgroundON),
                ["ViewCoordinateValues"] = (() => true, () => IsShowCoordinateValue = !IsShowCoordinateValue),
                ["ViewFullScreenCrossCursor"] = (() => true, () => IsFullScreenCrossCursor = !IsFullScreenCrossCursor),
                ["ViewPrintArea"] = (() => true, () => IsPrintAreaON = !IsPrintAreaON),
                ["ViewOptions"] = (() => true, OpenSettings),

                // ツール
                ["ToolShortcut"] = (() => true, OpenShortcutSettings),
            };
        }

        private void Undo()
        {
            // The tool's current step is reset before the document changes under it and restarted
            // after.
            mCurrentTool.ResetProcess(true);
            DocumentViewModel.UndoManager.Undo(this);
            mCurrentTool.Restart();
            InvalidateView(true);
        }

        private void Redo()
        {
            mCurrentTool.ResetProcess(true);
            DocumentViewModel.UndoManager.Redo(this);
            mCurrentTool.Restart();
            InvalidateView(true);
        }

        /// <summary>
        /// 中点指定、2点計測、一時ツールの取り消し
        /// </summary>
        private void CancelAssist()
        {
            // One Cancel ends one thing: the measure first, then the midpoint, then the one-shot
            // tool.
            if (Length2Pointer.IsEnable)
            {
                Length2Pointer.Cancel(this);
            }
            else if (MidPointer.IsEnable)
            {
                MidPointer.Cancel(this);
            }
            else if (mToolBeforeOneShot != null)
            {
                FinishOneShotTool();
            }
        }

        /// <summary>
        /// 選択図形をクリップボードにコピーする
        /// </summary>
        private void CopySelection()
        {
            if (mCurrentTool is not SelectTool st)
            {
                return;
            }
            var map = st.GetSelectedShapeMap();
            CopyPasteManager.Copy(this, map, GetBounds(map));
        }

        /// <summary>
        /// 選択図形を拡張メタファイルとしてクリップボードにコピーする
        /// </summary>
        private void CopySelectionAsMetafile()
        {
            if (mCurrentTool is not SelectTool st)
            {
                return;
            }
            var map = st.GetSelectedShapeMap();
            // EmfPlusDual holds EMF+ records together with plain EMF records for programs that
            // read only EMF.
            using var mf = st.CreateMetaFile(map, GetBounds(map), EmfType.EmfPlusDual);
            MetafileClipboard.SetEnhMetafile(mf);
        }

        private void DeleteSelection()
        {
            if (mCurrentTool is SelectTool st)
            {
                st.DeleteSelected();
            }
        }

        private void SelectAll()
        {
            // SelectAll runs on the select tool, so it is made current first.
            var st = ToolManager.GetInstance().GetSelectTool();
            CurrentTool = st;
            st.SelectAll();
        }

        /// <summary>
        /// 画像ファイルを選んで貼り付ける
        /// </summary>
        private void InsertImage()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*",
            };
            if (dlg.ShowDialog(UIManager.GetMainWindow()) != true)
            {
                return;
            }
            // The image is disposed when this method ends, so PasteImage must not keep it.
            using var image = System.Drawing.Image.FromFile(dlg.FileName);
            var st = ToolManager.GetInstance().GetSelectTool();
            CurrentTool = st;
            st.PasteImage(image);
        }

        /// <summary>
        /// 設定ダイアログ。OKなら設定に従って表示を作り直す。
        /// </summary>
        private void OpenSettings()
        {
            if (!UIManager.ShowDialog(new UI.Dialog.SettingsDialog { DataContext = this }))
            {
                return;
            }
            // Line type scale, marker size and the like are cached in the shapes.
            UIManager.InvalidateBackground(Settings.Default.UseBackgroundImage);
            DocumentViewModel.InvalidateAllShapes();
            InvalidateProperty();
            UIManager.InvalidateUI();
            InvalidateView(true);
        }

        /// <summary>
        /// ショートカットキーの設定。OKならウィンドウのキー割り当てを作り直す。
        /// </summary>
        private void OpenShortcutSettings()
        {
            if (UIManager.ShowDialog(new UI.Dialog.ShortcutDialog()))
            {
                UIManager.UpdateShortcut(mCurrentTool.ToolID);
            }
        }

        /// <summary>
        /// 図形全体が見えるように拡大する
        /// </summary>
        private void ZoomObject()
        {
            // An empty drawing falls back to fitting the whole paper.
            var area = DocumentViewModel.GetObjectArea(DrawContext.CreateDrawDC(), true, false);
            if (area.IsNull())
            {
                FitToPaper();
                return;
            }
            UIManager.Zoom(area);
        }

        private CadRect GetBounds(Dictionary<CadLayer, List<CadShape>> map)
        {
            CadRect? r = null;
            foreach (var kv in map)
            {
                // Extents are measured with each shape's layer set on the context.
                DrawContext.Layer = kv.Key;
                foreach (var s in kv.Value)
                {
                    var e = s.GetExtentWithExtra(DrawContext);
                    if (r == null)
                    {
                        r = e.Copy();
                    }
                    else
                    {
                        r.Spread(e);
                    }
                }
            }
            // An empty selection gives a default rectangle.
            return r ?? new CadRect();
        }
        #endregion

        /// <summary>
        /// Puts an enhanced metafile on the Windows clipboard (CF_ENHMETAFILE takes a metafile
        /// handle, which ClipboardUtility's byte-based API cannot hand over).
        /// </summary>
        private static class MetafileClipboard
        {
            /// <summary>
            /// Standard clipboard format number for enhanced metafiles.
            /// </summary>
            private const uint CF_ENHMETAFILE = 14;

            [DllImport("user32.dll", SetLastError = true)]
            private static extern bool OpenClipboard(IntPtr hWndNewOwner);

            [DllImport("user32.dll", SetLastError = true)]
            private static extern bool EmptyClipboard();

            [DllImport("user32.dll", SetLastError = true)]
            private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

            [DllImport("user32.dll", SetLastError = true)]
            private static extern bool CloseClipboard();

            public static void SetEnhMetafile(Metafile mf)
            {
                // The handle is detached from the Metafile object; the clipboard owns it once
                // SetClipboardData succeeds.
                var hemf = mf.GetHenhmetafile();
                if (!OpenClipboard(IntPtr.Zero))
                {
                    // No one owns the handle after a failure, so it is freed here.
                    Win32.DeleteEnhMetaFile(hemf);
                    throw new ExternalException("OpenClipboard failed.", Marshal.GetLastWin32Error());
                }
                try
                {
                    // Clearing the clipboard takes ownership and drops other formats, so the
                    // metafile is the only content.
                    EmptyClipboard();
                    if (SetClipboardData(CF_ENHMETAFILE, hemf) == IntPtr.Zero)
                    {
                        Win32.DeleteEnhMetaFile(hemf);
                        throw new ExternalException("SetClipboardData failed.", Marshal.GetLastWin32Error());
                    }
                }
                finally
                {
                    // The clipboard is always closed, so other programs are not locked out after a
                    // failure.
                    CloseClipboard();
                }
            }
        }
    }
}
