using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;

namespace PreCad.Tests.Hosts
{
	/// <summary>
	/// The program's own tool host (PluginTool) over CadDocument.GetInstance(), with the members that reach
	/// DrawController answered from the document instead: the current page's current sheet and layer, document
	/// lengths in millimetres at the sheet's scale, and UpdateShape committing ModifyCommands to the page as the
	/// commands' DoUpdate does through the controller. What the plug-in shows the user (toasts, status and error
	/// messages) is kept in Messages. Mouse input goes through Click/Move/RightClick/Pick, which follow
	/// DrawTool.OnMouseEvent and its select-mode branch. Tests using it belong to the "Document" collection.
	/// </summary>
	internal class ToolHost : PluginTool, IToolPluginHost
	{
		private readonly DrawContext mDrawContext = DrawContext.CreateDrawDC();

		public ToolHost(IToolPlugin plugin) : base(plugin, FileExchangeHost.CreateDllInfo(plugin))
		{
			plugin.Initialize(this);
		}

		protected static CadDocument Document => CadDocument.GetInstance();

		private static PageManager Pages => Document.PageManager;

		/// <summary>
		/// Everything the plug-in showed: toasts, error messages, error dialogs and status messages, in order.
		/// </summary>
		public List<string> Messages { get; } = new();

		public CadPoint? AnchorPoint { get; private set; }

		#region Mouse
		/// <summary>
		/// A move with no button (hover), as DrawController.OnMouseMove hands it to the tool.
		/// </summary>
		public bool Move(CadPoint p) => SetPoint(p, ButtonAction.None, ModifierKey.None);

		/// <summary>
		/// A left click in point mode, as DrawTool.OnMouseEvent runs it: press and release; a release that
		/// completes the operation commits ModifyCommands, another one counts a step.
		/// </summary>
		public void Click(CadPoint p)
		{
			SetPoint(p, ButtonAction.Down, ModifierKey.None);
			Release(p, ButtonAction.Up);
		}

		/// <summary>
		/// A double click as ShapeEditorControl reports it: a click, then the second press as DoubleClick; the
		/// second release is not reported.
		/// </summary>
		public void DoubleClick(CadPoint p)
		{
			Click(p);
			Release(p, ButtonAction.DoubleClick);
		}

		/// <summary>
		/// A press, a drag through the given points and the release at the last one (DrawController.OnLButtonDown,
		/// OnMouseMove with the button held, OnLButtonUp).
		/// </summary>
		public void Drag(CadPoint from, params CadPoint[] through)
		{
			SetPoint(from, ButtonAction.Down, ModifierKey.None);
			foreach (var p in through)
			{
				SetPoint(p, ButtonAction.Move, ModifierKey.None);
			}
			Release(through.Length > 0 ? through[^1] : from, ButtonAction.Up);
		}

		private void Release(CadPoint p, ButtonAction a)
		{
			mIsProcessReset = false;
			if (SetPoint(p, a, ModifierKey.None))
			{
				UpdateShape();
				ResetProcess(false);
			}
			else if (!mIsProcessReset)
			{
				AnchorPoint = p.Copy();
				ProcessCount++;
			}
		}

		private bool mIsProcessReset;

		/// <summary>
		/// As DrawTool.ResetProcess, noting the reset: a release during which the tool reset itself counts no step.
		/// </summary>
		public new void ResetProcess(bool clearSelection = true)
		{
			mIsProcessReset = true;
			base.ResetProcess(clearSelection);
		}

		/// <summary>
		/// The right button's release (DrawController.OnRButtonUp -> PluginTool.OnRButtonUp): true when the tool
		/// took it (no context menu). While picking, the plug-in's OnRButtonUp; while placing points, a
		/// ButtonAction.RButtonUp point whose true result commits like a completing click, and whose false one
		/// is taken when the plug-in committed or dropped all its pending shapes or opened a dialog.
		/// </summary>
		public bool RightClick(CadPoint p)
		{
			if (IsSelectMode)
			{
				return OnRButtonUp(p, ModifierKey.None);
			}
			var count = ModifyCommands.Count;
			mIsDialogOpened = false;
			if (!SetPoint(p, ButtonAction.RButtonUp, ModifierKey.None))
			{
				return (count > 0 && ModifyCommands.Count == 0) || mIsDialogOpened;
			}
			UpdateShape();
			ResetProcess(false);
			return true;
		}

		/// <summary>
		/// A click on a shape in select mode, as DrawTool.SelectByPoint handles it when the hit test found it.
		/// </summary>
		public void Pick(CadShape shape, CadLayer layer, CadPoint p)
		{
			TrackingRectangle = null;
			var hit = new ShapePosition(shape, layer);
			if (!IsShapeSelectable(shape))
			{
				return;
			}
			if (!OnSelectSingleShape(hit, p))
			{
				var index = SelectedShapes.FindIndex(x => x.Shape == shape);
				if (index >= 0)
				{
					SelectedShapes.RemoveAt(index);
				}
				else
				{
					SelectedShapes.Add(new HitShape(hit, p));
				}
			}
			OnShapeSelected(p);
		}

		/// <summary>
		/// A box dragged in select mode, as DrawTool.SelectByRectangle handles it: the box stays readable through
		/// GetTrackingRectangle (start, end unsorted); the current sheet's shapes wholly inside it (left to right,
		/// or with Entire/Enclosed) or touching it (right to left, or with ShapesInRect) that the tool accepts are
		/// offered to OnSelectMultipleShapes, else added to SelectedShapes, then OnShapeSelected(end).
		/// </summary>
		public void DragBox(CadPoint start, CadPoint end)
		{
			TrackingRectangle = new CadRect(start, end);
			var r = TrackingRectangle.Copy();
			r.Sort();
			bool whole = !SelectType.HasFlag(PreCad.Tool.SelectType.ShapesInRect)
				&& ((SelectType & (PreCad.Tool.SelectType.Entire | PreCad.Tool.SelectType.Enclosed)) != 0 || start.X <= end.X);
			var captured = CaptureShapesByRectangle(r, whole, IsShapeSelectable);
			if (OnSelectMultipleShapes(captured))
			{
				return;
			}
			var added = false;
			foreach (var sp in captured.Where(sp => SelectedShapes.FindIndex(x => x.Shape == sp.Shape) < 0))
			{
				SelectedShapes.Add(new HitShape(sp, end.Copy()));
				added = true;
			}
			if (added)
			{
				OnShapeSelected(end);
			}
		}

		/// <summary>
		/// The last box of DragBox (DrawTool keeps it until the next press); empty after Pick.
		/// </summary>
		public CadRect? TrackingRectangle { get; set; }

		public new CadRect GetTrackingRectangle() => TrackingRectangle?.Copy() ?? new CadRect();

		/// <summary>
		/// The cancel command (EditCancel, Esc) as PluginTool.OnCommandCancel runs it with the cursor at p: a
		/// plug-in with IsCancelable handles it (true from OnCancel drops the pending work); while points are
		/// placed another gets a ButtonAction.Cancel point, and true commits when the plug-in went back to picking
		/// or moved its step. Otherwise DrawTool's cancel: a step back, or at the first step a restart.
		/// </summary>
		public void Cancel(CadPoint p)
		{
			if (Plugin.IsCancelable)
			{
				if (Plugin.OnCancel())
				{
					ResetProcess(true);
					UIShape = null;
				}
				return;
			}
			if (!IsSelectMode)
			{
				mIsStepMoved = false;
				if (SetPoint(p, ButtonAction.Cancel, ModifierKey.None) && (IsSelectMode || mIsStepMoved))
				{
					UpdateShape();
					ResetProcess(false);
					return;
				}
			}
			if (ProcessCount > 0 && !IsSelectMode)
			{
				ProcessCount--;
				return;
			}
			Restart();
			Plugin.OnActivated();
		}

		/// <summary>
		/// A command of the tool's context menu or option panel (DrawController.OnCommand -> CurrentTool.OnCommand).
		/// </summary>
		public bool Command(string cmd) => OnCommand(cmd, false);
		#endregion

		#region IPluginHost, IDocumentInfo
		public new DrawContext DrawContext
		{
			get
			{
				mDrawContext.VariableManager = Document.VariableManager;
				mDrawContext.Sheet = Pages.CurrentSheet;
				mDrawContext.Layer = Pages.CurrentLayer;
				return mDrawContext;
			}
		}

		public new DrawContext GetDrawContext(Sheet sheet, CadLayer layer)
		{
			var d = DrawContext;
			d.Sheet = sheet;
			d.Layer = layer;
			return d;
		}

		public new PaperSize PaperSize => Document.PaperSize;

		public new CadRect GetObjectArea(DrawContext drawContext, bool excludeNotVisible, bool excludeNotPrintable)
			=> FileExchangeHost.GetObjectArea(Pages, drawContext, excludeNotVisible, excludeNotPrintable);
		#endregion

		#region IToolPluginHost: document
		public new CadLayer CurrentLayer => Pages.CurrentLayer ?? throw new InvalidOperationException("The document has no current layer.");

		public new Sheet CurrentSheet => Pages.CurrentSheet ?? throw new InvalidOperationException("The document has no current sheet.");

		public new IReadOnlyList<CadLayer> Layers => Pages.Layers;

		public new IReadOnlyList<CadShape> GetShapes(CadLayer layer) => CurrentSheet.GetShapes(layer);

		public new bool IsNewLayerNameValid(string name) => Pages.IsNewLayerNameValid(name);

		/// <summary>
		/// As DocumentViewModel.CaptureAllShapes: the shapes of the current sheet's visible, editable layers.
		/// </summary>
		public new List<ShapePosition> CaptureAllShapes(Func<CadShape, bool> filter)
		{
			var list = new List<ShapePosition>();
			if (!DocumentHelper.IsHitTestable(CurrentSheet))
			{
				return list;
			}
			foreach (var layer in Layers.Where(DocumentHelper.IsHitTestable))
			{
				list.AddRange(CurrentSheet.GetShapes(layer).Where(filter).Select(s => new ShapePosition(s, layer)));
			}
			return list;
		}

		/// <summary>
		/// As DrawController.CaptureShapesByRectangle -> DocumentViewModel.CaptureShapes: the box sorted, the
		/// current sheet's hit-testable layers bottom to top.
		/// </summary>
		public new List<ShapePosition> CaptureShapesByRectangle(CadRect r, bool whole, Func<CadShape, bool> filter)
		{
			var rect = r.Copy();
			rect.Sort();
			var captured = new List<ShapePosition>();
			if (DocumentHelper.IsHitTestable(CurrentSheet))
			{
				EnumLayer(EnumLayerOrder.BottomToTop, (layer, _) =>
				{
					if (DocumentHelper.IsHitTestable(layer))
					{
						CurrentSheet.CaptureShape(DrawContext, captured, rect, whole, layer, filter ?? (_ => true));
					}
					return true;
				});
			}
			return captured;
		}

		/// <summary>
		/// As DocumentViewModel.GetHitTestFlag with every layer shown.
		/// </summary>
		public new EnumLayerOrder GetHitTestOrder() => EnumLayerOrder.CurrentFirstTopToBottom;

		/// <summary>
		/// As DocumentViewModel.EnumLayer over the current page's layers (f gets the layer and whether it is the
		/// current one; false stops the walk).
		/// </summary>
		public new bool EnumLayer(EnumLayerOrder order, Func<CadLayer, bool, bool> f)
		{
			var current = Pages.CurrentLayer;
			var layers = Layers;
			IEnumerable<CadLayer> others(bool topDown) => (topDown ? layers.Reverse() : layers).Where(l => l != current);
			switch (order)
			{
				case EnumLayerOrder.CurrentOnly:
					return current != null && f(current, true);
				case EnumLayerOrder.CurrentFirstTopToBottom:
				case EnumLayerOrder.CurrentFirstBottomToTop:
					if (current != null && !f(current, true))
					{
						return false;
					}
					return others(order == EnumLayerOrder.CurrentFirstTopToBottom).All(l => f(l, false));
				case EnumLayerOrder.TopToBottom:
					return layers.Reverse().All(l => f(l, l == current));
				case EnumLayerOrder.BottomToTop:
					return layers.All(l => f(l, l == current));
			}
			return false;
		}

		/// <summary>
		/// As DrawController.DocToPaper with the unit millimetre: document length times the sheet scale.
		/// </summary>
		public new double DocToPaper(double x, bool enableUnit = true) => x * CurrentSheet.GetScale();

		public new double DocToPaper(OptionItemDouble item, bool enableUnit = true) => DocToPaper(item.Value, enableUnit);

		public new CadPoint DocToPaper(CadPoint p, bool enableUnit = true) => new(DocToPaper(p.X), DocToPaper(p.Y));

		public new double PaperToDoc(double x, bool enableUnit = true) => x / CurrentSheet.GetScale();

		public new CadPoint PaperToDoc(CadPoint p, bool enableUnit = true) => new(PaperToDoc(p.X), PaperToDoc(p.Y));

		/// <summary>
		/// Notes a step moved, as PluginTool does for its cancel.
		/// </summary>
		public override void OnProcessCountChanged(int oldValue, int newValue)
		{
			mIsStepMoved = true;
			base.OnProcessCountChanged(oldValue, newValue);
		}

		private bool mIsStepMoved;

		/// <summary>
		/// Commits ModifyCommands to the current sheet as the commands' DoUpdate does through DrawController
		/// (AddShape skips an invalid shape; a layer named by NewShapeLayerNameCommand is made when missing), then,
		/// as PluginTool's IToolPluginHost.UpdateShape, starts the tool over from its first step.
		/// </summary>
		public new void UpdateShape()
		{
			var sheet = CurrentSheet;
			foreach (var command in ModifyCommands)
			{
				switch (command)
				{
					case NewShapeCommand c:
						if (c.Shape.IsValid(DrawContext))
						{
							sheet.InsertShape(-1, c.Layer ?? CurrentLayer, c.Shape);
						}
						break;
					case NewShapeLayerNameCommand c:
						var layer = Pages.GetLayer(c.LayerName);
						if (layer == null)
						{
							layer = Pages.CreateNewLayer(c.LayerName);
							Pages.InsertLayer(-1, layer);
						}
						if (c.Shape.IsValid(DrawContext))
						{
							sheet.InsertShape(-1, layer, c.Shape);
						}
						break;
					case RemoveShapeCommand c:
						sheet.RemoveShape(c.Target.Layer, c.Target.Shape);
						break;
					case ModifyShapeCommand c:
						if (c.GetNewShape().IsValid(DrawContext))
						{
							sheet.ChangeShape(c.Target.Layer, c.Target.Shape, c.GetNewShape());
						}
						else
						{
							sheet.RemoveShape(c.Target.Layer, c.Target.Shape);
						}
						break;
					case ChangeLayerNameCommand c:
						if (IsNewLayerNameValid(c.Name))
						{
							c.Layer.Name = c.Name;
						}
						break;
					default:
						throw new NotSupportedException(command.GetType().Name);
				}
			}
			ResetProcess(false);
		}
		#endregion

		#region IToolPluginHost: UI
		/// <summary>
		/// The option items and shape options the plug-in put on the option panel (DrawController.AddOptionItem /
		/// AddShapeOptions), in order.
		/// </summary>
		public List<OptionItem> OptionItems { get; } = new();

		public List<ShapeOptions> ShapeOptions { get; } = new();

		public new void AddOptionItem(OptionItem item, string title = "", int width = 80, string toolTip = "") => OptionItems.Add(item);

		public new void AddShapeOptions(ShapeOptions options) => ShapeOptions.Add(options);

		/// <summary>
		/// Stands for the user in UIManager.ShowShapePropertyDialog: edits the shape and answers OK (true) or
		/// Cancel; none set = Cancel.
		/// </summary>
		public Func<CadShape, bool>? ShapePropertyDialog { get; set; }

		public new bool OpenShapePropertyDialog(CadShape shape)
		{
			mIsDialogOpened = true;
			return ShapePropertyDialog?.Invoke(shape) ?? false;
		}

		private bool mIsDialogOpened;

		public new void SetErrorMessage(string message) => Messages.Add(message);

		public new void ShowErrorDialog(Exception e) => Messages.Add(e.Message);

		public new void ShowToast(string message) => Messages.Add(message);

		public new void SetStatusMessage(string message, int duration) => Messages.Add(message);

		public new void InvalidateView(bool full = true)
		{
		}

		public new void SetAnchorPoint(CadPoint p) => AnchorPoint = p.Copy();

		public new void HideAnchorPoint() => AnchorPoint = null;

		public new void SetSupportLine(CadPoint p0, CadPoint p1)
		{
		}

		public new void HideSupportLine()
		{
		}
		#endregion
	}
}
