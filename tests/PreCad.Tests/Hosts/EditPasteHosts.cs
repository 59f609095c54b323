using CadMath2D;
using PreCad.CopyPaste;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;

namespace PreCad.Tests.Hosts
{
	/// <summary>
	/// The program's own paste host (PluginPaster) over CadDocument.GetInstance(), with the members that reach
	/// DrawController answered from the document instead. PluginPaster.Paste itself (clipboard, select tool) needs
	/// Windows and the controller: tests call the plug-in's OnPaste with the clipboard's bytes. Tests using it
	/// belong to the "Document" collection.
	/// </summary>
	internal class PasteHost : PluginPaster, IEditPastePluginHost
	{
		public PasteHost(IEditPastePlugin plugin) : base(plugin, FileExchangeHost.CreateDllInfo(plugin))
		{
			plugin.Initialize(this);
		}

		/// <summary>
		/// As DrawController.DrawContext: a screen context, here on the document's current sheet and layer.
		/// </summary>
		public new DrawContext DrawContext
		{
			get
			{
				var d = DrawContext.CreateDrawDC();
				d.VariableManager = Document.VariableManager;
				d.Sheet = Document.PageManager.CurrentSheet;
				d.Layer = Document.PageManager.CurrentLayer;
				return d;
			}
		}

		public new CadLayer CurrentLayer => Document.PageManager.CurrentLayer!;

		public new Sheet CurrentSheet => Document.PageManager.CurrentSheet!;

		public new IReadOnlyList<CadLayer> Layers => Document.PageManager.Layers;

		/// <summary>
		/// As DrawController.DocToPaper/PaperToDoc with the unit millimetre: document length times the current
		/// sheet's scale.
		/// </summary>
		public new double DocToPaper(double x, bool enableUnit = true) => x * CurrentSheet.GetScale();

		public new CadPoint DocToPaper(CadPoint p, bool enableUnit = true) => new(DocToPaper(p.X), DocToPaper(p.Y));

		public new double PaperToDoc(double x, bool enableUnit = true) => x / CurrentSheet.GetScale();

		public new CadPoint PaperToDoc(CadPoint p, bool enableUnit = true) => new(PaperToDoc(p.X), PaperToDoc(p.Y));

		/// <summary>
		/// The current drawing attributes, which PluginCopyPasterBase takes from the current tool (every tool
		/// shares them).
		/// </summary>
		private static readonly NullTool sTool = new();

		public new object? GetShapeAttribute(int id) => sTool.GetShapeAttribute(id);

		public new void ApplyAttributes(CadShape shape, params int[] attrs) => sTool.ApplyAttributes(shape, attrs);
	}
}
