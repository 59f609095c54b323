/*
 * Pastes clipboard text as shapes by parsing it with PrecoParser. The nested Paster is the
 * parser's listener; it reads layer and styles from this plugin's host and appends each parsed
 * shape to the caller's command list. OnPaste then returns the centre of the box covering all new
 * shapes, or null if nothing was pasted or parsing failed.
 */
using CadMath2D;
using PreCad;
using PreCad.CopyPaste;
using PreCad.Plugin;
using PreCad.Preco;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using Scripting.Properties;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace Scripting
{
	public class PasteCoordinate : IEditPastePlugin
	{
		private IEditPastePluginHost? mHost = null;
		public SupportClipboardFormat[] SupportFomats
		{
			get => new SupportClipboardFormat[] { new SupportClipboardFormat(DataFormats.UnicodeText, Resources.Coordinate, Resources.Paste_Desc_Coordinate) };
		}

		public string Name => GetType().Name;
		public string DisplayName => "Paste as coordinate";
		public string SupportFormatsSummary => "Paste as coordinate";

		public int GetClipboardId(string formatName)
		{
			return formatName == DataFormats.UnicodeText ? 13 : 0;
		}

		public void Initialize(IEditPastePluginHost host)
		{
			mHost = host;
		}

		public CadPoint? OnPaste(int supportFomatIndex, Stream stream, List<ModifyCommand> modifyCommands)
		{
			// Only index 0 is handled, since SupportFomats lists a single format.
			if (supportFomatIndex != 0)
			{
				return null;
			}
			if (!Clipboard.ContainsText())
			{
				return null;
			}
			// The text comes from the clipboard itself; the passed stream is not read.
			string text = Clipboard.GetText();
			if (text == "")
			{
				return null;
			}

			// パースする
			var parser = new PrecoParser(new Paster(this, modifyCommands));
			using var sr = new StringReader(text);
			try
			{
				parser.Parse(sr);
				// Starts null and takes a copy of the first shape's cached extent, then is spread
				// by copies of the others.
				CadRect? rect = null;

				// bboxを計算して
				foreach (var com in modifyCommands)
				{
					CadShape? shape = com.GetNewShape();
					if (shape != null)
					{
						if (rect == null)
						{
							rect = shape.GetCachedExtent(mHost!.DrawContext)!.Copy();
						}
						else
						{
							rect.Spread(shape.GetCachedExtent(mHost!.DrawContext)!.Copy());
						}
					}
				}
				// 中央の点を返す。
				return rect?.Center();
			}
			catch (Exception ex)
			{
				// On a parse error the list is emptied, so shapes parsed before the failing line
				// are not pasted.
				modifyCommands.Clear();
				MessageBox.Show(ex.Message, "Error");
			}
			return null;
		}

		/// <summary>
		/// Parser listener bound to one paste: commands go into the list OnPaste was given, and
		/// host queries go through the parent plugin's host.
		/// </summary>
		private class Paster : PrecoParser.IDocumentListener
		{
			private PasteCoordinate Parent;
			List<ModifyCommand> mModifyCommands;

			public Paster(PasteCoordinate parent, List<ModifyCommand> modifyCommands)
			{
				this.Parent = parent;
				this.mModifyCommands = modifyCommands;
			}

			public DrawContext DrawContext => Parent.mHost!.DrawContext;

			public CadPoint DocToPaper(CadPoint p)
			{
				return Parent.mHost!.DocToPaper(p, true);
			}

			public double DocToPaper(double p)
			{
				return Parent.mHost!.DocToPaper(p, true);
			}

			public FillStyle GetCurrentFillStyle(PrecoContext pc)
			{
				return (Parent.mHost!.GetShapeAttribute(ShapeAttribute.ATTR_FILL_STYLE) as FillStyle) ?? throw pc.CreateException("Could not get current fill style."); ;
			}

			public string GetCurrentLayerName(PrecoContext pc)
			{
				return Parent.mHost!.CurrentLayer.Name;
			}

			public LineStyle GetCurrentLineStyle(PrecoContext pc)
			{
				return (Parent.mHost!.GetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE) as LineStyle) ?? throw pc.CreateException("Could not get current line style.");
			}

			public MarkerStyle GetCurrentMarkerStyle(PrecoContext pc)
			{
				return (Parent.mHost!.GetShapeAttribute(ShapeAttribute.ATTR_MARKER_STYLE) as MarkerStyle) ?? throw pc.CreateException("Could not get current marker style.");
			}

			public TextStyle GetCurrentTextStyle(PrecoContext pc)
			{
				return (Parent.mHost!.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE) as TextStyle) ?? throw pc.CreateException("Could not get current text style.");
			}

			public void OnAddShape(CadShape shape, string layerName, PrecoContext pc)
			{
				mModifyCommands.Add(new NewShapeLayerNameCommand(shape, layerName));
			}

			public void OnChangeLayer(string layerName, PrecoContext pc)
			{
			}

			public bool OnPrepareParse(PrecoContext pc)
			{
				return true;
			}
		}
	}
}
