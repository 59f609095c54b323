using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Setting;
using PreCad.Shape;
using PreCad.UI.PropertyEditor;
using PreCad.UI.ToolControl;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

namespace PreCad.Tool
{
    /// <summary>
    /// ツールプラグインを動かすツール。
    /// It is the tool the editor sees and the host the plug-in sees: editor events are forwarded
    /// to the IToolPlugin, and the plug-in works on the document through IToolPluginHost.
    /// </summary>
    internal class PluginTool : DrawTool, IToolPluginHost
    {
        private readonly IToolPlugin mPlugin;
        private readonly PluginDllInfo mPluginDllInfo;
        private string mStatusMessageSet = "";
        private string mStatusMessageSelect = "";
        private bool mIsDialogOpened;
        private bool mIsStepMoved;

        public PluginTool(IToolPlugin plugin, PluginDllInfo pluginDllInfo)
        {
            mPlugin = plugin;
            mPluginDllInfo = pluginDllInfo;
        }

        public IToolPlugin Plugin => mPlugin;

        /// <summary>
        /// プラグインの名前がツールID
        /// </summary>
        public override string ToolID => mPlugin.Name;

        public override string StatusMessageSet => mStatusMessageSet;

        public override string StatusMessageSelect => mStatusMessageSelect;

        /// <summary>
        /// The controller of the active tool; plug-in calls need the tool to be active.
        /// </summary>
        private DrawController Controller => DrawController ?? throw new InvalidOperationException($"{nameof(PluginTool)}: {mPlugin.Name} is not active.");

        #region イベントの転送
        protected override void OnActivating()
        {
            mStatusMessageSet = "";
            mStatusMessageSelect = "";
            mPlugin.OnActivating();
        }

        public override void OnActivated()
        {
            mPlugin.OnActivated();
        }

        protected override void OnDeactivating()
        {
            mPlugin.OnDeactivating();
        }

        protected override void OnDeactivated()
        {
            mPlugin.OnDeactivated();
        }

        public override void OnPeriodicUpdate()
        {
            mPlugin.OnPeriodicUpdate();
        }

        public override void OnNotifyChanged(NotifyMessage message, NotifyArgs args)
        {
            if (message == NotifyMessage.CurtrrentLayer)
            {
                mPlugin.OnCurrentLayerChanged();
            }
            mPlugin.OnNotifyChanged(message, args);
        }

        protected override void OnSetShapeAttribute(int id, object attrValue)
        {
            mPlugin.OnSetShapeAttribute(id, attrValue);
        }

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            return mPlugin.OnSetPoint(p, buttonAction, key);
        }

        public override bool IsShapeSelectable(CadShape shape)
        {
            return mPlugin.IsShapeSelectable(shape);
        }

        protected override void OnShapeNotSelectable(CadShape shape)
        {
            var message = mPlugin.GetCouldNotSelectMessage(shape);
            if (!string.IsNullOrEmpty(message))
            {
                Controller.SetErrorMessage(message);
            }
        }

        protected override bool OnPreSelectShape(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            return mPlugin.OnPreSelectShape(p, buttonAction, key);
        }

        protected override bool OnSelectSingleShape(ShapePosition shapePosition, CadPoint p)
        {
            return mPlugin.OnSelectSingleShape(shapePosition, p);
        }

        protected override bool OnSelectMultipleShapes(List<ShapePosition> captured)
        {
            return mPlugin.OnSelectMultipleShapes(captured);
        }

        protected override bool OnShapeSelected(CadPoint p)
        {
            return mPlugin.OnShapeSelected(p);
        }

        public override void OnProcessCountChanged(int oldValue, int newValue)
        {
            mIsStepMoved = true;
            mPlugin.OnProcessCountChanged(oldValue, newValue);
        }

        /// <summary>
        /// While shapes are being picked the plug-in's OnRButtonUp takes the right button (005's
        /// copy tools end the selection with it). While points are being placed the release is a
        /// point of its own, ButtonAction.RButtonUp: a true result completes the operation like a
        /// completing click. A false one still takes the release when the plug-in finished on it,
        /// committing or dropping all its pending shapes (Bézier, spline, double line, area), or
        /// opened a dialog (multi-line text); otherwise the context menu opens.
        /// </summary>
        internal override bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            if (IsSelectMode)
            {
                return mPlugin.OnRButtonUp(p, key);
            }
            var count = ModifyCommands.Count;
            mIsDialogOpened = false;
            if (!SetPoint(p, ButtonAction.RButtonUp, key))
            {
                return (count > 0 && ModifyCommands.Count == 0) || mIsDialogOpened;
            }
            UpdateShape();
            ResetProcess(false);
            return true;
        }

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);
            mPlugin.GetContextMenuItems(menus);
        }

        /// <summary>
        /// The plug-in's context menu actions come first; each runs only while its test allows.
        /// </summary>
        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            foreach (var action in mPlugin.GetContextMenuActions())
            {
                if (action.Command != cmd)
                {
                    continue;
                }
                if (!(action.IsEnableFunc?.Invoke() ?? true))
                {
                    return false;
                }
                if (!checkOnly)
                {
                    action.DoAction?.Invoke();
                    DrawController?.InvalidateView(false);
                }
                return true;
            }
            return base.OnCommand(cmd, checkOnly);
        }

        protected override bool IsCommandCancelable()
        {
            return mPlugin.IsCancelable || base.IsCommandCancelable();
        }

        /// <summary>
        /// A plug-in with its own cancel (IsCancelable) handles it: when it reports the cancel as
        /// done, the host drops its pending state too, otherwise the tool stays as it is. While
        /// points are placed, other plug-ins get a Cancel point at the cursor (ButtonAction.Cancel).
        /// One that takes it ends its placement there and answers true: it goes back to picking
        /// (ParaLineTool and RotateTool finish their line or turn) or moves its step on (OvalTool
        /// skips to the end over fixed values), and the shape is committed. Any other answer, a
        /// true one included (a tool complete at any point), commits nothing: DrawTool's cancel
        /// steps back or starts over.
        /// </summary>
        protected override bool OnCommandCancel()
        {
            if (mPlugin.IsCancelable)
            {
                if (mPlugin.OnCancel())
                {
                    ResetProcess(true);
                    UIShape = null;
                    Controller.SupportLine.Visible = false;
                }
                return true;
            }
            if (!IsSelectMode)
            {
                mIsStepMoved = false;
                var p = Controller.CrossCursor.CurrentPoint.Copy();
                if (SetPoint(p, ButtonAction.Cancel, ModifierKey.None) && (IsSelectMode || mIsStepMoved))
                {
                    UpdateShape();
                    ResetProcess(false);
                    return true;
                }
            }
            return base.OnCommandCancel();
        }

        protected override int NumHandle()
        {
            return mPlugin.NumHandle();
        }

        protected override HandlePoint? GetHandle(int i)
        {
            return mPlugin.GetHandle(i);
        }
        #endregion

        #region IPluginHost
        public DrawContext DrawContext => Controller.DrawContext;

        public DrawContext GetDrawContext(Sheet sheet, CadLayer layer)
        {
            var d = Controller.DrawContext;
            d.Sheet = sheet;
            d.Layer = layer;
            return d;
        }

        public bool OpenDialog(Window w)
        {
            mIsDialogOpened = true;
            return Controller.UIManager.ShowDialog(w);
        }

        public Window MainWindow => Controller.UIManager.GetMainWindow();

        public string GetModuleSettingFolder()
        {
            return PluginManager.GetPluginSettingFolderName(mPluginDllInfo);
        }

        public ModuleSetting GetModuleSetting()
        {
            return PluginManager.GetModuleSetting(mPluginDllInfo);
        }
        #endregion

        #region IDocumentInfo
        public PaperSize PaperSize => Controller.DocumentViewModel.PaperSize;

        public double PrintScale
        {
            get => Controller.DocumentViewModel.PrintScale;
            set => Controller.DocumentViewModel.PrintScale = value;
        }

        public CadPoint PrintCenter
        {
            get => Controller.DocumentViewModel.PrintCenter;
            set => Controller.DocumentViewModel.PrintCenter = value;
        }

        public CadRect PrintArea => Controller.DocumentViewModel.GetPrintArea();

        public CadRect GetObjectArea(DrawContext drawContext, bool excludeNotVisible, bool excludeNotPrintable)
        {
            return Controller.DocumentViewModel.GetObjectArea(drawContext, excludeNotVisible, excludeNotPrintable);
        }
        #endregion

        #region IImageCreator
        public Bitmap CreateBitmap(CadRect rect, int dpi, Color background, bool blackAndWhite, bool smoothing)
        {
            return Controller.DocumentViewModel.CreateBitmap(rect, dpi, background, blackAndWhite, smoothing);
        }

        public Metafile CreateMetafile(CadRect rect, int dpi, Color background, bool blackAndWhite, EmfType emfType)
        {
            return DocumentHelper.CreateMetafile(Controller.DocumentViewModel.Document, rect, dpi, background, blackAndWhite, emfType);
        }
        #endregion

        #region IToolPluginHost
        /// <summary>
        /// A plug-in that commits its shapes itself (Bézier's finish) starts its next shape from
        /// the first step, as after a completing click.
        /// </summary>
        void IToolPluginHost.UpdateShape()
        {
            UpdateShape();
            ResetProcess(false);
        }

        public CadLayer CurrentLayer => Controller.DocumentViewModel.CurrentLayer
            ?? throw new Exception($"{nameof(PluginTool)}: {nameof(CurrentLayer)}: value is null. Maybe document is not initialized.");

        public Sheet CurrentSheet => Controller.DocumentViewModel.CurrentSheet
            ?? throw new Exception($"{nameof(PluginTool)}: {nameof(CurrentSheet)}: value is null. Maybe document is not initialized.");

        public IReadOnlyList<CadLayer> Layers => Controller.DocumentViewModel.Layers
            ?? throw new Exception($"{nameof(PluginTool)}: {nameof(Layers)}: value is null. Maybe document is not initialized.");

        public List<ShapePosition> CaptureAllShapes(Func<CadShape, bool> filter)
        {
            return Controller.CaptureAllShapes(filter);
        }

        public List<ShapePosition> CaptureShapesByRectangle(CadRect r, bool whole, Func<CadShape, bool> filter)
        {
            return Controller.CaptureShapesByRectangle(r, whole, filter);
        }

        public EnumLayerOrder GetHitTestOrder()
        {
            return Controller.DocumentViewModel.GetHitTestFlag();
        }

        public bool EnumLayer(EnumLayerOrder order, Func<CadLayer, bool, bool> f)
        {
            return Controller.DocumentViewModel.EnumLayer(order, f);
        }

        /// <summary>
        /// 現在の図面の、レイヤーの図形
        /// </summary>
        public IReadOnlyList<CadShape> GetShapes(CadLayer layer)
        {
            var sheet = CurrentSheet;
            return sheet.GetShapes(layer);
        }

        public bool IsNewLayerNameValid(string name)
        {
            return Controller.DocumentViewModel.IsNewLayerNameValid(name);
        }

        public double DocToPaper(double x, bool enableUnit = true) => Controller.DocToPaper(x, enableUnit);

        public CadPoint DocToPaper(CadPoint p, bool enableUnit = true) => Controller.DocToPaper(p, enableUnit);

        public double DocToPaper(OptionItemDouble item, bool enableUnit = true) => Controller.DocToPaper(item, enableUnit);

        public double PaperToDoc(double x, bool enableUnit = true) => Controller.PaperToDoc(x, enableUnit);

        public CadPoint PaperToDoc(CadPoint p, bool enableUnit = true) => Controller.PaperToDoc(p, enableUnit);

        public void AddOptionItem(OptionItem item, string title = "", int width = 80, string toolTip = "")
        {
            Controller.AddOptionItem(item, title, width, toolTip);
        }

        public void AddShapeOptions(ShapeOptions options)
        {
            Controller.AddShapeOptions(options);
        }

        /// <summary>
        /// タグが一致するオプションパネルのコントロール
        /// </summary>
        public System.Windows.Controls.Control? GetOptionItemControl(string tag)
        {
            foreach (var child in Controller.UIManager.OptionControl.Parts_OptionPanel.Children)
            {
                if (child is System.Windows.Controls.Control c && c.Tag is string s && s == tag)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// ステータスメッセージ(点入力中、図形選択中)を設定する
        /// </summary>
        public void SetStatusMessage(string setMessage, string selectMessage = "")
        {
            mStatusMessageSet = setMessage ?? "";
            mStatusMessageSelect = selectMessage ?? "";
            DrawController?.UpdateStatusMessage();
        }

        /// <summary>
        /// 一定時間(ミリ秒)だけステータスバーにメッセージを出す
        /// </summary>
        public void SetStatusMessage(string message, int duration)
        {
            Controller.SetTemporaryMessage(message, duration);
        }

        public void SetErrorMessage(string message)
        {
            Controller.SetErrorMessage(message);
        }

        public void ShowErrorDialog(Exception e)
        {
            Controller.UIManager.ShowErrorMessage(e);
        }

        public void ShowToast(string message)
        {
            Controller.UIManager.ShowToast(message);
        }

        public void InvalidateView(bool full = true)
        {
            Controller.InvalidateView(full);
        }

        public void SetAnchorPoint(CadPoint p)
        {
            Controller.SetAnchorPoint(p);
        }

        public void HideAnchorPoint()
        {
            Controller.HideAnchorPoint();
        }

        public void SetSupportLine(CadPoint p0, CadPoint p1)
        {
            Controller.SupportLine.SetLine(p0, p1, true);
        }

        public void HideSupportLine()
        {
            Controller.SupportLine.Visible = false;
        }

        /// <summary>
        /// 図形のプロパティを編集するダイアログを開く。OKならtrue。
        /// </summary>
        public bool OpenShapePropertyDialog(CadShape shape)
        {
            mIsDialogOpened = true;
            return Controller.UIManager.ShowShapePropertyDialog(shape);
        }
        #endregion
    }
}
