using CadMath2D;
using PreCad.Document;
using PreCad.Preco;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using PreCad.Tool;
using PreCad.Tool.Helper;
using Scripting;
using Scripting.JwExtTrans;
using System.Reflection;
using Xunit;
using static PreCad.Tests.Model.NonPublic;
using static PreCad.Tests.Plugins.Geo;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 004_Scripting, through its tools on the tests' ToolHost and PasteHost over the document. What the user
	/// does in the tools' WPF option panels and dialogs is done here by the code below them: the tool's private
	/// button handler (Apply, Finish) or, where the handler itself opens a dialog or a message box (which cannot
	/// load here), the steps it runs after it.
	/// </summary>
	[Collection("Document")]
	public class ScriptingTests
	{
		private static readonly int JwPen1 = unchecked((int)0xFF00C0C0);

		private static CadShapeArray ShapesOf(PageManager pm, CadLayer layer) => pm.CurrentSheet!.GetShapes(layer);

		private static (CadPoint P0, CadPoint P1) Ends(CadShape s)
		{
			var line = Assert.IsType<LineShape>(s);
			return (line.P0, line.P1);
		}

		#region CoordinateFileTool
		/// <summary>
		/// As the Apply button's ReadCoordinateText: the process starts over and the text is parsed with the
		/// tool as the parser's listener, which queues each shape (its message box for parse errors cannot load
		/// here, so the parse is run as it runs it).
		/// </summary>
		private static void Apply(CoordinateFileTool tool, ToolHost host, string text)
		{
			tool.Text = text;
			host.ResetProcess(true);
			new PrecoParser(tool).Parse(new StringReader(tool.Text));
		}

		[Fact]
		public void CoordinateFileBecomesLinesPlacedWhereTheUserDoubleClicks()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			var tool = new CoordinateFileTool();
			var host = new ToolHost(tool);
			File.WriteAllText(dir["points.txt"], "# outline\n0 0\n10 0\n10 5\n\n20 0   # second chain\n20 5\n");

			// Load reads the file into Text (ReadFile), then applies it.
			Apply(tool, host, File.ReadAllText(dir["points.txt"]));
			Assert.Equal(3, host.ModifyCommands.Count);
			host.Move(new CadPoint(100, 50));
			host.Click(new CadPoint(100, 50));
			host.DoubleClick(new CadPoint(110, 60));

			Assert.Empty(host.ModifyCommands);
			var lines = ShapesOf(pm, pm.CurrentLayer!).Select(Ends).ToList();
			Assert.Equal(3, lines.Count);
			Near(110, 60, lines[0].Item1);
			Near(120, 60, lines[0].Item2);
			Near(120, 65, lines[1].Item2);
			Near(130, 60, lines[2].Item1);
			Near(130, 65, lines[2].Item2);
		}

		[Fact]
		public void PrecoScriptDrawsStyledShapesOnTheLayersItNames()
		{
			using var scope = new DocumentScope();
			var pm = scope.NewDocument();
			var current = pm.CurrentLayer!;
			var tool = new CoordinateFileTool();
			var host = new ToolHost(tool);

			Apply(tool, host, "#preco\nlayer \"Holes\"\nlc red\ncircle 10 10 3\nlayer\nlc\nline 0 0 5 0\n");
			host.DoubleClick(new CadPoint(50, 50));

			var holes = pm.GetLayer("Holes");
			Assert.NotNull(holes);
			var circle = Assert.IsType<CircleShape>(Assert.Single(ShapesOf(pm, holes!)));
			Near(60, 60, circle.P0);
			Assert.Equal(3.0, circle.Radius);
			Assert.Equal(unchecked((int)0xFFFF0000), circle.LineStyle.Color);
			var line = Assert.IsType<LineShape>(Assert.Single(ShapesOf(pm, current)));
			Near(50, 50, line.P0);
			Near(55, 50, line.P1);
			Assert.NotEqual(unchecked((int)0xFFFF0000), line.LineStyle.Color);
		}
		#endregion

		#region JwExtTransTool
		/// <summary>
		/// As the Load button's OnReadFile after its file dialog: a controller for the chosen batch file, and its text.
		/// </summary>
		private static void LoadBatchFile(JwExtTransTool tool, ToolHost host, string path)
		{
			tool.FilePath = path;
			var controller = new JwExtTransController(host, path);
			typeof(JwExtTransTool).GetField("mController", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(tool, controller);
			var (text, isExtTrans) = controller.ReadFile();
			tool.Text = text;
			tool.IsExtTransFile = isExtTrans;
		}

		/// <summary>
		/// Runs the batch file's commands with the user's input. The last command starts the batch file with the
		/// exchange file JWC_TEMP.TXT written beside it (JwExtTransController.ExecJwcTemp: the working directory
		/// becomes the batch file's folder, Process.Start(bat, arguments), WaitForExit, then JWC_TEMP.TXT is read
		/// back through JwcTmpParser and committed). A .bat is a Windows program: here its start fails and the tool
		/// shows why, after the exchange file was written. Returns that file's lines.
		/// </summary>
		private static string[] RunBatchFile(string script, Action<JwExtTransTool, ToolHost> input, TempDir dir)
		{
			var bat = dir["macro.bat"];
			File.WriteAllText(bat, script.Replace("\n", "\r\n"));
			var tool = new JwExtTransTool();
			var host = new ToolHost(tool);
			LoadBatchFile(tool, host, bat);
			Assert.True(tool.IsExtTransFile);
			var cwd = Directory.GetCurrentDirectory();
			try
			{
				Invoke(tool, "OnApply");
				input(tool, host);
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
			Assert.NotEmpty(host.Messages);
			return File.ReadAllLines(dir["JWC_TEMP.TXT"], FileExchangeHost.ShiftJis);
		}

		[Fact]
		public void ExternalTransformWritesTheClickedPointsAndSelectedShapesForTheBatchFile()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			var line = new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(10, 0) };
			ShapesOf(pm, pm.CurrentLayer!).Add(line);

			var sent = RunBatchFile("@echo off\nREM #jww\nREM #0 Base point\nREM #1 Point\nREM #h1\nREM #e\nconvert.exe\n", (tool, host) =>
			{
				host.Click(new CadPoint(5, 5));
				host.Click(new CadPoint(15, 25));
				Assert.True(host.IsSelectMode);
				host.Pick(line, pm.CurrentLayer!, new CadPoint(5, 0));
				// The Finish button ends the selection; the end of the script runs the batch file.
				Invoke(tool, "OnFinish");
			}, dir);

			Assert.Equal(new[] { "hq", "hk 0", "hs" + string.Concat(Enumerable.Repeat(" 1", 16)) }, sent.Take(3));
			var rest = sent.SkipWhile(l => !l.StartsWith("hn")).ToList();
			Assert.Equal(new[] { "hn 0 0 0 0", "hp1   10 20", "lg0", "ly0", "lc2", "lt1", "cn3", "cn\"<ＭＳ ゴシック>", "#", " -5 -5 5 -5" }, rest);
		}

		[Fact]
		public void ExternalTransformResultBecomesShapesAndRemovesTheSelection()
		{
			using var scope = new DocumentScope();
			var pm = scope.NewDocument();
			var first = pm.CurrentLayer!;
			var second = pm.CreateNewLayer("B");
			pm.InsertLayer(-1, second);
			var old = new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(1, 1) };
			ShapesOf(pm, first).Add(old);
			var host = new ToolHost(new JwExtTransTool());
			host.SelectedShapes.Add(new HitShape(new ShapePosition(old, first), new CadPoint()));

			// What the batch file left in JWC_TEMP.TXT, read back relative to the macro's base point (100, 100).
			const string result = "hd\nlc1\n0 0 10 0\nly1\n0 0\n10 0\n10 10\n\nci 5 5 2\nch 0 20 1 0 \"Hello\n";
			new JwcTmpParser(host, result, new CadPoint(100, 100)).Parse();
			host.UpdateShape();

			var kept = Assert.IsType<LineShape>(Assert.Single(ShapesOf(pm, first)));
			Assert.NotSame(old, kept);
			Near(100, 100, kept.P0);
			Near(110, 100, kept.P1);
			Assert.Equal(JwPen1, kept.LineStyle.Color);
			var drawn = ShapesOf(pm, second);
			Assert.Equal(new[] { "L", "L", "C", "T" }, drawn.Select(s => s.ShortName));
			Near(110, 110, ((LineShape)drawn[1]).P1);
			Near(105, 105, ((CircleShape)drawn[2]).P0);
			var text = (TextShape)drawn[3];
			Assert.Equal("Hello", text.Text);
			Near(100, 120, text.P0);
			Assert.Empty(host.SelectedShapes);
		}
		#endregion

		#region ScriptingTool (Jw_opt4)
		/// <summary>
		/// As ScriptingTool.CurrentItem's setter, whose script manager (JwOpt4ScriptManager.SetTmpCurrentItem)
		/// refuses an unsupported item with a WPF message box that cannot load here: its steps for a supported
		/// item are run as it runs them (the mode the item needs, then the item is current).
		/// </summary>
		private static void ChooseItem(ScriptingTool tool, IToolItem item)
		{
			var manager = typeof(ScriptingTool).GetField("mScriptManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(tool)!;
			Invoke(manager, "ChangeMode", item);
			foreach (var field in new[] { "mTmpCurrentItem", "mCurrentItem" })
			{
				manager.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(manager, item);
			}
		}

		[Fact]
		public void JwOpt4ItemIsPlacedByAClickAndConfirmedByTheRightButton()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			File.WriteAllText(dir["marks.txt"], "#Marks\n1\n999\n1 Corner mark\n# an L: two lines from the clicked point\n0 0 0 0 10 0\n0 0 0 0 0 5\n999\n");
			var tool = new ScriptingTool();
			var host = new ToolHost(tool);

			tool.ReadFile(dir["marks.txt"]);
			Assert.Equal("Marks", tool.Title);
			var item = Assert.Single(tool.Items);
			Assert.Equal("Corner mark", item.Description);
			ChooseItem(tool, item);
			Assert.False(host.IsSelectMode);
			host.Move(new CadPoint(0, 0));
			host.Click(new CadPoint(20, 30));
			host.Move(new CadPoint(40, 40));
			Assert.Equal(2, host.ModifyCommands.Count);
			Assert.True(host.RightClick(new CadPoint(40, 40)));

			Assert.Empty(host.ModifyCommands);
			var lines = ShapesOf(pm, pm.CurrentLayer!).Select(Ends).ToList();
			Assert.Equal(2, lines.Count);
			Near(20, 30, lines[0].Item1);
			Near(30, 30, lines[0].Item2);
			Near(20, 35, lines[1].Item2);
		}
		#endregion

		#region PasteCoordinate
		[Fact]
		public void PastedCoordinateTextBecomesNewShapesOnTheCurrentLayer()
		{
			using var scope = new DocumentScope();
			var pm = scope.NewDocument();
			pm.CurrentSheet!.SetPaperScale(new PaperScale("1:2", 0.5));
			var plugin = new PasteCoordinate();
			_ = new PasteHost(plugin);
			var commands = new List<ModifyCommand>();

			// OnPaste reads the text from the Windows Forms clipboard, then parses it with its listener Paster,
			// which appends a new-shape command per shape to the host's list.
			var pasterType = typeof(PasteCoordinate).GetNestedType("Paster", BindingFlags.NonPublic)!;
			var paster = (PrecoParser.IDocumentListener)Activator.CreateInstance(pasterType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { plugin, commands }, null)!;
			new PrecoParser(paster).Parse(new StringReader("0 0\n10 0\n10 10\n"));

			Assert.All(commands, c => Assert.Equal(pm.CurrentLayer!.Name, Assert.IsType<NewShapeLayerNameCommand>(c).LayerName));
			var lines = commands.Select(c => Ends(c.GetNewShape()!)).ToList();
			Assert.Equal(2, lines.Count);
			Near(5, 0, lines[0].Item2);
			Near(5, 5, lines[1].Item2);
		}
		#endregion

		#region Rules: coordinate text errors
		/// <summary>
		/// A parse error names its line; the chains finished before it are already queued (the Apply button then
		/// shows the message and starts over).
		/// </summary>
		[Theory]
		[InlineData("0 0\n10 0\n\nfoo 1\n", "Error: 4: Unknown command.", 1)]
		[InlineData("0 0\n10 0\n5 x\n", "Error: 3: Value must be number.", 0)]
		[InlineData("0 0\n10 0\nline 0 0 10\n", "Error: 3: Parameters must be even number of XY pairs.", 1)]
		[InlineData("circle 1 2\n", "Error: 1: Few parameters.", 0)]
		public void CoordinateTextErrorsNameTheLine(string text, string message, int queued)
		{
			using var scope = new DocumentScope();
			scope.NewDocument();
			var tool = new CoordinateFileTool();
			var host = new ToolHost(tool);

			var e = Assert.ThrowsAny<Exception>(() => Apply(tool, host, text));

			Assert.Equal(message, e.Message);
			Assert.Equal(queued, host.ModifyCommands.Count);
		}
		#endregion

		#region Rules: macro commands
		[Fact]
		public void MacroCommandsSetPointNumbersFlagsPickedShapesAndPaperCoordinates()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			pm.CurrentSheet!.SetPaperScale(new PaperScale("1:2", 0.5));
			var line = new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(10, 0) };
			ShapesOf(pm, pm.CurrentLayer!).Add(line);

			// "jw": a jwc file (no font name); "bz": paper coordinates; "2-": point 2, a support point; "1ln": point
			// 1, picked on a line. A '#' past the tenth column is no command.
			var sent = RunBatchFile("rem #jw\nREM #bz\nREM #2-\nREM #1ln\nREM           #e\nREM #e\n", (tool, host) =>
			{
				host.Click(new CadPoint(4, 6));
				Assert.True(host.IsSelectMode);
				host.Pick(line, pm.CurrentLayer!, new CadPoint(5, 0));
			}, dir);

			Assert.Equal("hs" + string.Concat(Enumerable.Repeat(" 2", 16)), sent[2]);
			var rest = sent.SkipWhile(l => !l.StartsWith("hn")).ToList();
			Assert.Equal(new[] { "hn 0 0 0 0", "hp1ln 5 0", "hp2-  4 6", "lg0", "ly0", "lc2", "lt1", "cn3", "#", "bz", "hhp1ln", " 0 0 10 0" }, rest);
		}

		[Fact]
		public void BatchFileWithoutJwCommandIsNoExternalTransform()
		{
			using var dir = new TempDir();
			File.WriteAllText(dir["plain.bat"], "@echo off\r\nrem a comment #jw far right\r\necho #jw\r\n");
			var tool = new JwExtTransTool();
			var host = new ToolHost(tool);

			LoadBatchFile(tool, host, dir["plain.bat"]);

			Assert.False(tool.IsExtTransFile);
		}

		[Fact]
		public void ResultLinesSetLayerColourTypeAndArcs()
		{
			using var scope = new DocumentScope();
			var pm = scope.NewDocument();
			pm.InsertLayer(-1, pm.CreateNewLayer("B"));
			var host = new ToolHost(new JwExtTransTool());

			// "lyf": past the last layer, the last one; "lt9": construction lines; "ci" with start and end angles: an
			// arc; "bz": values already on paper (no origin, no scale); "lc3", "lt2": Jw_cad pen 3 (green) and line
			// type 2 (dotted).
			const string result = "lyf\nlt9\nci 0 0 5 0 90\nbz\nlc3\nlt2\n1 1 2 2\n";
			new JwcTmpParser(host, result, new CadPoint(100, 100)).Parse();
			host.UpdateShape();

			var shapes = ShapesOf(pm, pm.Layers[^1]);
			var arc = Assert.IsType<ArcShape>(shapes[0]);
			Near(100, 100, arc.P0);
			Assert.Equal((0.0, 90.0), (arc.StartAngle, arc.SweepAngle));
			Assert.True(arc.LineStyle.IsConstruction);
			var line = Assert.IsType<LineShape>(shapes[1]);
			Near(1, 1, line.P0);
			Assert.Equal(unchecked((int)0xFF00C000), line.LineStyle.Color);
			Assert.Equal(LineTypeManager.LineTypeDot.Name, line.LineStyle.LineType.Name);
		}

		[Theory]
		[InlineData("hq\n0 0 1 1\n", "Unchanged")]
		[InlineData("0 0 1 1\nhe no input file\n", "Error:  no input file")]
		[InlineData("", "File 'jwc_temp.txt' is empty")]
		public void ResultThatChangesNothingOrReportsAnErrorIsRefused(string result, string message)
		{
			using var scope = new DocumentScope();
			scope.NewDocument();
			var host = new ToolHost(new JwExtTransTool());

			var e = Assert.ThrowsAny<Exception>(() => new JwcTmpParser(host, result, new CadPoint()).Parse());

			Assert.Equal(message, e.Message);
		}
		#endregion
	}
}
