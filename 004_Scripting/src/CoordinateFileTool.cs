/*
 * Lets the user load, edit or pick sample coordinate text, parse it with PrecoParser, and place
 * the resulting shapes by clicking. The tool is the parser's document listener: each shape the
 * parser reports is queued as a NewShapeLayerNameCommand in the host's ModifyCommands, and the
 * current layer and styles are read from the host. ReadCoordinateText is the one path into
 * parsing, used by Apply, file loading and both samples, and it resets the host and the origin mP0
 * first. Clicks then shift every queued shape by its distance from mP0.
 */
using CadMath2D;
using PreCad;
using PreCad.Plugin;
using PreCad.Preco;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using PreCad.UI.PropertyEditor;
using Scripting.Properties;
using Scripting.UI;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace Scripting
{
	public class CoordinateFileTool : IToolPlugin, INotifyPropertyChanged, PrecoParser.IDocumentListener
	{
		private IToolPluginHost? mTool = null;
		/// <summary>
		/// Where the queued shapes currently sit relative to their parsed position;
		/// ReadCoordinateText puts it back to (0,0) and each click moves it to the click point.
		/// </summary>
		private readonly CadPoint mP0 = new CadPoint();

		public string Name => GetType().Name;

		public string DisplayName => Resources.ToolName_CoordinateFile;

		public string ToolTip => Resources.ToolTip_CoordinateFile;

		public ToolCategory ToolCategory => ToolCategory.UNCATEGORIZED;

		public Bitmap Icon => Resources.ic_tool_coordinatefile_16;

		private const string CmdFile = "ToolOption_FileOpen";

		private string mText = "";
		public event PropertyChangedEventHandler? PropertyChanged;
		public string Text
		{
			get => mText;
			set
			{
				// Raising PropertyChanged only on a real change keeps the bound text box from
				// being rewritten with the value it just sent.
				if (mText == value) return;
				mText = value;
				OnPropertyChanged(nameof(Text));
			}
		}

		/// <summary>
		/// Set by OnNotifyChanged only while shapes are queued; cleared by OnActivating, OnSetPoint
		/// and OnCancel.
		/// </summary>
		private bool mAttributeChanged = false;
		private bool mIsApplyEnable = false;
		public bool IsApplyEnable
		{
			get => mIsApplyEnable;
			set
			{
				if (mIsApplyEnable == value) return;
				mIsApplyEnable = value;
				OnPropertyChanged(nameof(IsApplyEnable));
			}
		}

		public void Initialize(IToolPluginHost tool)
		{
			mTool = tool;
		}

		public void OnActivating()
		{
			var uc = new CoordinateFileControl();
			uc.DataContext = this;
			var ctrl = new OptionItemControl("CoordinateFileControl", uc, true);
			// Initialize must have run first, since every host call dereferences mTool with the
			// null-forgiving operator.
			mTool!.AddOptionItem(ctrl, "Option control", 80, "");
			uc.BtnLoad.Click += (sender, e) => OnReadFile();
			uc.BtnMenu.Click += (sender, e) => OnMenu(uc.BtnMenu);
			uc.BtnApply.Click += (sender, e) => OnApply();
			// Any edit of the text enables Apply; it starts disabled each time the tool is
			// activated.
			uc.TxtText.TextChanged += (sender, e) => IsApplyEnable = true;
			IsApplyEnable = false;
			mAttributeChanged = false;
		}

		public void OnPeriodicUpdate()
		{
			// The status message tells whether shapes are queued yet, that is, whether a parse has
			// produced anything to place.
			if (mTool!.ModifyCommands.Count == 0)
			{
				mTool!.SetStatusMessage(Resources.ToolStatusMessage_CoordinateFileTool_Set0, "");
			}
			else
			{
				mTool!.SetStatusMessage(Resources.ToolStatusMessage_CoordinateFileTool_Set1, "");
			}
		}

		public ContextMenuAction[]? GetContextMenuActions()
		{
			return new ContextMenuAction[] {
				new ContextMenuAction(CmdFile, ()=>true, OnReadFile),
			};
		}

		/// <summary>
		/// With shapes queued, a change of the drawing attributes since the last click triggers a
		/// re-parse first, so the shapes pick up the current attributes. Because the re-parse sets mP0
		/// to (0,0), the shapes then move by the full click position.
		/// </summary>
		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			if (mTool!.ModifyCommands.Count > 0)
			{
				if (mAttributeChanged)
				{
					// 属性が変更されていた。
					OnApply();
				}
				{
					// 移動差分を計算して反映する。
					var dp = p - mP0;
					// Example: after a parse mP0 is (0,0), so a click at (10,5) moves the shapes
					// by (10,5); a second click at (12,5) then moves them only by (2,0).
					mP0.Set(p);
					foreach (var com in mTool!.ModifyCommands)
					{
						CadShape? shape = com.GetNewShape();
						// Shapes whose command yields no new shape are skipped.
						shape?.Offset(dp);
					}
				}
			}
			// Cleared even with nothing queued, so a stale attribute change never triggers a
			// re-parse on a later click.
			mAttributeChanged = false;
			// True for a double-click, which commits the shapes where they are. (The host counts a
			// step at every click's release, so a double-click never comes at step zero.)
			return buttonAction == ButtonAction.DoubleClick;
		}

		public bool IsCancelable { get => true; }

		public DrawContext DrawContext => mTool!.DrawContext;

		public bool OnCancel()
		{
			// Dropping the queued commands discards the parsed shapes.
			mTool!.ModifyCommands.Clear();
			mAttributeChanged = false;
			return false;
		}

		public void OnNotifyChanged(NotifyMessage message, NotifyArgs args)
		{
			switch (message)
			{
			case NotifyMessage.ShapeAttribute:
				// An attribute change with nothing queued is ignored, because there is nothing to
				// re-parse.
				mAttributeChanged = mTool!.ModifyCommands.Count > 0;
				break;
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnMenu(Button btn)
		{
			var contextMenu = new System.Windows.Controls.ContextMenu();

			var menuSample = new MenuItem();
			menuSample.Header = Resources.OpenSample;
			menuSample.Click += (sender, e) => OnSample();
			contextMenu.Items.Add(menuSample);

			var menuSample2 = new MenuItem();
			menuSample2.Header = Resources.OpenSample2;
			menuSample2.Click += (sender, e) => OnSample2();
			contextMenu.Items.Add(menuSample2);

			var menuSaveAs = new MenuItem();
			menuSaveAs.Header = Resources.SaveAs;
			menuSaveAs.Click += (sender, e) => OnSaveAs();
			contextMenu.Items.Add(menuSaveAs);

			// The menu is anchored to the button, so it opens next to it.
			btn.Focus();
			contextMenu.PlacementTarget = btn;
			contextMenu.IsOpen = true;
		}

		private void OnSaveAs()
		{
			System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
			dlg.Filter = "txt(*.txt)|*.txt|All files(*.*)|*.*";
			dlg.OverwritePrompt = true;
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					File.WriteAllText(dlg.FileName, Text);
				}
				catch (Exception ex)
				{
					mTool!.ShowErrorDialog(ex);
				}
			}
		}

		private void OnReadFile()
		{
			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Filter = "txt(*.txt)|*.txt|All files(*.*)|*.*";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					// Read and parse errors not caught inside ReadFile land here and also clear
					// the queued shapes.
					ReadFile(dlg.FileName);
				}
				catch (Exception ex)
				{
					mTool!.ShowErrorDialog(ex);
					mTool!.ModifyCommands.Clear();
				}
			}
		}

		private void OnApply()
		{
			ReadCoordinateText();
		}

		private void OnSample()
		{
			if (MessageBox.Show(Resources.ConfirmationOpenSample, Resources.Confirmation, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
			{
				Text = Resources.SampleCoordinateFile;
				ReadCoordinateText();
			}
		}

		private void OnSample2()
		{
			if (MessageBox.Show(Resources.ConfirmationOpenSample, Resources.Confirmation, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
			{
				Text = Resources.preco_sample;
				ReadCoordinateText();
			}
		}

		private void ReadCoordinateText()
		{
			// Resetting the host before parsing means a new parse does not add to shapes queued by
			// an earlier one.
			mTool!.ResetProcess(true);
			mP0.Set(0, 0);
			PrecoParser parser = new PrecoParser(this);
			using (StringReader sr = new StringReader(Text))
			{
				try
				{
					parser.Parse(sr);
				}
				catch (Exception ex)
				{
					// After a parse error the host is reset again, so shapes queued before the
					// failing line are not left behind.
					MessageBox.Show(ex.Message, "Error");
					mTool!.ResetProcess(true);
				}
			}
		}

		private void ReadFile(string fileName)
		{
			try
			{
				Text = File.ReadAllText(fileName);
			}
			catch (Exception ex)
			{
				mTool!.ShowErrorDialog(ex);
				mTool!.ModifyCommands.Clear();
			}
			// This runs even when reading failed, in which case Text keeps its earlier content and
			// that is what gets parsed.
			ReadCoordinateText();
		}

		public CadPoint DocToPaper(CadPoint p)
		{
			return mTool!.DocToPaper(p, true);
		}

		public double DocToPaper(double p)
		{
			return mTool!.DocToPaper(p, true);
		}

		public bool OnPrepareParse(PrecoContext pc)
		{
			return true;
		}

		/// <summary>
		/// With no current layer the parser gets an exception built from its context, so it can
		/// report where the parse stood.
		/// </summary>
		public string GetCurrentLayerName(PrecoContext pc)
		{
			return mTool!.CurrentLayer?.Name ?? throw pc.CreateException("Current layer is null.");
		}

		public LineStyle GetCurrentLineStyle(PrecoContext pc)
		{
			return (mTool!.GetShapeAttribute(ShapeAttribute.ATTR_LINE_STYLE) as LineStyle) ?? throw pc.CreateException("Could not get current line style.");
		}

		public FillStyle GetCurrentFillStyle(PrecoContext pc)
		{
			return (mTool!.GetShapeAttribute(ShapeAttribute.ATTR_FILL_STYLE) as FillStyle) ?? throw pc.CreateException("Could not get current fill style.");
		}

		public TextStyle GetCurrentTextStyle(PrecoContext pc)
		{
			return (mTool!.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE) as TextStyle) ?? throw pc.CreateException("Could not get current text style.");
		}

		public MarkerStyle GetCurrentMarkerStyle(PrecoContext pc)
		{
			return (mTool!.GetShapeAttribute(ShapeAttribute.ATTR_MARKER_STYLE) as MarkerStyle) ?? throw pc.CreateException("Could not get current marker style.");
		}

		public void OnAddShape(CadShape shape, string layerName, PrecoContext pc)
		{
			// The shape joins the host's queue, where OnSetPoint moves it and OnCancel drops it.
			mTool!.ModifyCommands.Add(new NewShapeLayerNameCommand(shape, layerName));
		}

		public void OnChangeLayer(string layerName, PrecoContext pc)
		{
		}
	}
}
