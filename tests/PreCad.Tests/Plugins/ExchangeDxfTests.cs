/*
 * Tests of DXF open and save. Each test builds DXF text with Dxf or EntitiesFile, or builds a
 * drawing with CreateDrawing and saves it through ExportDxf. It then opens the file through
 * ImportDxf and checks the layers, sheet scale and shapes of the resulting PageManager. Every test
 * holds a DocumentScope and a TempDir for its lifetime. The xUnit "Document" collection keeps
 * these tests from running in parallel with the others that share the document.
 */
using System.Globalization;
using System.Text;
using CadMath2D;
using ExchangeDxf;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using Xunit;
using static PreCad.Tests.Hosts.FileExchangeHost;
using static PreCad.Tests.Model.Argb;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 010_ExchangeDxf: Open (ImportDxf through PluginFileReader, as FileController.OpenFileAsync runs it:
	/// CadDocument.Load, then the imported page is made current) and Save As (ExportDxf through the export
	/// host, as FileController.SaveFile runs it: CadDocument.Save).
	/// </summary>
	[Collection("Document")]
	public class ExchangeDxfTests
	{
		/// <summary>
		/// A DXF text from lines "code value" (the value may hold spaces).
		/// </summary>
		private static string Dxf(params string[] parts)
		{
			var sb = new StringBuilder();
			// Joining the parts and splitting again lets a raw literal hold many pairs; blank
			// lines are dropped and each line's indentation trimmed, so every entry is "code
			// value".
			foreach (var line in string.Join('\n', parts).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				// The first space ends the group code; any later spaces stay in the value.
				var i = line.IndexOf(' ');
				// Each pair becomes two lines, code then value, as DXF groups are stored; "1
				// Hello" gives "1\nHello\n".
				sb.Append(line[..i]).Append('\n').Append(line[(i + 1)..]).Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>
		/// A header whose extents are the A4 paper around the origin (so the sheet stays 1:1 and nothing moves),
		/// and the tables: line type DASHED (12, -3), layers "0", "Walls" (red, dashed, 0.35) and "Hidden" (off,
		/// not plotted).
		/// </summary>
		private const string HeaderAndTables = """
			0 SECTION
			2 HEADER
			9 $ACADVER
			1 AC1018
			9 $EXTMIN
			10 -148.5
			20 -105
			9 $EXTMAX
			10 148.5
			20 105
			0 ENDSEC
			0 SECTION
			2 TABLES
			0 TABLE
			2 LTYPE
			0 LTYPE
			2 CONTINUOUS
			73 0
			0 LTYPE
			2 DASHED
			73 2
			40 15
			49 12
			49 -3
			0 ENDTAB
			0 TABLE
			2 LAYER
			0 LAYER
			2 0
			62 7
			6 CONTINUOUS
			0 LAYER
			2 Walls
			62 1
			6 DASHED
			370 35
			0 LAYER
			2 Hidden
			62 -7
			6 CONTINUOUS
			290 0
			0 ENDTAB
			0 ENDSEC
			""";

		/// <summary>
		/// A new ImportDxf is handed to the host for each open, which returns the page manager
		/// holding the imported page.
		/// </summary>
		private static PageManager Open(string path) => FileExchangeHost.Open(new ImportDxf(), path);

		/// <summary>
		/// One file holding each entity kind the importer turns into a shape, plus a dimension and
		/// a block insert, checked shape by shape.
		/// </summary>
		[Fact]
		public void OpenDxfGivesSheetLayersAndShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			// Block B1 holds a line with colour 0, which in DXF means ByBlock, and a circle of
			// radius 2; *D1 holds what the DIMENSION shows.
			File.WriteAllText(dir["drawing.dxf"], Dxf(HeaderAndTables, """
				0 SECTION
				2 BLOCKS
				0 BLOCK
				8 0
				2 B1
				10 0
				20 0
				0 LINE
				8 0
				62 0
				10 0
				20 0
				11 10
				21 0
				0 CIRCLE
				8 0
				10 0
				20 0
				40 2
				0 ENDBLK
				8 0
				0 BLOCK
				8 0
				2 *D1
				10 0
				20 0
				0 LINE
				8 0
				10 -50
				20 -90
				11 50
				21 -90
				0 TEXT
				8 0
				10 -5
				20 -88
				40 3.5
				1 100
				0 ENDBLK
				8 0
				0 ENDSEC
				0 SECTION
				2 ENTITIES
				0 LINE
				8 Walls
				10 -100
				20 -50
				11 0
				21 -50
				0 LWPOLYLINE
				8 Walls
				62 3
				6 CONTINUOUS
				370 50
				90 3
				70 1
				10 0
				20 0
				10 40
				20 0
				10 40
				20 30
				0 CIRCLE
				8 0
				62 5
				10 50
				20 50
				40 25
				0 ARC
				8 0
				10 -50
				20 50
				40 20
				50 350
				51 10
				0 ELLIPSE
				8 0
				10 100
				20 -50
				11 0
				21 30
				40 0.5
				41 0
				42 6.283185307179586
				0 TEXT
				8 0
				10 -120
				20 80
				40 5
				1 Hello
				50 30
				72 1
				11 -100
				21 80
				0 MTEXT
				8 0
				10 0
				20 80
				40 4
				1 {\W0.8;Multi}\Pline
				71 5
				0 DIMENSION
				8 0
				2 *D1
				10 0
				20 0
				0 INSERT
				8 0
				2 B1
				10 100
				20 50
				41 2
				42 2
				50 90
				62 4
				0 ENDSEC
				0 EOF
				"""));

			var pm = Open(dir["drawing.dxf"]);

			// The header extents are exactly A4 around the origin, so one sheet is made at scale
			// 1.
			Assert.Single(pm.Sheets);
			Assert.Equal(1.0, pm.Sheets[0].GetScale());
			// Layers come back in table order.
			Assert.Equal(new[] { "0", "Walls", "Hidden" }, pm.Layers.Select(l => l.Name));
			var walls = pm.Layers[1];
			// Colour 1 is red, DASHED maps to "dashed", and lineweight 370 is in hundredths of a
			// millimetre, so 35 gives 0.35.
			Assert.Equal((Red, "dashed", 0.35f), (walls.Color, walls.LineType.Name, walls.LineWidth));
			// A negative colour index marks a layer off, and 290 0 marks it not plotted.
			Assert.Equal((false, false), (pm.Layers[2].Visible, pm.Layers[2].Printable));

			var (line, poly) = ((LineShape)ShapesOf(pm, "Walls")[0], (PolylineShape)ShapesOf(pm, "Walls")[1]);
			Assert.Equal((-100.0, -50.0, 0.0, -50.0), (line.P0.X, line.P0.Y, line.P1.X, line.P1.Y));
			// The line has no 62, 6 or 370 group, so colour, type and width all follow the layer.
			Assert.True(line.LineStyle.IsColorByLayer && line.LineStyle.IsTypeByLayer && line.LineStyle.IsWidthByLayer);
			Assert.Equal(new[] { (0.0, 0.0), (40.0, 0.0), (40.0, 30.0) }, poly.Points.Select(p => (p.X, p.Y)));
			// The LWPOLYLINE's own groups override the layer: 70 1 closes it, 62 3 is green, 370
			// 50 gives 0.5, and CONTINUOUS reads as "solid".
			Assert.Equal((true, Green, 0.5f, "solid"), (poly.IsClosed, poly.LineStyle.Color, poly.LineStyle.Width, poly.LineStyle.LineType.Name));

			var shapes = ShapesOf(pm, "0");
			// The ellipse also becomes a CircleShape; TEXT and MTEXT both give T; DIMENSION and
			// INSERT both give groups.
			Assert.Equal(new[] { "C", "A", "C", "T", "T", "G", "G" }, shapes.Select(s => s.ShortName));
			var circle = (CircleShape)shapes[0];
			Assert.Equal((50.0, 50.0, 25.0, Blue), (circle.P0.X, circle.P0.Y, circle.Radius, circle.LineStyle.Color));
			var arc = (ArcShape)shapes[1];
			// Start 350 and end 10 give a sweep of 20 across 0 degrees.
			Assert.Equal((20.0, 350.0, 20.0), (arc.Radius, Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9)));
			var ellipse = (CircleShape)shapes[2];
			// The major axis end (0, 30) gives radius 30 at 90 degrees, and the ratio 0.5 becomes
			// Flatness.
			Assert.Equal((30.0, 0.5), (ellipse.Radius, ellipse.Flatness));
			Assert.Equal(90.0, ellipse.Angle, 9);
			var text = (TextShape)shapes[3];
			// Horizontal alignment 72 1 centres the text on its second point, so P0.X is -100 from
			// group 11, not -120.
			Assert.Equal(("Hello", ShapeBasis.BottomCenter, -100.0, 30.0, 5f), (text.Text, text.Basis, text.P0.X, Math.Round(text.Angle, 9), text.TextStyle.FontHeight));
			var mtext = (TextShape)shapes[4];
			// \W0.8 sets the width scale, \P becomes a newline, and attachment 71 5 (middle
			// centre) gives Center.
			Assert.Equal(("Multi\nline", ShapeBasis.Center, 0.8f), (mtext.Text, mtext.Basis, mtext.TextStyle.FontWidthScale));

			var dimension = (GroupShape)shapes[5];
			// The dimension's group is built from the contents of its block *D1.
			Assert.Equal(new[] { "L", "T" }, dimension.Shapes.Select(s => s.ShortName));
			Assert.Equal("100", ((TextShape)dimension.Shapes[1]).Text);

			// The insert: scaled by 2, turned by 90 degrees, moved to (100, 50); the ByBlock line takes its colour.
			var insert = (GroupShape)shapes[6];
			var (blockLine, blockCircle) = ((LineShape)insert.Shapes[0], (CircleShape)insert.Shapes[1]);
			// The block line (0,0)-(10,0) is doubled to (0,0)-(20,0), turned 90 degrees to
			// (0,0)-(0,20), then moved to (100,50)-(100,70); rounding removes the cosine residue.
			Assert.Equal((100.0, 50.0, 100.0, 70.0), (Math.Round(blockLine.P0.X, 9), blockLine.P0.Y, Math.Round(blockLine.P1.X, 9), Math.Round(blockLine.P1.Y, 9)));
			Assert.Equal(Cyan, blockLine.LineStyle.Color);
			// Radius 2 times scale 2.
			Assert.Equal(4.0, blockCircle.Radius, 9);
		}

		[Fact]
		public void ClosedPolylineKeepsItsFlagAndColourOverThoseOfItsVertices()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			// The POLYLINE header carries green (62 3) and closed (70 1), while each VERTEX
			// carries red and 70 0.
			File.WriteAllText(dir["drawing.dxf"], Dxf(HeaderAndTables, """
				0 SECTION
				2 ENTITIES
				0 POLYLINE
				8 Walls
				62 3
				66 1
				70 1
				0 VERTEX
				8 Walls
				62 1
				10 0
				20 0
				70 0
				0 VERTEX
				8 Walls
				62 1
				10 40
				20 0
				70 0
				0 VERTEX
				8 Walls
				62 1
				10 40
				20 30
				70 0
				0 SEQEND
				8 Walls
				0 ENDSEC
				0 EOF
				"""));

			var poly = (PolylineShape)Assert.Single(ShapesOf(Open(dir["drawing.dxf"]), "Walls"));

			Assert.Equal(new[] { (0.0, 0.0), (40.0, 0.0), (40.0, 30.0) }, poly.Points.Select(p => (p.X, p.Y)));
			// Green and closed come from the header, not from the red, open vertices.
			Assert.Equal((true, Green), (poly.IsClosed, poly.LineStyle.Color));
		}

		/// <summary>
		/// Layers "Base" and "図面" (green, 0.5 wide, not plotted) on one sheet of the given scale.
		/// </summary>
		private static (CadLayer Base, CadLayer Plan) CreateDrawing(PageManager pm, double scale)
		{
			// NewDocument and a new current page come first; the default sheets and layers are
			// then cleared so the drawing holds only what follows.
			pm.NewDocument();
			pm.CurrentPage = pm.AddNewPage();
			pm.Sheets.Clear();
			pm.Layers.Clear();
			var baseLayer = pm.CreateNewLayer("Base");
			var plan = pm.CreateNewLayer("図面");
			plan.Color = Green;
			plan.LineWidth = 0.5f;
			plan.Printable = false;
			// Base is inserted before the plan layer, which is why they read back in that order
			// after layer "0".
			pm.InsertLayer(-1, baseLayer);
			pm.InsertLayer(-1, plan);
			var sheet = pm.CreateNewSheet("Main");
			sheet.SetScale(scale, true);
			pm.InsertSheet(-1, sheet);
			return (baseLayer, plan);
		}

		/// <summary>
		/// A new ExportDxf is handed to the host for each save.
		/// </summary>
		private static void Save(string path) => FileExchangeHost.Save(new ExportDxf(), path);

		[Fact]
		public void SaveAsDxfAndReadBackGivesTheSameShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			var (baseLayer, plan) = CreateDrawing(pm, 1);
			var shapes = pm.Sheets[0].GetShapes(baseLayer);
			// An explicit colour, width and dashed type on one line, to check each survives
			// alongside the by-layer polyline that follows.
			shapes.Add(new LineShape { P0 = new CadPoint(-50, -20), P1 = new CadPoint(30, 40), LineStyle = new LineStyle(Red, 0.35f, LineTypeManager.LineTypeDashed, 0) });
			var poly = new PolylineShape { IsClosed = true, LineStyle = new LineStyle { IsColorByLayer = true, IsTypeByLayer = true, IsWidthByLayer = true } };
			poly.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(20, 0), new CadPoint(20, 10) });
			shapes.Add(poly);
			shapes.Add(new CircleShape { P0 = new CadPoint(10, 10), Radius = 15, LineStyle = new LineStyle(Blue, 0, LineTypeManager.LineTypeSolid, 0) });
			shapes.Add(new ArcShape { P0 = new CadPoint(-30, 30), Radius = 10, StartAngle = 30, SweepAngle = 90 });
			// A CircleShape with Flatness 0.5 is an ellipse, turned 30 degrees.
			shapes.Add(new CircleShape { P0 = new CadPoint(60, -40), Radius = 20, Flatness = 0.5, Angle = 30 });
			shapes.Add(new ArcShape { P0 = new CadPoint(0, -30), Radius = 10, StartAngle = 90, SweepAngle = -60 });
			// Flatness 2 makes this ellipse arc twice as tall as it is wide.
			var tallArc = new ArcShape { P0 = new CadPoint(40, 40), Radius = 10, Flatness = 2, StartAngle = 0, SweepAngle = 90 };
			shapes.Add(tallArc);
			var text = new TextShape { Text = "Hello", P0 = new CadPoint(0, -60) };
			text.TextStyle.FontHeight = 5;
			pm.Sheets[0].GetShapes(plan).Add(text);
			var path = dir["drawing.dxf"];

			Save(path);
			var written = File.ReadAllText(path);
			var read = Open(path);

			// AC1021 is the version code the writer puts in $ACADVER.
			Assert.Contains("AC1021", written);
			// Layer "0", which every DXF has, comes first.
			Assert.Equal(new[] { "0", "Base", "図面" }, read.Layers.Select(l => l.Name));
			var readPlan = read.Layers[2];
			// The plan layer's colour, width and not-printable flag survive the round trip.
			Assert.Equal((Green, 0.5f, false), (readPlan.Color, readPlan.LineWidth, readPlan.Printable));
			var back = ShapesOf(read, "Base");
			// The ellipse comes back as C; the text lies on the other layer, so Base holds seven
			// shapes.
			Assert.Equal(new[] { "L", "P", "C", "A", "C", "A", "A" }, back.Select(s => s.ShortName));
			var line = (LineShape)back[0];
			Assert.True(CadPoint.PointEQ(line.P0, new CadPoint(-50, -20)) && CadPoint.PointEQ(line.P1, new CadPoint(30, 40)));
			Assert.Equal((Red, 0.35f, "dashed"), (line.LineStyle.Color, line.LineStyle.Width, line.LineStyle.LineType.Name));
			var readPoly = (PolylineShape)back[1];
			Assert.True(readPoly.IsClosed && readPoly.LineStyle.IsColorByLayer && readPoly.LineStyle.IsTypeByLayer && readPoly.LineStyle.IsWidthByLayer);
			Assert.True(readPoly.Points.Zip(poly.Points).All(p => CadPoint.PointEQ(p.First, p.Second)));
			var circle = (CircleShape)back[2];
			Assert.Equal((10.0, 10.0, 15.0, Blue), (Math.Round(circle.P0.X, 9), Math.Round(circle.P0.Y, 9), circle.Radius, circle.LineStyle.Color));
			var arc = (ArcShape)back[3];
			Assert.Equal((10.0, 30.0, 90.0), (arc.Radius, Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9)));
			var ellipse = (CircleShape)back[4];
			Assert.Equal((20.0, 0.5, 30.0), (Math.Round(ellipse.Radius, 9), Math.Round(ellipse.Flatness, 9), Math.Round(ellipse.Angle, 9)));
			// DXF arcs run counter-clockwise: the arc drawn clockwise comes back from its other end.
			var reversed = (ArcShape)back[5];
			// Start 90 with sweep -60 ends at 30, so it reads back as start 30 with sweep 60.
			Assert.Equal((30.0, 60.0), (Math.Round(reversed.StartAngle, 9), Math.Round(reversed.SweepAngle, 9)));
			// The arc of an ellipse taller than wide is written about its longer axis and keeps its ends.
			var readTall = (ArcShape)back[6];
			Assert.True(CadPoint.PointEQ(readTall.GetStartPoint(), tallArc.GetStartPoint()) && CadPoint.PointEQ(readTall.GetEndPoint(), tallArc.GetEndPoint()));
			var readText = (TextShape)Assert.Single(ShapesOf(read, "図面"));
			Assert.Equal(("Hello", 5f, 0.0, -60.0), (readText.Text, readText.TextStyle.FontHeight, Math.Round(readText.P0.X, 9), Math.Round(readText.P0.Y, 9)));
		}

		[Fact]
		public void TextOfTwoLinesIsSavedAsOneMTextAndTheShapeAfterItStays()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			var (baseLayer, _) = CreateDrawing(pm, 1);
			var shapes = pm.Sheets[0].GetShapes(baseLayer);
			// A two-line text, top-left based and turned, is written as one MTEXT.
			var text = new TextShape { Text = "AB\nCD", P0 = new CadPoint(10, 20), Basis = ShapeBasis.TopLeft, Angle = 30 };
			text.TextStyle.FontHeight = 5;
			shapes.Add(text);
			shapes.Add(new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(30, 40) });
			var path = dir["text.dxf"];

			Save(path);
			var back = ShapesOf(Open(path), "Base");

			// The line after the MTEXT must still be read as its own entity.
			Assert.Equal(new[] { "T", "L" }, back.Select(s => s.ShortName));
			var readText = (TextShape)back[0];
			Assert.Equal(("AB\nCD", ShapeBasis.TopLeft, 30.0, 5f, 10.0, 20.0), (readText.Text, readText.Basis, Math.Round(readText.Angle, 9),
				readText.TextStyle.FontHeight, Math.Round(readText.P0.X, 9), Math.Round(readText.P0.Y, 9)));
			Assert.True(CadPoint.PointEQ(((LineShape)back[1]).P1, new CadPoint(30, 40)));
		}

		/// <summary>
		/// The header, the layer table with layer "0" only, and ENTITIES holding the given records.
		/// </summary>
		private static string EntitiesFile(string header, string entities) => Dxf("0 SECTION\n2 HEADER", header, """
			0 ENDSEC
			0 SECTION
			2 TABLES
			0 TABLE
			2 LAYER
			0 LAYER
			2 0
			62 7
			0 ENDTAB
			0 ENDSEC
			0 SECTION
			2 ENTITIES
			""", entities, "0 ENDSEC\n0 EOF");

		[Fact]
		public void SheetScaleBecomesDrawingUnitsAndExtentsGiveItBack()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			// Scale 0.01 is 1:100.
			var (baseLayer, _) = CreateDrawing(pm, 0.01);
			pm.Sheets[0].GetShapes(baseLayer).Add(new CircleShape { P0 = new CadPoint(10.125, 20), Radius = 5 });
			var path = dir["scale.dxf"];

			// 1:100: paper millimetres centred on the paper become drawing units from the paper's corner, and
			// numbers are written and read with '.' in any culture.
			var culture = CultureInfo.CurrentCulture;
			// de-DE uses a comma as the decimal separator, so a culture-bound formatter would
			// write 10,125; the finally restores the culture even if Save or Open throws.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			List<string> lines;
			PageManager read;
			try
			{
				Save(path);
				lines = File.ReadAllLines(path).Select(l => l.Trim()).ToList();
				read = Open(path);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			// Lines alternate between code and value, so the value of the nth group after the
			// name's line sits 2n lines further on.
			string After(string name, int n = 1) => lines[lines.IndexOf(name) + 2 * n];
			// 297 x 210 mm at 1:100 gives 29700 x 21000 drawing units, and $LTSCALE is 100.
			Assert.Equal(("29700", "21000", "100"), (After("$EXTMAX"), After("$EXTMAX", 2), After("$LTSCALE")));
			var circle = lines.IndexOf("AcDbCircle");
			// Centre (10.125, 20) shifted by the half paper (148.5, 105) gives (158.625, 125), and
			// times 100 gives (15862.5, 12500); radius 5 gives 500.
			Assert.Equal(new[] { 15862.5, 12500, 500 }, new[] { lines[circle + 2], lines[circle + 4], lines[circle + 6] }.Select(v => Math.Round(double.Parse(v, CultureInfo.InvariantCulture), 6)));

			// The extents fit the paper at 1:100 again, and the drawing's centre comes back to the origin.
			Assert.Equal(0.01, read.Sheets[0].GetScale());
			var back = (CircleShape)Assert.Single(ShapesOf(read, "Base"));
			Assert.Equal((10.125, 20.0, 5.0), (Math.Round(back.P0.X, 9), Math.Round(back.P0.Y, 9), Math.Round(back.Radius, 9)));

			// Without $EXTMIN/$EXTMAX the shapes' own extents are centred and fitted: 594 x 420 on A4 is 1:2.
			File.WriteAllText(path, EntitiesFile("9 $ACADVER\n1 AC1018", """
				0 LWPOLYLINE
				8 0
				70 1
				10 1000
				20 1000
				10 1594
				20 1000
				10 1594
				20 1420
				10 1000
				20 1420
				"""));
			// The opened drawing is read through pm, the scope document's page manager.
			Open(path);
			var poly = (PolylineShape)Assert.Single(ShapesOf(pm, "0"));
			// The polyline spans 594 x 420, twice the A4 paper, so the scale is 0.5; its centre
			// (1297, 1210) moves to the origin.
			Assert.Equal(0.5, pm.Sheets[0].GetScale());
			Assert.Equal(new[] { (-148.5, -105.0), (148.5, -105.0), (148.5, 105.0), (-148.5, 105.0) }, poly.Points.Select(p => (Math.Round(p.X, 9), Math.Round(p.Y, 9))));
		}

		[Fact]
		public void ColourIndexesFollowTheTableAndSaveAsTheNearestIndex()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var path = dir["colours.dxf"];
			// Codes 1 and 5, 11 (the first lightened hue), 250 (the first grey), 255 (white, kept as black), 256 (by
			// layer).
			File.WriteAllText(path, EntitiesFile("9 $EXTMIN\n10 -148.5\n20 -105\n9 $EXTMAX\n10 148.5\n20 105", string.Concat(
				new[] { 1, 5, 11, 250, 255, 256 }.Select(c => $"0 LINE\n8 0\n62 {c}\n11 10\n"))));

			var lines = ShapesOf(Open(path), "0").Cast<LineShape>().ToList();

			// The sixth line, index 256, is checked separately because it carries no colour of its
			// own.
			Assert.Equal(new[] { Red, Blue, unchecked((int)0xFFFF7F7F), unchecked((int)0xFF333333), Black }, lines.Take(5).Select(l => l.LineStyle.Color));
			Assert.True(lines[5].LineStyle.IsColorByLayer);

			// Saving: a colour outside the table goes out as its nearest index; a transparent line is not written.
			var pm = scope.Document.PageManager;
			// CreateDrawing starts a new document in the same page manager, replacing the opened
			// one.
			var (baseLayer, _) = CreateDrawing(pm, 1);
			var shapes = pm.Sheets[0].GetShapes(baseLayer);
			// 0xFFFF8080 is in no table entry; its nearest index reads back as 0xFFFF7F7F.
			shapes.Add(new LineShape { P1 = new CadPoint(10, 0), LineStyle = new LineStyle(unchecked((int)0xFFFF8080), 0, LineTypeManager.LineTypeSolid, 0) });
			// Alpha 0 makes this line transparent, so only the first line remains after the
			// reopen.
			shapes.Add(new LineShape { P1 = new CadPoint(20, 0), LineStyle = new LineStyle(0x00FF0000, 0, LineTypeManager.LineTypeSolid, 0) });
			Save(path);
			var back = Assert.Single(ShapesOf(Open(path), "Base"));
			Assert.Equal(unchecked((int)0xFFFF7F7F), ((LineShape)back).LineStyle.Color);
		}

		[Fact]
		public void BadFileFailsAndTruncatedFileKeepsWhatWasRead()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var path = dir["bad.dxf"];

			// Not a drawing: no layer table, so nothing could be read.
			File.WriteAllText(path, "hello\nworld\n");
			// The import throws FileFormatException and adds no page.
			Assert.Throws<FileFormatException>(() => Open(path));
			Assert.Empty(scope.Document.PageManager.Pages);

			// Cut off in the middle of a group after a whole LINE: the line is kept; a line on a layer the table
			// lacks is dropped.
			var whole = EntitiesFile("9 $EXTMIN\n10 -148.5\n20 -105\n9 $EXTMAX\n10 148.5\n20 105",
				"0 LINE\n8 Nowhere\n11 5\n0 LINE\n8 0\n11 10\n21 20\n0 CIRCLE\n8 0\n10 5\n");
			// The cut ends on the CIRCLE's "0" code with no value; before it, the LINE on
			// "Nowhere" is dropped and the LINE ending at (10, 20) is kept.
			File.WriteAllText(path, whole[..whole.IndexOf("CIRCLE")]);
			var line = (LineShape)Assert.Single(ShapesOf(Open(path), "0"));
			Assert.Equal((10.0, 20.0), (line.P1.X, line.P1.Y));
		}

		[Fact]
		public void FileBeforeAutoCad2007IsReadAsShiftJis()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var path = dir["sjis.dxf"];
			// AC1015 is older than AC1021, so the file is decoded as Shift-JIS.
			var text = EntitiesFile("9 $ACADVER\n1 AC1015\n9 $EXTMIN\n10 -148.5\n20 -105\n9 $EXTMAX\n10 148.5\n20 105",
				"0 TEXT\n8 0\n40 5\n1 図面\n");
			// Written in Shift-JIS, the only encoding that decodes "図面" correctly here.
			File.WriteAllText(path, text, FileExchangeHost.ShiftJis);

			var read = (TextShape)Assert.Single(ShapesOf(Open(path), "0"));

			Assert.Equal("図面", read.Text);
			// The same text marked AC1021 and written as UTF-8 without a byte order mark must read
			// back equally.
			File.WriteAllText(path, text.Replace("AC1015", "AC1021"), new UTF8Encoding(false));
			Assert.Equal("図面", ((TextShape)Assert.Single(ShapesOf(Open(path), "0"))).Text);
		}
	}
}
