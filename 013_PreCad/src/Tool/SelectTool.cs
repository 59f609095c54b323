/*
 * Turns mouse input into selection, moving, copying, reshaping and pasting, driven by the small
 * state machine in mMode. A press records the point, any handle index and any hit shape. The
 * release then either becomes a click pick, or, once the pointer has moved past the drag
 * threshold, a box or line selection, a move or copy, or a handle reshape. Drag and paste previews
 * are rebuilt on every mouse event from clones of the source shapes into ModifyCommands. A release
 * commits them through UpdateShape, whose resulting shapes become the new selection. Command
 * strings toggle SelectingState flags or open a text search panel, and OnDraw paints the rubber
 * band only while Selecting.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Parts;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Tool.Helper;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace PreCad.Tool
{
    /// <summary>
    /// 選択ツール。
    /// A click picks a shape, a drag on empty space picks by box (or by a crossing line), a drag
    /// on a selected shape moves the selection (with Ctrl, copies it), a drag on a handle
    /// reshapes the single selected shape. Pasted shapes float under the cursor until a click
    /// places them.
    /// </summary>
    internal class SelectTool : DrawTool
    {
        /// <summary>
        /// OnMouseEvent dispatches on this value. Moving, Handle, Selecting and Pasting are ended
        /// by an Up or DoubleClick, or reset by cancel or deactivation; Pressed ends on release or
        /// on a move past the threshold.
        /// </summary>
        private enum Mode
        {
            None,
            /// <summary>Button pressed, not yet a drag.</summary>
            Pressed,
            /// <summary>Dragging a selection box or line.</summary>
            Selecting,
            /// <summary>Dragging the selection to move or copy it.</summary>
            Moving,
            /// <summary>Dragging a handle of the selected shape.</summary>
            Handle,
            /// <summary>Pasted shapes follow the cursor.</summary>
            Pasting,
        }

        /// <summary>
        /// One pasted shape and where it goes: a layer, or a layer name created when missing.
        /// </summary>
        private sealed class PasteItem
        {
            /// <summary>
            /// The source shape, which is never offset itself; each preview works on a clone.
            /// </summary>
            public CadShape Shape { get; }
            /// <summary>
            /// Null makes UpdatePastePreview fall back to LayerName.
            /// </summary>
            public CadLayer? Layer { get; }
            /// <summary>
            /// Empty whenever the item targets the current layer, since every caller then passes
            /// "".
            /// </summary>
            public string LayerName { get; }

            public PasteItem(CadShape shape, CadLayer? layer, string layerName)
            {
                Shape = shape;
                Layer = layer;
                LayerName = layerName;
            }
        }

        /// <summary>
        /// A press and release closer than this (screen pixels) is a click.
        /// </summary>
        private const double DragThreshold = 3.0;

        /// <summary>
        /// Only the default branch of OnMouseEvent reacts to a Down, so a new press is ignored
        /// while a drag or paste is in progress.
        /// </summary>
        private Mode mMode = Mode.None;
        /// <summary>
        /// Paper coordinates of the last Down, updated in place with Set; it is the reference for
        /// the drag threshold, the move offset and the anchor point, and copies are taken before it
        /// is stored in a HitShape.
        /// </summary>
        private readonly CadPoint mPressPoint = new();
        /// <summary>
        /// Null when the press landed on a handle or on nothing selectable.
        /// </summary>
        private ShapePosition? mPressHit;
        /// <summary>
        /// -1 when the press did not land on a handle.
        /// </summary>
        private int mPressHandle = -1;
        private readonly List<PasteItem> mPasteItems = new();
        /// <summary>
        /// The point of the pasted shapes that is kept under the cursor.
        /// </summary>
        private readonly CadPoint mPasteBase = new();

        /// <summary>
        /// 選択状態
        /// </summary>
        public SelectingState State { get; } = new();

        public override string StatusMessageSet => Resources.ToolStatusMessageSel_Select;

        /// <summary>
        /// 図形が選択されているか
        /// </summary>
        public bool IsSelected => SelectedShapes.Count > 0;

        #region 有効化
        /// <summary>
        /// The selection is kept when another tool takes over, so a tool can start from it.
        /// </summary>
        public override void Deactivate(DrawController dc)
        {
            OnDeactivating();
            mMode = Mode.None;
            mPasteItems.Clear();
            // Dropping the preview commands discards any uncommitted move, reshape or paste, so
            // none of it reaches the document later.
            ModifyCommands.Clear();
            State.CancelDragging();
            dc.HideAnchorPoint();
            OnDeactivated();
        }

        /// <summary>
        /// Abandons any drag or floating paste, then returns the base handling's result.
        /// </summary>
        protected override bool OnCommandCancel()
        {
            mMode = Mode.None;
            mPasteItems.Clear();
            State.CancelDragging();
            return base.OnCommandCancel();
        }
        #endregion

        #region マウス
        /// <summary>
        /// p is in paper coordinates, as the threshold test converts screen pixels to paper before
        /// comparing.
        /// </summary>
        internal override void OnMouseEvent(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            switch (mMode)
            {
                case Mode.Pasting:
                    // The preview is rebuilt on every event, including the release, so the
                    // placement follows the cursor exactly.
                    UpdatePastePreview(p);
                    if (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.DoubleClick)
                    {
                        CommitPaste(p);
                    }
                    return;

                case Mode.Moving:
                    // Built from this same event, so CommitPreview on release uses the release
                    // point and the Ctrl state held at that moment.
                    UpdateMovePreview(p, key);
                    if (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.DoubleClick)
                    {
                        CommitPreview();
                    }
                    return;

                case Mode.Handle:
                    UpdateHandlePreview(p, key);
                    if (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.DoubleClick)
                    {
                        CommitPreview();
                    }
                    return;

                case Mode.Selecting:
                    // The end point is updated before EndSelecting so SelectByDrag reads the final
                    // box.
                    State.SetEndPoint(p);
                    if (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.DoubleClick)
                    {
                        State.EndSelecting(p);
                        // Cleared before selecting so OnDraw stops drawing the rubber band.
                        mMode = Mode.None;
                        SelectByDrag(key);
                    }
                    return;

                case Mode.Pressed:
                    if (buttonAction == ButtonAction.Move)
                    {
                        // For example, if 3 screen pixels equal 0.75 paper units, a movement of
                        // 0.5 keeps the press a click, while 1.0 starts a drag.
                        if ((p - mPressPoint).Hypot() > DrawController.ScreenToPaper(DragThreshold))
                        {
                            StartDrag(p, key);
                        }
                    }
                    else if (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.DoubleClick)
                    {
                        // A release within the threshold is treated as a click at the release
                        // point.
                        mMode = Mode.None;
                        State.Click(p);
                        SelectByClick(p, key);
                    }
                    return;

                default:
                    if (buttonAction == ButtonAction.Down)
                    {
                        mPressPoint.Set(p);
                        // A handle takes precedence over the shape under it: when one is hit, the
                        // shape hit test is skipped so the press cannot start a move.
                        mPressHandle = HitTestHandle(p);
                        mPressHit = mPressHandle >= 0 ? null : DrawController.HitTest(p, IsSelectableShape);
                        mMode = Mode.Pressed;
                    }
                    // A double click's second press has no release; its first click already
                    // picked, so it is not picked (toggled) again.
                    return;
            }
        }

        /// <summary>
        /// A drag from a handle reshapes, from a shape moves it, from empty space draws a box.
        /// </summary>
        private void StartDrag(CadPoint p, ModifierKey key)
        {
            // A handle press with other than one selected shape leaves mPressHit null, so it falls
            // through to box selection.
            if (mPressHandle >= 0 && SelectedShapes.Count == 1)
            {
                mMode = Mode.Handle;
                // The anchor marks where the drag started; CommitPreview hides it again.
                DrawController.SetAnchorPoint(mPressPoint);
                UpdateHandlePreview(p, key);
                return;
            }
            if (mPressHit != null)
            {
                // Dragging an unselected shape selects it first, so it moves on its own.
                if (!IsSelectedShape(mPressHit.Shape))
                {
                    SelectedShapes.Clear();
                    SelectedShapes.Add(new HitShape(mPressHit, mPressPoint.Copy()));
                }
                mMode = Mode.Moving;
                DrawController.SetAnchorPoint(mPressPoint);
                UpdateMovePreview(p, key);
                return;
            }
            // Nothing was under the press, so a selection box or line starts at the press point.
            mMode = Mode.Selecting;
            State.StartSelecting(mPressPoint);
            State.SetEndPoint(p);
        }

        /// <summary>
        /// Every pick path (click, drag, select all) filters candidates through this editability
        /// check.
        /// </summary>
        private bool IsSelectableShape(ShapePosition sp)
        {
            return DrawController.DocumentViewModel.IsEditable(sp);
        }

        private bool IsSelectedShape(CadShape shape)
        {
            return SelectedShapes.FindIndex(x => x.Shape == shape) >= 0;
        }

        /// <summary>
        /// クリックによる選択
        /// </summary>
        private void SelectByClick(CadPoint p, ModifierKey key)
        {
            // Shift or individual mode keeps the existing selection and adds to it.
            var additive = key.HasFlag(ModifierKey.Shift) || State.IsIndividualModeEnable;
            var hit = DrawController.HitTest(p, IsSelectableShape);
            if (hit == null)
            {
                // A miss clears the selection only when that option is on; otherwise the click
                // changes nothing.
                if (State.IsMissSelectAllClear)
                {
                    SelectedShapes.Clear();
                }
                return;
            }

            var targets = new List<ShapePosition> { hit };
            if (State.IsConnectedLineModeEnable)
            {
                targets.AddRange(DrawController.DocumentViewModel.CaptureConnectedShape(DrawController.DrawContext, hit, s => IsSelectableShape(new ShapePosition(s, hit.Layer))));
            }

            // Clicking an already selected shape never clears the others, even without Shift; it
            // either removes the hit and its connected shapes or does nothing.
            if (IsSelectedShape(hit.Shape))
            {
                // A selected shape is taken out again when toggling is on.
                if (State.IsToggleIndividual)
                {
                    foreach (var t in targets)
                    {
                        SelectedShapes.RemoveAll(x => x.Shape == t.Shape);
                    }
                }
                return;
            }

            if (!additive)
            {
                SelectedShapes.Clear();
            }
            foreach (var t in targets)
            {
                // The targets can include shapes already selected, or the hit shape twice, so each
                // is checked before adding.
                if (!IsSelectedShape(t.Shape))
                {
                    // Each entry keeps its own copy of the click point.
                    SelectedShapes.Add(new HitShape(t, p.Copy()));
                }
            }
        }

        /// <summary>
        /// 矩形(または線分)による選択
        /// </summary>
        private void SelectByDrag(ModifierKey key)
        {
            var captured = new List<ShapePosition>();
            // Line mode takes shapes crossed by the dragged segment; otherwise the box captures by
            // whole or part inclusion, depending on IsRectPartSelecting.
            if (State.IsLineIntersectionModeEnable)
            {
                DrawController.DocumentViewModel.CaptureShape(DrawController.DrawContext, captured,
                    State.SelectingStartPoint, State.SelectingEndPoint, s => true);
            }
            else
            {
                captured = DrawController.CaptureShapesByRectangle(State.GetSelectingRect(), !State.IsRectPartSelecting, null);
            }
            // Both capture paths are filtered here, so locked or non-editable shapes are never
            // picked.
            captured.RemoveAll(x => !IsSelectableShape(x));

            var additive = key.HasFlag(ModifierKey.Shift) || State.IsIndividualModeEnable;
            if (!additive)
            {
                SelectedShapes.Clear();
            }
            // Without additive mode the selection was just cleared, so the toggle-off branch only
            // matters when adding.
            foreach (var sp in captured)
            {
                if (IsSelectedShape(sp.Shape))
                {
                    if (State.IsToggleMultiple)
                    {
                        SelectedShapes.RemoveAll(x => x.Shape == sp.Shape);
                    }
                }
                else
                {
                    // Drag-picked shapes record the drag end point as their hit point.
                    SelectedShapes.Add(new HitShape(sp, State.SelectingEndPoint.Copy()));
                }
            }
        }
        #endregion

        #region 移動・ハンドル
        /// <summary>
        /// The selection offset by the drag; with Ctrl the copies are new shapes and the originals
        /// stay.
        /// </summary>
        private void UpdateMovePreview(CadPoint p, ModifierKey key)
        {
            // The offset is always taken from the press point and applied to fresh clones, so
            // offsets never accumulate; for example, a press at (10,10) and cursor at (13,14) give
            // dp (3,4).
            var dp = p - mPressPoint;
            var copy = key.HasFlag(ModifierKey.Ctrl);
            ModifyCommands.Clear();
            foreach (var hs in SelectedShapes)
            {
                var c = hs.Shape.Clone();
                c.Offset(dp);
                // Ctrl is read on each event, so pressing or releasing it mid-drag switches
                // between new copies and modified originals.
                ModifyCommands.Add(copy ? new NewShapeCommand(c, hs.Hit.Layer) : new ModifyShapeCommand(hs.Hit, c));
            }
        }

        private void UpdateHandlePreview(CadPoint p, ModifierKey key)
        {
            ModifyCommands.Clear();
            // The commands are cleared first, so without a single selection the preview is empty
            // and CommitPreview commits nothing.
            if (SelectedShapes.Count != 1)
            {
                return;
            }
            var target = SelectedShapes[0];
            var c = target.Shape.Clone();
            // Shift is passed through to SetHandle as a modifier, and the clone is invalidated
            // after the change.
            c.SetHandle(mPressHandle, p, DrawController.DrawContext, key.HasFlag(ModifierKey.Shift), false);
            c.Invalidate();
            ModifyCommands.Add(new ModifyShapeCommand(target.Hit, c));
        }

        /// <summary>
        /// Commits the moved, copied or reshaped shapes and selects them.
        /// </summary>
        private void CommitPreview()
        {
            // The mode and anchor are reset even when there is nothing to commit.
            mMode = Mode.None;
            DrawController.HideAnchorPoint();
            if (ModifyCommands.Count == 0)
            {
                return;
            }
            var selected = new List<HitShape>();
            // UpdateShape applies the commands and fills the list, which then replaces the
            // selection; after a Ctrl copy, the copies rather than the originals end up selected.
            UpdateShape(selected);
            SelectedShapes.Clear();
            SelectedShapes.AddRange(selected);
        }

        protected override int NumHandle()
        {
            // No handles are offered while moving or pasting, so none are drawn at the old
            // position; a null controller also yields none.
            if (SelectedShapes.Count != 1 || mMode == Mode.Moving || mMode == Mode.Pasting || DrawController == null)
            {
                return 0;
            }
            return SelectedShapes[0].Shape.NumHandle(false);
        }

        protected override HandlePoint? GetHandle(int i)
        {
            if (SelectedShapes.Count != 1 || DrawController == null)
            {
                return null;
            }
            var d = DrawController.DrawContext;
            // The shared draw context is pointed at the shape's layer before the handle position
            // is computed.
            d.Layer = SelectedShapes[0].Hit.Layer;
            return new HandlePoint(SelectedShapes[0].Shape.GetHandle(i, d, false), HandleType.Rect);
        }
        #endregion

        #region 選択図形の操作
        /// <summary>
        /// 編集できる図形をすべて選択する
        /// </summary>
        public void SelectAll()
        {
            SelectedShapes.Clear();
            // Shapes are captured unfiltered and then reduced to the editable ones; with no click
            // involved, each gets a default point.
            foreach (var sp in DrawController.CaptureAllShapes(s => true))
            {
                if (IsSelectableShape(sp))
                {
                    SelectedShapes.Add(new HitShape(sp, new CadPoint()));
                }
            }
            DrawController.InvalidateView(false);
        }

        /// <summary>
        /// 選択図形を削除する(1回のアンドゥ単位)
        /// </summary>
        public void DeleteSelected()
        {
            if (SelectedShapes.Count == 0)
            {
                return;
            }
            ModifyCommands.Clear();
            foreach (var hs in SelectedShapes)
            {
                ModifyCommands.Add(new RemoveShapeCommand(hs.Hit));
            }
            // The selection is emptied before the removal is applied, so it holds no removed
            // shapes.
            SelectedShapes.Clear();
            UpdateShape();
        }

        /// <summary>
        /// 選択図形をレイヤーごとにまとめる(レイヤーの並び順)
        /// </summary>
        public Dictionary<CadLayer, List<CadShape>> GetSelectedShapeMap()
        {
            var map = new Dictionary<CadLayer, List<CadShape>>();
            var layers = DrawController.DocumentViewModel.Layers;
            if (layers == null)
            {
                return map;
            }
            // Iterating the document's layers gives the map layer order; a selected shape whose
            // layer is not in Layers is left out.
            foreach (var layer in layers)
            {
                var shapes = SelectedShapes.Where(x => x.Hit.Layer == layer).Select(x => x.Shape).ToList();
                if (shapes.Count > 0)
                {
                    map[layer] = shapes;
                }
            }
            return map;
        }

        /// <summary>
        /// 作図属性の変更を選択図形にも適用する
        /// </summary>
        protected override void OnSetShapeAttribute(int id, object attrValue)
        {
            // Skipped during a drag or paste because ModifyCommands then holds the preview, which
            // this method would overwrite.
            if (SelectedShapes.Count == 0 || mMode != Mode.None)
            {
                return;
            }
            ModifyCommands.Clear();
            var unchanged = new List<HitShape>();
            foreach (var hs in SelectedShapes)
            {
                var c = hs.Shape.Clone();
                // Shapes without that attribute give null and are left alone.
                if (c.SetAttribute(id, attrValue) != null)
                {
                    c.Invalidate();
                    ModifyCommands.Add(new ModifyShapeCommand(hs.Hit, c));
                }
                else
                {
                    unchanged.Add(hs);
                }
            }
            if (ModifyCommands.Count == 0)
            {
                return;
            }
            var changed = new List<HitShape>();
            // Only the changed shapes go through UpdateShape; the unchanged entries are kept as
            // they were.
            UpdateShape(changed);
            // The changed shapes are new objects, so the selection is rebuilt from them.
            SelectedShapes.Clear();
            SelectedShapes.AddRange(unchanged);
            SelectedShapes.AddRange(changed);
        }
        #endregion

        #region 貼り付け
        /// <summary>
        /// コピー文字列(DrawTool.CreateCopyString)の図形を貼り付ける。
        /// Without toSelectedLayer each shape goes back to the layer of its name, which is created
        /// when missing; with it every shape goes to the current layer.
        /// </summary>
        public void PasteFromeCopyString(string copyString, bool toSelectedLayer)
        {
            var items = new List<PasteItem>();
            var ctx = new SerializeContext();
            // Each layer tag sets this value for the shapes that follow it, because the shape
            // callback reads it at the moment each shape is read.
            var layerName = "";
            var isPreCadShapes = false;
            using (var sr = new StringReader(copyString))
            {
                var r = new ParSerializeReader(sr);
                r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                {
                    ["filetype"] = x => isPreCadShapes = x.ReadString() == CopyFileType,
                    ["shapes"] = x => x.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                    {
                        ["layer"] = y => layerName = y.ReadString(),
                    }, (y, tag) => ctx.Read(y, tag, shape => items.Add(CreatePasteItem(shape, layerName, toSelectedLayer)))),
                });
            }
            // The filetype is checked only after the whole string is read; a missing or different
            // type throws FormatException and BeginPaste is never reached, so nothing is pasted.
            if (!isPreCadShapes)
            {
                throw new FormatException("Clipboard data is not PreCad shapes.");
            }
            BeginPaste(items, null);
        }

        private PasteItem CreatePasteItem(CadShape shape, string layerName, bool toSelectedLayer)
        {
            var vm = DrawController.DocumentViewModel;
            // An empty layer name sends the shape to the current layer just like toSelectedLayer
            // does.
            if (toSelectedLayer || string.IsNullOrEmpty(layerName))
            {
                return new PasteItem(shape, vm.CurrentLayer, "");
            }
            // The name is kept next to whatever GetLayer returned, so the preview can fall back to
            // it when that is null.
            return new PasteItem(shape, vm.GetLayer(layerName), layerName);
        }

        /// <summary>
        /// 図形を現在のレイヤーに貼り付ける
        /// </summary>
        public void PasteShapes(CadShapeArray shapes)
        {
            var layer = DrawController.DocumentViewModel.CurrentLayer;
            BeginPaste(shapes.Select(s => new PasteItem(s, layer, "")).ToList(), null);
        }

        /// <summary>
        /// 画像を画像図形として貼り付ける(画像の解像度で用紙上の大きさを決める)
        /// </summary>
        public void PasteImage(Image image)
        {
            using var ms = new MemoryStream();
            // The image is stored as PNG bytes inside the shape.
            image.Save(ms, ImageFormat.Png);
            // Images without a resolution are taken as 96 dpi, the screen default.
            var dpiX = image.HorizontalResolution > 0 ? image.HorizontalResolution : 96f;
            var dpiY = image.VerticalResolution > 0 ? image.VerticalResolution : 96f;
            var shape = new ImageShape
            {
                Bytes = ms.ToArray(),
                Width = image.Width / dpiX * 25.4,
                Height = image.Height / dpiY * 25.4,
            };
            var layer = DrawController.DocumentViewModel.CurrentLayer;
            BeginPaste(new List<PasteItem> { new PasteItem(shape, layer, "") }, null);
        }

        /// <summary>
        /// 部品を1つのグループ図形として貼り付ける。enableScaleなら図面の縮尺に合わせて大きさを変える。
        /// </summary>
        public void PasteParts(CadParts parts, bool enableScale)
        {
            // Without a current sheet the scale is 1.0.
            var sheetScale = DrawController.DocumentViewModel.CurrentSheet?.GetScale() ?? 1.0;
            // enableScale takes the sheet's scale; otherwise the parts keep their own Scale.
            var group = parts.CreateGroupShape(enableScale ? sheetScale : parts.Scale);
            var layer = DrawController.DocumentViewModel.CurrentLayer;
            // The parts' origin becomes the point held under the cursor.
            BeginPaste(new List<PasteItem> { new PasteItem(group, layer, "") }, parts.Origin);
        }

        /// <summary>
        /// The shapes float with their base point (the given one, or the centre of their extent)
        /// under the cursor until the next click places them.
        /// </summary>
        private void BeginPaste(List<PasteItem> items, CadPoint? basePoint)
        {
            // Any earlier drag, preview, paste and selection is dropped first, so an empty item
            // list leaves the tool idle with nothing selected.
            mMode = Mode.None;
            ModifyCommands.Clear();
            mPasteItems.Clear();
            SelectedShapes.Clear();
            if (items.Count == 0)
            {
                return;
            }
            mPasteItems.AddRange(items);
            if (basePoint != null)
            {
                mPasteBase.Set(basePoint);
            }
            else
            {
                var d = DrawController.DrawContext;
                CadRect? r = null;
                // The extents are grown by Spread; for example, (0,0)-(10,10) and (20,0)-(30,10)
                // give a base point of (15,5). r is non-null here because items is not empty.
                foreach (var item in items)
                {
                    var e = item.Shape.GetExtentWithExtra(d);
                    if (r == null)
                    {
                        r = e.Copy();
                    }
                    else
                    {
                        r.Spread(e);
                    }
                }
                mPasteBase.Set(r!.Center());
            }
            mMode = Mode.Pasting;
            // The preview is shown at once at the current cursor, before the mouse moves.
            UpdatePastePreview(DrawController.CrossCursor.CurrentPoint);
            DrawController.InvalidateView(false);
        }

        private void UpdatePastePreview(CadPoint p)
        {
            ModifyCommands.Clear();
            // Each call offsets fresh clones by cursor minus base, so the base point sits under
            // the cursor.
            var dp = p - mPasteBase;
            foreach (var item in mPasteItems)
            {
                var c = item.Shape.Clone();
                c.Offset(dp);
                if (item.Layer != null)
                {
                    ModifyCommands.Add(new NewShapeCommand(c, item.Layer));
                }
                else
                {
                    // This command carries only the layer name for items whose layer was not
                    // resolved.
                    ModifyCommands.Add(new NewShapeLayerNameCommand(c, item.LayerName));
                }
            }
        }

        private void CommitPaste(CadPoint p)
        {
            // The preview is rebuilt at the click point so the shapes land exactly there.
            UpdatePastePreview(p);
            mMode = Mode.None;
            mPasteItems.Clear();
            var selected = new List<HitShape>();
            // The placed shapes returned by UpdateShape become the selection.
            UpdateShape(selected);
            SelectedShapes.Clear();
            SelectedShapes.AddRange(selected);
        }
        #endregion

        #region コマンド
        /// <summary>
        /// Select-mode commands each toggle one flag of SelectingState.SelectMode.
        /// </summary>
        private static readonly Dictionary<string, Helper.SelectType> sModeCommands = new()
        {
            ["Select::ConnectedLine"] = Helper.SelectType.ConnectedLineMode,
            ["Select::Rect"] = Helper.SelectType.RectMode,
            ["Select::RectWhole"] = Helper.SelectType.RectWholeMode,
            ["Select::RectPart"] = Helper.SelectType.RectPartMode,
            ["Select::LineIntersection"] = Helper.SelectType.LineIntersectionMode,
            ["Select::MissSelectAllClear"] = Helper.SelectType.MissSelectAllClearOption,
            ["Select::Toggle"] = Helper.SelectType.ToggleOption,
        };

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);
            menus.Add(new ContextCommandMenuItem("EditCut", Resources.Menu_Edit_Cut, Resources.ToolTip_EditCut));
            menus.Add(new ContextCommandMenuItem("EditCopy", Resources.Menu_Edit_Copy, Resources.ToolTip_EditCopy));
            menus.Add(new ContextCommandMenuItem("EditPaste", Resources.Menu_Edit_Paste, Resources.ToolTip_EditPaste));
            menus.Add(new ContextCommandMenuItem("EditDelete", Resources.Menu_Edit_Delete, Resources.ToolTip_EditDelete));
            // Only connected-line mode gets a checkable entry here; its check state is read from
            // State when the menu is shown.
            menus.Add(new ContextCheckableMenuItem("Select::ConnectedLine", Resources.Menu_Select_ConnectedLinesSelectMode,
                () => State.IsConnectedLineModeEnable, Resources.ToolTip_ConnectedLinesSelectMode, true));
            menus.Add(new ContextCommandMenuItem(FindReplaceCommand, Resources.Menu_Select_FindReplace, Resources.ToolTip_SelectSearchReplace));
        }

        private const string FindReplaceCommand = "Select::FindReplace";

        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            // With checkOnly the command only reports that it is handled; nothing is toggled.
            if (sModeCommands.TryGetValue(cmd, out var flag))
            {
                if (!checkOnly)
                {
                    State.SelectMode ^= flag;
                }
                return true;
            }
            if (cmd == FindReplaceCommand)
            {
                if (!checkOnly)
                {
                    // The panel takes the option panel, which the select tool has to itself.
                    DrawController.ClearOptionItems();
                    DrawController.AddOptionItem(new UI.ToolControl.OptionItemControl("TextSearch", new UI.ToolControl.TextSearchPanel(DrawController), true));
                }
                return true;
            }
            return base.OnCommand(cmd, checkOnly);
        }
        #endregion

        #region 描画
        /// <summary>
        /// The base drawing always runs; the rubber band is added only while Selecting.
        /// </summary>
        public override void OnDraw(Graphics g)
        {
            base.OnDraw(g);
            if (mMode != Mode.Selecting)
            {
                return;
            }
            // A zero-width pen draws one pixel wide at any zoom.
            using var pen = new Pen(Color.Magenta, 0) { DashStyle = DashStyle.Dash };
            var p0 = DrawContext.PaperToCanvas(State.SelectingStartPoint);
            var p1 = DrawContext.PaperToCanvas(State.SelectingEndPoint);
            if (State.IsLineIntersectionModeEnable)
            {
                // Line intersection mode shows the dragged segment instead of a box.
                g.DrawLine(pen, p0, p1);
                return;
            }
            // A part-inclusion box is drawn dashed, a whole-inclusion box solid.
            pen.DashStyle = State.IsRectPartSelecting ? DashStyle.Dash : DashStyle.Solid;
            // Min and Abs normalise the box so dragging up or left still gives a positive size;
            // for example, corners (50,40) and (20,10) draw at (20,10) with size 30 by 30.
            g.DrawRectangle(pen, Math.Min(p0.X, p1.X), Math.Min(p0.Y, p1.Y), Math.Abs(p1.X - p0.X), Math.Abs(p1.Y - p0.Y));
        }
        #endregion
    }
}
