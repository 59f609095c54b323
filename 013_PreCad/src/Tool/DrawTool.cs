using CadMath2D;
using PreCad.Document;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool.Helper;
using PreCad.UI.PropertyEditor;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PreCad.Tool
{
    /// <summary>
    /// 作図ツールの基底クラス。
    /// DrawController hands every mouse event of the editor to the current tool in paper
    /// coordinates. A tool either picks shapes (IsSelectMode) or takes points (SetPoint); the
    /// shapes it builds wait in ModifyCommands as a preview until UpdateShape commits them to the
    /// document as one undo step.
    /// </summary>
    internal abstract class DrawTool
    {
        /// <summary>
        /// 作図確定コマンド
        /// </summary>
        public const string OkCommand = "EditOk";

        /// <summary>
        /// 作図取り消しコマンド
        /// </summary>
        public const string CancelCommand = "EditCancel";

        /// <summary>
        /// Prefix of the command that makes a tool current; the tool's ID follows it.
        /// </summary>
        public const string ToolSelectCommandPrefix = "Tool::";

        /// <summary>
        /// Attribute IDs (ShapeAttribute) of the parts of a line-like shape.
        /// </summary>
        public static class ShapeAttributeTags
        {
            public const int LineWidth = ShapeAttribute.ATTR_LINE_STYLE;
            public const int Flatness = ShapeAttribute.ATTR_FILL_STYLE;
            public const int LeftArrow = ShapeAttribute.ATTR_STARTARROW_STYLE;
            public const int RightArrow = ShapeAttribute.ATTR_ENDARROW_STYLE;
        }

        /// <summary>
        /// 作図属性。全ツールで共有する。
        /// </summary>
        private static readonly ToolAttributeManager sToolAttributes = new();

        /// <summary>
        /// Handle size in screen pixels (half the side of the square).
        /// </summary>
        private const double HandleRadius = 4.0;

        /// <summary>
        /// A button press and release closer than this (screen pixels) is a click, not a drag.
        /// </summary>
        private const double DragThreshold = 3.0;

        private int mProcessCount;
        private bool mIsSelectMode;
        private bool mIsProcessReset;
        private bool mIsTracking;
        private bool mHasTrackRect;
        private readonly CadPoint mTrackStart = new();
        private readonly CadPoint mTrackEnd = new();

        #region static
        /// <summary>
        /// ツールを選択するコマンドを取得する
        /// </summary>
        public static string GetToolSelectCommand(string toolID)
        {
            return ToolSelectCommandPrefix + toolID;
        }

        /// <summary>
        /// 作図属性を設定フォルダーから読み込む
        /// </summary>
        public static void LoadAttribute()
        {
            sToolAttributes.ReadShapeStyles();
        }

        /// <summary>
        /// 作図属性を設定フォルダーに保存する
        /// </summary>
        public static void SaveAttribute()
        {
            sToolAttributes.WriteShapeStyles();
        }
        #endregion

        #region ツール情報
        /// <summary>
        /// ツールID。ツールの保存やショートカットのスコープ名に使われる。空白を含まないこと。
        /// </summary>
        public virtual string ToolID => GetType().Name;

        /// <summary>
        /// このツールを選択するコマンド
        /// </summary>
        public string ToolSelectID => GetToolSelectCommand(ToolID);

        /// <summary>
        /// ツールが有効な間の描画コントローラ。有効化されるまでnull。
        /// </summary>
        public DrawController DrawController { get; private set; }

        /// <summary>
        /// 点入力中のステータスメッセージ
        /// </summary>
        public virtual string StatusMessageSet => "";

        /// <summary>
        /// 図形選択中のステータスメッセージ
        /// </summary>
        public virtual string StatusMessageSelect => "";

        /// <summary>
        /// 現在のステータスメッセージ
        /// </summary>
        public string StatusMessage => IsSelectMode ? StatusMessageSelect : StatusMessageSet;
        #endregion

        #region 状態
        /// <summary>
        /// 操作の段階。ボタンを離すたびに1つ進む。
        /// </summary>
        public int ProcessCount
        {
            get => mProcessCount;
            set
            {
                if (mProcessCount == value)
                {
                    return;
                }
                var old = mProcessCount;
                mProcessCount = value;
                OnProcessCountChanged(old, value);
            }
        }

        /// <summary>
        /// 図形選択モード。trueの間はクリックで図形を選択し、SetPointは呼ばれない。
        /// </summary>
        public bool IsSelectMode
        {
            get => mIsSelectMode;
            set
            {
                if (mIsSelectMode == value)
                {
                    return;
                }
                mIsSelectMode = value;
                mIsTracking = false;
                DrawController?.UpdateStatusMessage();
            }
        }

        /// <summary>
        /// 選択できる図形の種類と選択方法
        /// </summary>
        public SelectType SelectType { get; set; } = SelectType.None;

        /// <summary>
        /// 選択された図形
        /// </summary>
        public List<HitShape> SelectedShapes { get; } = new();

        /// <summary>
        /// 確定待ちの編集。プレビューとして描画され、UpdateShapeでドキュメントに反映される。
        /// </summary>
        public List<ModifyCommand> ModifyCommands { get; } = new();

        /// <summary>
        /// 作図補助の一時図形(描画するだけでドキュメントには入らない)
        /// </summary>
        public CadShape? UIShape { get; set; }

        /// <summary>
        /// UIShapeを反転色の細線で描く
        /// </summary>
        public bool IsUIShapeBone { get; set; }

        /// <summary>
        /// 作図中の図形の点にもスナップする
        /// </summary>
        public bool IsNewShapeSnappable { get; set; }

        /// <summary>
        /// スナップを使う
        /// </summary>
        public bool IsSnapEnable { get; set; } = true;

        /// <summary>
        /// ハンドルを表示する
        /// </summary>
        public bool IsHandleVisible { get; set; } = true;

        /// <summary>
        /// 選択図形の制御線(ベジエの制御点など)を表示する
        /// </summary>
        public bool IsShapeControlLineVisible { get; set; }

        /// <summary>
        /// Shiftキーを押している間の拘束
        /// </summary>
        public ShiftKeyMode ShiftKeyMode { get; set; } = ShiftKeyMode.VH;

        /// <summary>
        /// グリッドの角度(度)
        /// </summary>
        public double GridAngle => DrawController?.SnapViewModel.GridAngle ?? 0.0;

        /// <summary>
        /// 選択ドラッグ中ならtrue
        /// </summary>
        protected bool IsTracking => mIsTracking;
        #endregion

        #region 有効化・無効化
        /// <summary>
        /// ツールを有効にする。オプションパネルを作り直し、OnActivating、OnActivatedの順に呼ぶ。
        /// </summary>
        public virtual void Activate(DrawController dc)
        {
            DrawController = dc;
            mIsSelectMode = false;
            SelectType = SelectType.None;
            UIShape = null;
            ResetProcess(true);
            dc.ClearOptionItems();
            OnActivating();
            OnActivated();
            TakeOverPreselection();
            dc.UpdateStatusMessage();
        }

        /// <summary>
        /// ツールを無効にする。作図途中の内容は破棄される。
        /// </summary>
        public virtual void Deactivate(DrawController dc)
        {
            OnDeactivating();
            ResetProcess(true);
            UIShape = null;
            dc.SupportLine.Visible = false;
            OnDeactivated();
        }

        /// <summary>
        /// オプション項目を登録する時に呼ばれる
        /// </summary>
        protected virtual void OnActivating()
        {
        }

        /// <summary>
        /// 有効化の最後に呼ばれる
        /// </summary>
        public virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivating()
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        /// <summary>
        /// 作図途中の内容を捨てて、有効化直後の状態に戻す。
        /// </summary>
        public void Restart()
        {
            mIsSelectMode = false;
            SelectType = SelectType.None;
            UIShape = null;
            ResetProcess(true);
            if (DrawController == null)
            {
                return;
            }
            DrawController.SupportLine.Visible = false;
            OnActivated();
            DrawController.UpdateStatusMessage();
            DrawController.InvalidateView(false);
        }

        /// <summary>
        /// 定期的(約0.6秒ごと)に呼ばれる
        /// </summary>
        public virtual void OnPeriodicUpdate()
        {
        }

        /// <summary>
        /// ドキュメントやUIの変化の通知
        /// </summary>
        public virtual void OnNotifyChanged(NotifyMessage message, NotifyArgs args)
        {
        }

        /// <summary>
        /// With the Preselect bit, the shapes already selected with the select tool become this
        /// tool's selection.
        /// </summary>
        private void TakeOverPreselection()
        {
            if (!SelectType.HasFlag(SelectType.Preselect) || !IsSelectMode)
            {
                return;
            }
            var selectTool = ToolManager.GetInstance().GetSelectTool();
            if (selectTool == null || selectTool == this)
            {
                return;
            }
            foreach (var hs in selectTool.SelectedShapes)
            {
                if (IsShapeSelectableByTool(hs.Hit))
                {
                    SelectedShapes.Add(hs);
                }
            }
            if (SelectedShapes.Count > 0)
            {
                OnShapeSelected(SelectedShapes[^1].P);
            }
        }
        #endregion

        #region 入力
        /// <summary>
        /// 点入力。
        /// a is None while the pointer moves with no button, Down/Move/Up for press, drag and
        /// release, DoubleClick for a double click. Returning true means the operation is
        /// complete; on Up or DoubleClick the pending ModifyCommands are then committed.
        /// </summary>
        public virtual bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            return false;
        }

        /// <summary>
        /// 選択可能な図形か
        /// </summary>
        public virtual bool IsShapeSelectable(CadShape shape)
        {
            return true;
        }

        /// <summary>
        /// 図形が選択された後に呼ばれる。trueを返すとそれ以上の処理は行わない。
        /// </summary>
        protected virtual bool OnShapeSelected(CadPoint p)
        {
            return false;
        }

        /// <summary>
        /// 選択の前に呼ばれる。trueを返すと既定の選択処理を行わない。
        /// </summary>
        protected virtual bool OnPreSelectShape(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            return false;
        }

        /// <summary>
        /// クリックで1図形が選ばれた時に呼ばれる。trueを返すと既定の追加処理を行わない。
        /// </summary>
        protected virtual bool OnSelectSingleShape(ShapePosition shapePosition, CadPoint p)
        {
            return false;
        }

        /// <summary>
        /// 矩形で複数図形が選ばれた時に呼ばれる。trueを返すと既定の追加処理を行わない。
        /// </summary>
        protected virtual bool OnSelectMultipleShapes(List<ShapePosition> captured)
        {
            return false;
        }

        /// <summary>
        /// クリックした図形が選択できなかった時に呼ばれる
        /// </summary>
        protected virtual void OnShapeNotSelectable(CadShape shape)
        {
        }

        /// <summary>
        /// ProcessCountが変化した時に呼ばれる
        /// </summary>
        public virtual void OnProcessCountChanged(int oldValue, int newValue)
        {
        }

        /// <summary>
        /// 右ボタンを離した時。trueを返すとコンテキストメニューを開かない。
        /// </summary>
        internal virtual bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            return false;
        }

        /// <summary>
        /// Entry for every left-button and move event from DrawController.
        /// </summary>
        internal virtual void OnMouseEvent(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            if (IsSelectMode)
            {
                OnSelectEvent(p, buttonAction, key);
                return;
            }

            mIsProcessReset = false;
            var finished = SetPoint(p, buttonAction, key);
            if (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.DoubleClick)
            {
                if (finished)
                {
                    UpdateShape();
                    ResetProcess(false);
                }
                else if (!mIsProcessReset)
                {
                    // The press placed one more point, so the operation moves on a step. A tool
                    // that reset itself during SetPoint starts over instead. The point becomes
                    // the anchor (Shift and the ortho/tangent snaps measure from it) unless the
                    // tool moves it in OnProcessCountChanged.
                    DrawController.SetAnchorPoint(p);
                    ProcessCount++;
                }
            }
        }

        /// <summary>
        /// 選択モードでのマウス処理。ボタンを離した時に、クリックなら1図形、ドラッグなら矩形で選択する。
        /// A double click's second press (DoubleClick, no release follows) is ignored: the first
        /// click has already picked, and picking again would take the shape out.
        /// </summary>
        private void OnSelectEvent(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            if (OnPreSelectShape(p, buttonAction, key))
            {
                return;
            }
            switch (buttonAction)
            {
                case ButtonAction.Down:
                    mTrackStart.Set(p);
                    mTrackEnd.Set(p);
                    mIsTracking = true;
                    mHasTrackRect = false;
                    break;
                case ButtonAction.Move:
                    if (mIsTracking)
                    {
                        mTrackEnd.Set(p);
                    }
                    break;
                case ButtonAction.Up:
                    if (!mIsTracking)
                    {
                        mTrackStart.Set(p);
                    }
                    mTrackEnd.Set(p);
                    mIsTracking = false;
                    // The box of a drag stays readable (GetTrackingRectangle) until the next
                    // press, so OnShapeSelected can tell a box from a click and use its line.
                    mHasTrackRect = (mTrackEnd - mTrackStart).Hypot() > DrawController.ScreenToPaper(DragThreshold);
                    if (mHasTrackRect)
                    {
                        SelectByRectangle(new CadRect(mTrackStart, mTrackEnd), p);
                    }
                    else
                    {
                        SelectByPoint(p);
                    }
                    DrawController.UpdateStatusMessage();
                    break;
            }
        }

        private void SelectByPoint(CadPoint p)
        {
            var hit = DrawController.HitTest(p, IsShapeSelectableByTool);
            if (hit == null)
            {
                // A shape is there but the tool refuses it: the tool may say why.
                var other = DrawController.HitTest(p, sp => DrawController.DocumentViewModel.IsEditable(sp));
                if (other != null)
                {
                    OnShapeNotSelectable(other.Shape);
                }
                return;
            }
            if (OnSelectSingleShape(hit, p))
            {
                return;
            }
            // Picking an already selected shape again takes it out of the selection.
            var index = SelectedShapes.FindIndex(x => x.Shape == hit.Shape);
            if (index >= 0)
            {
                SelectedShapes.RemoveAt(index);
                return;
            }
            SelectedShapes.Add(new HitShape(hit, p.Copy()));
            OnShapeSelected(p);
        }

        private void SelectByRectangle(CadRect r, CadPoint p)
        {
            // Dragging left to right takes only shapes wholly inside, right to left every shape
            // the box touches; Entire and Enclosed force the whole-inside rule, ShapesInRect offers
            // every shape the box touches and leaves the choice to the tool's IsShapeSelectable
            // (005 StretchTool: a handle inside the box).
            bool whole = !SelectType.HasFlag(SelectType.ShapesInRect)
                && ((SelectType & (SelectType.Entire | SelectType.Enclosed)) != 0 || mTrackStart.X <= mTrackEnd.X);
            var captured = new List<ShapePosition>();
            foreach (var sp in DrawController.CaptureShapesByRectangle(r, whole, null))
            {
                if (IsShapeSelectableByTool(sp))
                {
                    captured.Add(sp);
                }
            }
            if (OnSelectMultipleShapes(captured))
            {
                return;
            }
            var added = false;
            foreach (var sp in captured)
            {
                if (SelectedShapes.FindIndex(x => x.Shape == sp.Shape) < 0)
                {
                    SelectedShapes.Add(new HitShape(sp, p.Copy()));
                    added = true;
                }
            }
            if (added)
            {
                OnShapeSelected(p);
            }
        }

        /// <summary>
        /// The tool's own test, the SelectType filter and the layer's editability together.
        /// </summary>
        protected bool IsShapeSelectableByTool(ShapePosition sp)
        {
            if (!DrawController.DocumentViewModel.IsEditable(sp))
            {
                return false;
            }
            if (SelectType.HasFlag(SelectType.CurrentLayer) && sp.Layer != DrawController.DocumentViewModel.CurrentLayer)
            {
                return false;
            }
            if (!IsSelectTypeMatched(sp.Shape))
            {
                return false;
            }
            return IsShapeSelectable(sp.Shape);
        }

        /// <summary>
        /// Kind bits of SelectType: none set lets every shape through.
        /// </summary>
        private bool IsSelectTypeMatched(CadShape s)
        {
            var kinds = SelectType & SelectType.Shape;
            if (kinds == SelectType.None)
            {
                return true;
            }
            if (!SelectType.HasFlag(SelectType.Constructing) && s.GetAttribute(ShapeAttribute.ATTR_LINE_STYLE) is LineStyle ls && ls.IsConstruction)
            {
                return false;
            }
            return s switch
            {
                // An arc is a kind of circle (ArcShape is a CircleShape): it passes under either.
                ArcShape => kinds.HasFlag(SelectType.Arc) || kinds.HasFlag(SelectType.Circle),
                CircleShape => kinds.HasFlag(SelectType.Circle),
                LineShape => kinds.HasFlag(SelectType.Line),
                PolylineShape => kinds.HasFlag(SelectType.Polyline),
                BezierShape or SplineShape => kinds.HasFlag(SelectType.Bezier),
                GroupShape => kinds.HasFlag(SelectType.Group),
                FormShapeBase => kinds.HasFlag(SelectType.Note),
                ITextShape => kinds.HasFlag(SelectType.Text),
                PathShape => kinds.HasFlag(SelectType.Hatching),
                _ => kinds.HasFlag(SelectType.IntElement),
            };
        }
        #endregion

        #region コマンド
        /// <summary>
        /// コンテキストメニューの項目を追加する。ツールが有効になる前にも呼ばれる(ショートカット登録)。
        /// </summary>
        public virtual void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
        }

        /// <summary>
        /// コマンドの実行。checkOnlyなら実行可能かどうかだけを返す。
        /// </summary>
        internal virtual bool OnCommand(string cmd, bool checkOnly)
        {
            if (cmd == CancelCommand)
            {
                if (!IsCommandCancelable())
                {
                    return false;
                }
                if (!checkOnly)
                {
                    OnCommandCancel();
                    DrawController?.InvalidateView(false);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 取り消しできる作業があるか
        /// </summary>
        protected virtual bool IsCommandCancelable()
        {
            return ProcessCount > 0 || ModifyCommands.Count > 0 || SelectedShapes.Count > 0 || UIShape != null || mIsTracking;
        }

        /// <summary>
        /// 取り消し。
        /// While points are fixed the operation goes back one step (the last fixed point follows
        /// the cursor again); at the first step the pending work is dropped and the tool starts
        /// over.
        /// </summary>
        protected virtual bool OnCommandCancel()
        {
            if (ProcessCount > 0 && !IsSelectMode)
            {
                ProcessCount--;
                if (ProcessCount == 0)
                {
                    DrawController?.HideAnchorPoint();
                }
                return true;
            }
            Restart();
            return true;
        }

        /// <summary>
        /// 作図確定のメニュー項目
        /// </summary>
        public ContextCommandMenuItem CreateOkCommandMenuItem()
        {
            return new ContextCommandMenuItem(OkCommand, Properties.Resources.Menu_Edit_Finish, Properties.Resources.ToolTip_FinishTool, null, true);
        }

        public ContextMenuAction CreateOkCommandAction(Func<bool>? isEnable, Action? action)
        {
            return new ContextMenuAction(OkCommand, isEnable, action);
        }

        public ContextMenuAction CreateCancelCommandAction(Func<bool>? isEnable, Action? action)
        {
            return new ContextMenuAction(CancelCommand, isEnable, action);
        }
        #endregion

        #region 作図
        /// <summary>
        /// 作図中の図形(ModifyCommands[0]の図形)を得る。
        /// With create and no pending command, a new T is made, passed to init and registered as a
        /// NewShapeCommand. Returns null when there is none (or it is of another type).
        /// </summary>
        public T? GetNewShape<T>(bool create = false, Action<T>? init = null) where T : CadShape, new()
        {
            if (ModifyCommands.Count > 0)
            {
                return ModifyCommands[0].GetNewShape() as T;
            }
            if (!create)
            {
                return null;
            }
            var shape = new T();
            init?.Invoke(shape);
            ModifyCommands.Add(new NewShapeCommand(shape));
            return shape;
        }

        /// <summary>
        /// 確定待ちの編集をドキュメントに反映する(1回のアンドゥ単位)
        /// </summary>
        public void UpdateShape()
        {
            UpdateShape(null);
        }

        /// <summary>
        /// Commits ModifyCommands; with a list, the shapes they produce are added to it.
        /// </summary>
        protected void UpdateShape(List<HitShape>? selectedShapes)
        {
            if (ModifyCommands.Count == 0 || DrawController == null)
            {
                ModifyCommands.Clear();
                return;
            }
            var vm = DrawController.DocumentViewModel;
            vm.UndoEdit();
            try
            {
                foreach (var c in ModifyCommands)
                {
                    c.DoUpdate(DrawController, selectedShapes);
                }
            }
            finally
            {
                vm.UndoUpdate();
                ModifyCommands.Clear();
                DrawController.InvalidateView(true);
            }
        }

        /// <summary>
        /// 作図を最初の段階に戻す。確定待ちの編集は破棄される。
        /// </summary>
        public void ResetProcess(bool clearSelection = true)
        {
            ModifyCommands.Clear();
            if (clearSelection)
            {
                SelectedShapes.Clear();
            }
            mIsTracking = false;
            mHasTrackRect = false;
            mIsProcessReset = true;
            ProcessCount = 0;
            if (DrawController != null)
            {
                DrawController.HideAnchorPoint();
                DrawController.SupportLine.Visible = false;
            }
        }

        /// <summary>
        /// 作図属性を図形に適用する
        /// </summary>
        public void ApplyAttributes(CadShape shape, params int[] ids)
        {
            foreach (var id in ids)
            {
                var value = GetShapeAttribute(id);
                if (value != null)
                {
                    shape.SetAttribute(id, value);
                }
            }
        }

        /// <summary>
        /// 作図属性を得る。未知のIDならnull。
        /// </summary>
        public object? GetShapeAttribute(int id)
        {
            try
            {
                return sToolAttributes.GetToolAttribute(id);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public float GetShapeAttributeFloat(int id)
        {
            return Convert.ToSingle(GetShapeAttribute(id) ?? 0.0f);
        }

        /// <summary>
        /// 作図属性を変更する
        /// </summary>
        public void SetShapeAttribute(int id, object attrValue)
        {
            sToolAttributes.SetToolAttribute(id, attrValue);
            OnSetShapeAttribute(id, attrValue);
            OnNotifyChanged(NotifyMessage.ShapeAttribute, new ShapeAttributeNotifyArgs(id, attrValue));
            // The toolbars show the current attributes.
            DrawController?.OnShapeAttributeChanged();
        }

        /// <summary>
        /// 作図属性が変更された時に呼ばれる
        /// </summary>
        protected virtual void OnSetShapeAttribute(int id, object attrValue)
        {
        }

        /// <summary>
        /// 寸法オプションを寸法図形に適用する
        /// </summary>
        public void ApplyDimensionShapeOptions(DimensionShapeBase shape, UI.ToolControl.DimensionShapeOptions options)
        {
            options.ApplyOptions(DrawController, this, shape);
        }

        /// <summary>
        /// 線分の長さ・角度の拘束。
        /// The angle (degrees) is measured from the grid angle; with only an angle, p1 is projected
        /// onto the line through p0 at that angle; with only a length, p1 moves along p0-p1.
        /// </summary>
        public CadPoint GetRestrictedPointByLineLengthAngle(CadPoint p0, CadPoint p1, double length, bool isLength, double angle, bool isAngle)
        {
            var v = p1 - p0;
            if (isAngle)
            {
                var rad = CadMath.DegToRad(angle + GridAngle);
                var u = new CadPoint(Math.Cos(rad), Math.Sin(rad));
                if (isLength)
                {
                    return p0 + u * length;
                }
                return p0 + u * CadPoint.Dot(v, u);
            }
            if (isLength)
            {
                if (v.IsZero())
                {
                    // No direction yet: the grid's X axis is used.
                    var rad = CadMath.DegToRad(GridAngle);
                    v = new CadPoint(Math.Cos(rad), Math.Sin(rad));
                }
                return p0 + v.UnitPoint() * length;
            }
            return p1.Copy();
        }

        /// <summary>
        /// IToolPluginHost name of GetRestrictedPointByLineLengthAngle.
        /// </summary>
        public CadPoint GetRestrictedPoint(CadPoint p0, CadPoint p1, double length, bool isLength, double angle, bool isAngle)
        {
            return GetRestrictedPointByLineLengthAngle(p0, p1, length, isLength, angle, isAngle);
        }

        /// <summary>
        /// 選択ドラッグの矩形(始点と終点のまま、並べ替えない)。
        /// During a drag and after it until the next press; empty after a plain click.
        /// </summary>
        public CadRect GetTrackingRectangle()
        {
            if (!mIsTracking && !mHasTrackRect)
            {
                return new CadRect();
            }
            // Edges in drag order: the fence line of ToolHelper.CreateIntersectionLine runs from
            // the start to the end, and the callers that need it sorted call Sort.
            return new CadRect(mTrackStart.X, mTrackStart.Y, mTrackEnd.X, mTrackEnd.Y);
        }

        /// <summary>
        /// 作図属性のスタイル設定ダイアログを開く
        /// </summary>
        public void OpenStyleSettingDialog(int styleId)
        {
            if (DrawController == null)
            {
                return;
            }
            if (GetShapeAttribute(styleId) is not ShapeStyle style)
            {
                return;
            }
            if (DrawController.UIManager.ShowShapeStyleSettingDialog(style))
            {
                SetShapeAttribute(styleId, style);
                DrawController.InvalidateView(false);
            }
        }
        #endregion

        #region ハンドル
        /// <summary>
        /// ハンドルの数
        /// </summary>
        protected virtual int NumHandle()
        {
            return 0;
        }

        /// <summary>
        /// ハンドルの位置と形
        /// </summary>
        protected virtual HandlePoint? GetHandle(int i)
        {
            return null;
        }

        /// <summary>
        /// 点にあるハンドルの番号。なければ-1。
        /// </summary>
        public int HitTestHandle(CadPoint p)
        {
            if (DrawController == null || !IsHandleVisible)
            {
                return -1;
            }
            var r = DrawController.ScreenToPaper(HandleRadius + 1);
            for (int i = NumHandle() - 1; i >= 0; i--)
            {
                var h = GetHandle(i);
                if (h != null && Math.Abs(h.P.X - p.X) <= r && Math.Abs(h.P.Y - p.Y) <= r)
                {
                    return i;
                }
            }
            return -1;
        }

        private void DrawHandles(Graphics g)
        {
            var n = NumHandle();
            if (n == 0)
            {
                return;
            }
            var r = (float)DrawController.ScreenToPaper(HandleRadius);
            using var pen = new Pen(Color.Magenta, 0);
            using var brush = new SolidBrush(Color.White);
            for (int i = 0; i < n; i++)
            {
                var h = GetHandle(i);
                if (h == null)
                {
                    continue;
                }
                var c = DrawContext.PaperToCanvas(h.P);
                if (h.HandleType == HandleType.Circle)
                {
                    g.FillEllipse(brush, c.X - r, c.Y - r, r * 2, r * 2);
                    g.DrawEllipse(pen, c.X - r, c.Y - r, r * 2, r * 2);
                }
                else
                {
                    g.FillRectangle(brush, c.X - r, c.Y - r, r * 2, r * 2);
                    g.DrawRectangle(pen, c.X - r, c.Y - r, r * 2, r * 2);
                }
            }
        }
        #endregion

        #region 描画
        /// <summary>
        /// 編集画面への描画(選択図形、作図中の図形、補助図形、ハンドル、選択矩形)
        /// </summary>
        public virtual void OnDraw(Graphics g)
        {
            if (DrawController == null)
            {
                return;
            }
            var d = DrawController.DrawContext;
            var mode = d.Mode;
            var layer = d.Layer;
            var controlLine = d.DrawShapeControlLine;
            try
            {
                // 選択図形は反転色で重ねて描く
                d.Mode = DrawContext.DrawMode.Bone;
                d.DrawShapeControlLine = IsShapeControlLineVisible;
                foreach (var hs in SelectedShapes)
                {
                    d.Layer = hs.Hit.Layer;
                    hs.Shape.OnDraw(g, d);
                }

                // 作図中の図形
                d.Mode = DrawContext.DrawMode.Normal;
                d.Layer = DrawController.DocumentViewModel.CurrentLayer;
                foreach (var c in ModifyCommands)
                {
                    c.OnDraw(g, d);
                }

                if (UIShape != null)
                {
                    d.Mode = IsUIShapeBone ? DrawContext.DrawMode.Bone : DrawContext.DrawMode.Normal;
                    UIShape.OnDraw(g, d);
                }
            }
            finally
            {
                d.Mode = mode;
                d.Layer = layer;
                d.DrawShapeControlLine = controlLine;
            }

            if (IsHandleVisible)
            {
                DrawHandles(g);
            }

            if (mIsTracking)
            {
                var r = new CadRect(mTrackStart, mTrackEnd);
                r.Sort();
                var rc = DrawContext.PaperToCanvas(r);
                using var pen = new Pen(Color.Magenta, 0) { DashStyle = DashStyle.Dash };
                g.DrawRectangle(pen, rc.X, rc.Y, rc.Width, rc.Height);
            }
        }
        #endregion

        #region コピー用データ
        /// <summary>
        /// 図形をクリップボード用の文字列にする(SelectTool.PasteFromeCopyStringで読む)
        /// </summary>
        public string CreateCopyString(Dictionary<CadLayer, List<CadShape>> layerShapesMap)
        {
            using var sw = new StringWriter();
            var w = new ParSerializeWriter(sw);
            var ctx = new SerializeContext();
            w.WriteString("filetype", CopyFileType);
            w.Ln();
            w.WriteBody("shapes", pw =>
            {
                foreach (var kv in layerShapesMap)
                {
                    if (kv.Value.Count == 0)
                    {
                        continue;
                    }
                    pw.Ln();
                    pw.WriteString("layer", kv.Key.Name);
                    pw.Ln();
                    pw.WriteList(kv.Value, (_, s) => s.Write(pw, ctx));
                }
            }, true, true);
            return sw.ToString();
        }

        /// <summary>
        /// Value of filetype() in the copy string.
        /// </summary>
        protected const string CopyFileType = "precad_shapes";

        /// <summary>
        /// 図形をメタファイルにする(boundsは用紙座標の出力範囲、1単位=1mm)
        /// </summary>
        public Metafile CreateMetaFile(Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds, EmfType emfType)
        {
            var r = bounds.Copy();
            r.Sort();
            using var refBitmap = new Bitmap(1, 1);
            using var refGraphics = Graphics.FromImage(refBitmap);
            var hdc = refGraphics.GetHdc();
            Metafile mf;
            try
            {
                mf = new Metafile(hdc, new RectangleF(0, 0, (float)r.Width(), (float)r.Height()), MetafileFrameUnit.Millimeter, emfType);
            }
            finally
            {
                refGraphics.ReleaseHdc(hdc);
            }
            using (var g = Graphics.FromImage(mf))
            {
                g.PageUnit = GraphicsUnit.Millimeter;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Paper Y grows upward and canvas Y downward, so the top edge goes to 0.
                g.TranslateTransform(-(float)r.Left, (float)r.Top);
                var d = DrawContext.CreateBitmapDC(r);
                d.TranslateScale = (float)(g.DpiX / 25.4);
                DrawShapes(g, d, layerShapesMap);
            }
            return mf;
        }

        /// <summary>
        /// 図形をビットマップにする(boundsは用紙座標の出力範囲)
        /// </summary>
        public Bitmap CreateBitmap(Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds, Color bgColor, bool useAlpha, int dpi, bool smoothing)
        {
            var r = bounds.Copy();
            r.Sort();
            var scale = dpi / 25.4;
            var width = Math.Max(1, (int)Math.Ceiling(r.Width() * scale));
            var height = Math.Max(1, (int)Math.Ceiling(r.Height() * scale));
            var bmp = new Bitmap(width, height, useAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            bmp.SetResolution(dpi, dpi);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(useAlpha ? Color.Transparent : bgColor);
                g.SmoothingMode = smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None;
                g.TextRenderingHint = smoothing ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SystemDefault;
                g.ScaleTransform((float)scale, (float)scale);
                g.TranslateTransform(-(float)r.Left, (float)r.Top);
                var d = DrawContext.CreateBitmapDC(r);
                d.TranslateScale = (float)scale;
                DrawShapes(g, d, layerShapesMap);
            }
            return bmp;
        }

        private void DrawShapes(Graphics g, DrawContext d, Dictionary<CadLayer, List<CadShape>> layerShapesMap)
        {
            d.Sheet = DrawController?.DocumentViewModel.CurrentSheet;
            // Text variables are resolved as in printing.
            d.VariableManager = CadDocument.GetInstance().VariableManager;
            d.IsEnablePrintString = true;
            foreach (var kv in layerShapesMap)
            {
                d.Layer = kv.Key;
                foreach (var s in kv.Value)
                {
                    s.OnDraw(g, d);
                }
            }
        }
        #endregion
    }
}
