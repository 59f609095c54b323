/*
 * Opens SakraCad drawings with ImportSkc and saves them with ExportSkc, both through
 * FileExchangeHost, then checks the PageManager that comes back. One test reads a hand-written
 * Shift-JIS file. The round-trip tests build a drawing in memory with CreateDrawing, put shapes on
 * its Main sheet and Base layer, save, open again and compare shape by shape, arrow by arrow and
 * colour by colour. The last test feeds broken files. Open makes the first page current after
 * loading, and AddSecondPage has to run after the first page's shapes are added, because it saves
 * the current page before leaving it.
 */
using CadMath2D;
using ExchangeSakraCad;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using Xunit;
using static PreCad.Tests.Hosts.FileExchangeHost;
using static PreCad.Tests.Model.Argb;
using static PreCad.Tests.Plugins.Geo;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 003_ExchangeSakraCad: Open a SakraCad drawing (ImportSkc through PluginFileReader, as
	/// FileController.OpenFileAsync runs it: CadDocument.Load, then a page is made current) and Save As
	/// (ExportSkc through the export host, as FileController.SaveFile runs it: CadDocument.Save). SakraCad
	/// measures from the lower left corner of the paper, the program from its centre: on A3 landscape a file
	/// point (x, y) lies at (x * scale - 210, y * scale - 148.5).
	/// </summary>
	[Collection("Document")]
	public class ExchangeSakraCadTests
	{
		/// <summary>
		/// Open as the program runs it (the last page made current), then the first page shown.
		/// </summary>
		private static PageManager Open(string path)
		{
			var pm = FileExchangeHost.Open(new ImportSkc(), path);
			// Sheets and Layers follow the current page, as the later switch to Pages[1] shows, so
			// this puts the first page's lists in front.
			pm.CurrentPage = pm.Pages[0];
			return pm;
		}

		/// <summary>
		/// Writes the scope's current document to path with a new ExportSkc.
		/// </summary>
		private static void Save(string path) => FileExchangeHost.Save(new ExportSkc(), path);

		private static string Write(TempDir dir, string text)
		{
			var path = dir["drawing.skc"];
			// Line endings are left as they are, so the file keeps those of the raw string literal
			// in this source.
			File.WriteAllText(path, text, FileExchangeHost.ShiftJis);
			return path;
		}

		[Fact]
		public void OpenSkcGivesOnePagePerSakraCadPage()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			// As the asserts read it, a text is a line count followed by lines behind ">"; a LAYER
			// gives flags, then its name; a SHEET gives flags and a scale as two numbers, then its
			// name; SHAPES names its layer and gives a shape count.
			var path = Write(dir, """
				SakraCad 1
				PAPER
				420 297 1
				PAGE
				1
				>Plan
				LAYER
				3
				1
				>Base
				LAYER
				0
				1
				>隠し
				SHEET
				3 1 1
				1
				>Main
				SHAPES
				1
				>Base
				2
				LINE
				000000FF 0.5 0 -
				10 20 110 70
				- 0 1 3
				CIRCLE
				00000000 0 0 S 00FF0000
				210 148.5 20 1 0
				PAGE
				1
				>Detail
				LAYER
				3
				1
				>L
				SHEET
				1 1 2
				1
				>S
				SHAPES
				1
				>L
				1
				MTEXT
				00000000 0 0 -
				10 287 50 10
				000000FF 5 0 0 0
				1
				>Arial
				2
				>Hello
				>world
				""");

			var pm = Open(path);

			// There is one page per PAGE block, titled by the text behind ">".
			Assert.Equal(new[] { "Plan", "Detail" }, pm.Pages.Select(p => p.Title));
			Assert.Equal((420.0, 297.0), (scope.Document.PaperSize.GetSize().Width, scope.Document.PaperSize.GetSize().Height));
			// Layer flags 3 give visible and printable, flags 0 give neither.
			Assert.Equal(new[] { ("Base", true, true), ("隠し", false, false) }, pm.Layers.Select(l => (l.Name, l.Visible, l.Printable)));
			var main = Assert.Single(pm.Sheets);
			// SHEET 3 1 1 gives scale 1 / 1 and a printed sheet.
			Assert.Equal(("Main", 1.0, true), (main.Name, main.GetScale(), main.Printable));
			var shapes = ShapesOf(pm, "Main", "Base");
			var line = (LineShape)shapes[0];
			// Worked point: file (10, 20) at scale 1 lies at (10 - 210, 20 - 148.5) = (-200,
			// -128.5), and (110, 70) lies at (-100, -78.5).
			Near(-200, -128.5, line.P0);
			Near(-100, -78.5, line.P1);
			// 000000FF is hex in 0x00BBGGRR order, so it is red.
			Assert.Equal((Red, 0.5f, ArrowType.OpenArrow), (line.LineStyle.Color, line.LineStyle.Width, line.EndArrowStyle.ArrowType));
			var circle = (CircleShape)shapes[1];
			// The file's paper centre (210, 148.5) maps to the program's origin; the fill "S
			// 00FF0000" is solid blue.
			Near(0, 0, circle.P0);
			Assert.Equal((20.0, Blue), (circle.Radius, ((FillSolid)circle.FillStyle.FillColor).Color));

			// Making the second page current swaps in that page's own sheets and layers.
			pm.CurrentPage = pm.Pages[1];
			var sheet = Assert.Single(pm.Sheets);
			// SHEET 1 1 2 gives scale 1 / 2 = 0.5 and a sheet that is not printed.
			Assert.Equal(("S", 0.5, false), (sheet.Name, sheet.GetScale(), sheet.Printable));
			var text = (TextShape)Assert.Single(ShapesOf(pm, "S", "L"));
			// At scale 0.5 the file point (10, 287) lies at (5 - 210, 143.5 - 148.5) = (-205, -5);
			// font height 5 halves to 2.5.
			Near(-205, -5, text.P0);
			Assert.Equal(("Hello\nworld", ShapeBasis.TopLeft, 2.5f, "Arial", Red),
				(text.Text, text.Basis, text.TextStyle.FontHeight, text.TextStyle.FontName, text.TextStyle.Color));
		}

		/// <summary>
		/// Page "Plan": layers "Base" and "Hidden" (hidden, not printed), sheets "Main" (1:2) and "Detail" (not
		/// printed); page "Second" with one line.
		/// </summary>
		private static (CadLayer Base, Sheet Main) CreateDrawing(PageManager pm)
		{
			// NewDocument resets the document before a page is added and made current.
			pm.NewDocument();
			pm.CurrentPage = pm.AddNewPage();
			pm.CurrentPage.Title = "Plan";
			// Clearing drops what the new page starts with, so only the two layers and two sheets
			// made here remain, in this order.
			pm.Sheets.Clear();
			pm.Layers.Clear();
			var baseLayer = pm.CreateNewLayer("Base");
			var hidden = pm.CreateNewLayer("Hidden");
			hidden.Visible = false;
			hidden.Printable = false;
			// Index -1 appends, so Base stays ahead of Hidden, as the round-trip assert expects.
			pm.InsertLayer(-1, baseLayer);
			pm.InsertLayer(-1, hidden);
			var main = pm.CreateNewSheet("Main");
			// Main is 1:2, so saved coordinates go through a scale that the round trip must undo.
			main.SetScale(0.5, true);
			var detail = pm.CreateNewSheet("Detail");
			// Detail keeps the default scale, which reads back as 1.
			detail.Printable = false;
			pm.InsertSheet(-1, main);
			pm.InsertSheet(-1, detail);
			return (baseLayer, main);
		}

		private static void AddSecondPage(PageManager pm)
		{
			// The shapes were put in memory directly: the page is saved before it is left.
			pm.SavePage(pm.CurrentPage!, true);
			// The new page starts with a sheet and a layer of its own, which Sheets[0] and
			// Layers[0] then name.
			var page = pm.AddNewPage();
			page.Title = "Second";
			pm.CurrentPage = page;
			pm.Sheets[0].GetShapes(pm.Layers[0]).Add(new LineShape { P0 = new CadPoint(1, 2), P1 = new CadPoint(3, 4) });
			// The second page is saved before it is left, like the first.
			pm.SavePage(page, true);
			// The first page is current again when the caller saves.
			pm.CurrentPage = pm.Pages[0];
		}

		private static byte[] Png()
		{
			// A 4 by 2 PNG with one red pixel; the round trip checks the image only by its size.
			using var bmp = new System.Drawing.Bitmap(4, 2);
			bmp.SetPixel(1, 1, System.Drawing.Color.Red);
			using var ms = new MemoryStream();
			bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
			return ms.ToArray();
		}

		[Fact]
		public void SaveAsSkcAndOpenAgainGivesTheSameShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			// A3 paper, so file and program coordinates differ by (210, 148.5).
			scope.Document.PaperSize = PaperSizeManager.PapaerSize_A3;
			var (baseLayer, main) = CreateDrawing(pm);
			var shapes = main.GetShapes(baseLayer);
			// Every shape type goes onto Main / Base in this order, and the read-back list must
			// keep that order.
			shapes.Add(new LineShape { P0 = new CadPoint(-50, -20), P1 = new CadPoint(30, 40), LineStyle = new LineStyle(Red, 0.35f, LineTypeManager.LineTypeDashed, 0) });
			shapes.Add(new CircleShape { P0 = new CadPoint(10, 10), Radius = 15, LineStyle = new LineStyle(Blue, 0, LineTypeManager.LineTypeSolid, 0),
				FillStyle = new FillStyle(new RadialGradient(new[] { new Gradient.GradientStop(0, Red), new Gradient.GradientStop(1, Blue) }, 0.25f, 0.75f)) });
			shapes.Add(new CircleShape { P0 = new CadPoint(60, -40), Radius = 20, Flatness = 0.5, Angle = 30 });
			shapes.Add(new ArcShape { P0 = new CadPoint(-30, 30), Radius = 10, StartAngle = 30, SweepAngle = 90 });
			var poly = new PolylineShape { IsClosed = true, FillStyle = new FillStyle(Green) };
			poly.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(20, 0), new CadPoint(20, 10) });
			shapes.Add(poly);
			var spline = new SplineShape();
			spline.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(10, 10), new CadPoint(20, 0) });
			shapes.Add(spline);
			var text = new TextShape { Text = "Hello\nworld", P0 = new CadPoint(0, -60), Basis = ShapeBasis.TopLeft, Angle = 30 };
			text.TextStyle.FontHeight = 5;
			text.TextStyle.Color = Red;
			text.TextStyle.IsFontBold = true;
			shapes.Add(text);
			var group = new GroupShape();
			group.Add(new LineShape { P0 = new CadPoint(1, 1), P1 = new CadPoint(2, 2) });
			group.Add(new CircleShape { P0 = new CadPoint(3, 3), Radius = 1 });
			shapes.Add(group);
			shapes.Add(new DimensionShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(40, 0), Direction = new CadPoint(0, 1), ExtensionLine0 = 10, ExtensionLine1 = 8, TextPosition = 0.25f, Text = "40" });
			shapes.Add(new RadiusShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(0, 10), Text = "R10" });
			shapes.Add(new DiameterShape { P0 = new CadPoint(-10, 0), P1 = new CadPoint(10, 0), TextPosition = 0.25f, Text = "D20" });
			shapes.Add(new AngleShape { P0 = new CadPoint(0, 0), Radius = 10, StartAngle = 30, SweepAngle = 90, ExtensionLine0 = 5, ExtensionLine1 = 5, Text = "90" });
			var leader = new LeaderShape { Text = "Note" };
			leader.Points.AddRange(new[] { new CadPoint(0, 0), new CadPoint(10, 10) });
			shapes.Add(leader);
			var balloon = new BalloonShape { Text = "1" };
			balloon.Points.AddRange(new[] { new CadPoint(0, 0), new CadPoint(-10, 10) });
			balloon.BalloonStyle.Radius = 5;
			shapes.Add(balloon);
			shapes.Add(new MarkerShape { P0 = new CadPoint(5, 5), MarkerStyle = new MarkerStyle("circle", 3) });
			shapes.Add(new ImageShape { Bytes = Png(), P0 = new CadPoint(50, 50), Width = 10, Height = 5 });
			AddSecondPage(pm);
			var path = dir["drawing.skc"];

			// Save writes both pages, and Open makes "Plan" current again.
			Save(path);
			var read = Open(path);

			Assert.Equal(new[] { "Plan", "Second" }, read.Pages.Select(p => p.Title));
			Assert.Equal(new[] { ("Base", true, true), ("Hidden", false, false) }, read.Layers.Select(l => (l.Name, l.Visible, l.Printable)));
			// Detail's scale 1 is the default, since CreateDrawing does not set it.
			Assert.Equal(new[] { ("Main", 0.5, true), ("Detail", 1.0, false) }, read.Sheets.Select(s => (s.Name, s.GetScale(), s.Printable)));
			var back = ShapesOf(read, "Main", "Base");
			Assert.Equal(new[] { "L", "C", "C", "A", "P", "S", "T", "G", "Dim", "Rad", "Dia", "Ang", "Lea", "Bal", "M", "Img" }, back.Select(s => s.ShortName));

			var line = (LineShape)back[0];
			Near(-50, -20, line.P0);
			Near(30, 40, line.P1);
			// The line type comes back by its name, "dashed".
			Assert.Equal((Red, 0.35f, "dashed"), (line.LineStyle.Color, line.LineStyle.Width, line.LineStyle.LineType.Name));
			var circle = (CircleShape)back[1];
			Near(10, 10, circle.P0);
			Assert.Equal((15.0, Blue), (circle.Radius, circle.LineStyle.Color));
			var radial = (RadialGradient)circle.FillStyle.FillColor;
			// The radial gradient's centre fractions survive; its stops are not checked.
			Assert.Equal((0.25f, 0.75f), (radial.X, radial.Y));
			var ellipse = (CircleShape)back[2];
			Assert.Equal((20.0, 0.5, 30.0), (ellipse.Radius, ellipse.Flatness, ellipse.Angle));
			var arc = (ArcShape)back[3];
			Near(-30, 30, arc.P0);
			// Angles are rounded to nine places so a tiny floating-point error does not fail the
			// check.
			Assert.Equal((10.0, 30.0, 90.0), (arc.Radius, arc.StartAngle, Math.Round(arc.SweepAngle, 9)));
			var readPoly = (PolylineShape)back[4];
			Assert.True(readPoly.IsClosed);
			Assert.Equal(Green, ((FillSolid)readPoly.FillStyle.FillColor).Color);
			// Each point is compared pairwise with the source polygon through PointEQ.
			Assert.True(readPoly.Points.Zip(poly.Points).All(p => CadPoint.PointEQ(p.First, p.Second)));
			var readSpline = (SplineShape)back[5];
			// The spline stays open and keeps its points.
			Assert.True(!readSpline.IsClosed && readSpline.Points.Zip(spline.Points).All(p => CadPoint.PointEQ(p.First, p.Second)));
			var readText = (TextShape)back[6];
			Near(0, -60, readText.P0);
			// The 30 degree text angle, bold face and horizontal writing come back with the text.
			Assert.Equal(("Hello\nworld", 5f, Red, 30.0, true, false), (readText.Text, readText.TextStyle.FontHeight, readText.TextStyle.Color,
				Math.Round(readText.Angle, 9), readText.TextStyle.IsFontBold, readText.TextStyle.IsTextVertical));
			var readGroup = (GroupShape)back[7];
			Assert.Equal(new[] { "L", "C" }, readGroup.Shapes.Select(s => s.ShortName));
			// Group members keep their own coordinates.
			Near(3, 3, ((CircleShape)readGroup.Shapes[1]).P0);
			var dim = (DimensionShape)back[8];
			Near(40, 0, dim.P1);
			// Both extension lengths and the text position come back with the shape.
			Assert.Equal(("40", 10.0, 8.0, 0.25f), (dim.Text, Math.Round(dim.ExtensionLine0, 9), Math.Round(dim.ExtensionLine1, 9), dim.TextPosition));
			Near(0, 1, dim.Direction);
			var radius = (RadiusShape)back[9];
			Near(0, 10, radius.P1);
			var diameter = (DiameterShape)back[10];
			Near(-10, 0, diameter.P0);
			Near(10, 0, diameter.P1);
			Assert.Equal(("D20", 0.25f), (diameter.Text, diameter.TextPosition));
			var angle = (AngleShape)back[11];
			Assert.Equal((10.0, 30.0, 90.0, 5.0), (angle.Radius, angle.StartAngle, Math.Round(angle.SweepAngle, 9), angle.ExtensionLine0));
			var readLeader = (LeaderShape)back[12];
			Assert.Equal("Note", readLeader.Text);
			Near(10, 10, readLeader.Points[1]);
			var readBalloon = (BalloonShape)back[13];
			Assert.Equal(("1", 5f), (readBalloon.Text, readBalloon.BalloonStyle.Radius));
			var marker = (MarkerShape)back[14];
			Near(5, 5, marker.P0);
			Assert.Equal(("circle", 3f), (marker.MarkerStyle.TypeName, marker.MarkerStyle.Size));
			var image = (ImageShape)back[15];
			Near(50, 50, image.P0);
			Assert.Equal((10.0, 5.0), (image.Width, image.Height));
			// The stored bytes still decode as a 4 by 2 image.
			using (var img = System.Drawing.Image.FromStream(new MemoryStream(image.Bytes!)))
			{
				Assert.Equal((4, 2), (img.Width, img.Height));
			}

			read.CurrentPage = read.Pages[1];
			// The second page holds one line, and its P1 (3, 4) comes back.
			var second = (LineShape)Assert.Single(read.Sheets[0].GetShapes(read.Layers[0]));
			Near(3, 4, second.P1);
		}

		[Fact]
		public void EveryArrowTypeOfSakraCadComesBack()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			var (baseLayer, main) = CreateDrawing(pm);
			// SakraCad has no filled box and no integral sign.
			var types = new[] { ArrowType.None, ArrowType.OpenArrow, ArrowType.UnfilledArrow, ArrowType.FilledArrow, ArrowType.Circle, ArrowType.FilledCircle, ArrowType.Box, ArrowType.Slash };
			foreach (var type in types)
			{
				// Each line carries only an end arrow of size 3, so shape order is the order of
				// the types.
				main.GetShapes(baseLayer).Add(new LineShape { P1 = new CadPoint(10, 0), EndArrowStyle = new ArrowStyle(type, 3f) });
			}
			var path = dir["arrows.skc"];

			Save(path);

			// The arrow types read back are compared as an ordered list.
			Assert.Equal(types, ShapesOf(Open(path), "Main", "Base").Cast<LineShape>().Select(l => l.EndArrowStyle.ArrowType));
		}

		[Fact]
		public void ColoursAreBgrWithMarksForNoColourAndConstructionLines()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			scope.Document.PaperSize = PaperSizeManager.PapaerSize_A3;
			var (baseLayer, main) = CreateDrawing(pm);
			main.SetScale(1, true);
			var shapes = main.GetShapes(baseLayer);
			// Opaque 0xFF123456 (red 0x12, green 0x34, blue 0x56) is written as 00563412.
			shapes.Add(new LineShape { LineStyle = new LineStyle(unchecked((int)0xFF123456), 0, LineTypeManager.LineTypeSolid, 0) });
			// Alpha 0 counts as no colour.
			shapes.Add(new LineShape { LineStyle = new LineStyle(0x00123456, 0, LineTypeManager.LineTypeSolid, 0) });
			// A construction line is written as 02000000.
			shapes.Add(new LineShape { LineStyle = new LineStyle { IsConstruction = true } });
			// A filled and an unfilled open polyline give the "S" and "-" fill fields.
			var filled = new PolylineShape { FillStyle = new FillStyle(Green) };
			filled.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(1, 0) });
			shapes.Add(filled);
			var unfilled = new PolylineShape();
			unfilled.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(1, 0) });
			shapes.Add(unfilled);
			var path = dir["colours.skc"];

			Save(path);
			// Attribute lines end in " -" when unfilled or contain " S " when solid-filled; split
			// on spaces, field 0 is the colour and fields 3 onward are the fill, in shape order.
			var attributes = File.ReadAllLines(path).Where(l => l.EndsWith(" -") || l.Contains(" S ")).Select(l => l.Split(' ')).ToArray();
			var read = ShapesOf(Open(path), "Main", "Base");

			// The file: 0x00BBGGRR, 0x01000000 for no colour, 0x02000000 for a construction line; no fill is "-".
			Assert.Equal(new[] { "00563412", "01000000", "02000000" }, attributes.Take(3).Select(a => a[0]));
			// Green 0xFF00FF00 in 0x00BBGGRR order is 0000FF00.
			Assert.Equal(new[] { "S", "0000FF00" }, attributes[3][3..]);
			Assert.Equal("-", attributes[4][3]);
			// Read back: opaque colours again, no colour as transparent white, a construction line black.
			var lines = read.Take(3).Select(s => ((LineShape)s).LineStyle).ToArray();
			Assert.Equal((unchecked((int)0xFF123456), 0x00FFFFFF), (lines[0].Color, lines[1].Color));
			Assert.True(lines[2].IsConstruction && !lines[0].IsConstruction);
			Assert.Equal(Green, ((FillSolid)((PolylineShape)read[3]).FillStyle.FillColor).Color);
			// A missing fill reads back as transparent white.
			Assert.Equal(0x00FFFFFF, ((FillSolid)((PolylineShape)read[4]).FillStyle.FillColor).Color);
		}

		/// <summary>
		/// What PluginManager shows of the loaded plug-in: the info's texts, from the plug-in's own resources.
		/// </summary>
		[Fact]
		public void PluginInfoTextsLoad()
		{
			// The summary text comes from the plug-in's resources.
			Assert.Equal("SakraCad (skc) import and export", new PluginInfo().Summary);
		}

		[Fact]
		public void BadFilesAreRefusedAndAddNoPage()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();

			// The text has no SakraCad header.
			Assert.Throws<InvalidDataException>(() => Open(Write(dir, "hello\nworld\n")));
			// Cut off inside a shape.
			Assert.Throws<InvalidDataException>(() => Open(Write(dir, "SakraCad 1\nPAPER\n420 297 1\nPAGE\n1\n>P\nLAYER\n3\n1\n>A\nSHEET\n3 1 1\n1\n>S\nSHAPES\n1\n>A\n1\nLINE\n00000000 0 0 -\n")));
			// A number that is none.
			Assert.Throws<InvalidDataException>(() => Open(Write(dir, "SakraCad 1\nPAPER\n420 x 1\n")));
			// None of the three failures leaves a page in the document.
			Assert.Empty(scope.Document.PageManager.Pages);
		}
	}
}
