using CadMath2D;
using ExchangeHpgl;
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
	/// 007_ExchangeHpgl: Open (ImportHPGL through PluginFileReader, as FileController.OpenFileAsync runs it:
	/// CadDocument.Load, then the imported page is made current) and Save As (ExportHpgl through the export
	/// host, as FileController.SaveFile runs it: CadDocument.Save). The plots are A4 (297 x 210): plotter
	/// unit 0.025 mm, plotter origin at the paper's lower left corner = (-148.5, -105) in the drawing.
	/// </summary>
	[Collection("Document")]
	public class ExchangeHpglTests
	{
		private const string ETX = "\u0003";

		/// <summary>
		/// A point in plotter units as it lies in the drawing.
		/// </summary>
		private static CadPoint Plot(double x, double y) => new(x * 0.025 - 148.5, y * 0.025 - 105);

		private static PageManager Open(string path) => FileExchangeHost.Open(new ImportHPGL(), path);

		private static PageManager OpenPlot(TempDir dir, string plot, string name = "plot.hpgl")
		{
			File.WriteAllText(dir[name], plot);
			return Open(dir[name]);
		}

		[Fact]
		public void OpenHpglGivesOneLayerPerPenAndItsShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenPlot(dir, string.Join("\r\n",
				// Pen 1: absolute moves with the pen down, then a relative one.
				"IN;SP1;PA;PU400,400;PD800,400,800,800;PR-400,0;PU;",
				// Pen 2: a circle round the pen, an arc from the pen round (2400, 2000).
				"SP2;PA2000,2000;CI400;PU2800,2000;PD;AA2400,2000,90;PU;",
				// Pen 3: outline and filled rectangles, outline and filled wedges.
				"SP3;PA4000,2000;EA4400,2400;RA4800,2800;EW400,0,90;WG400,180,-90;",
				// Pen 1 again: a label 3 x 5 mm, written upwards, its top left corner at the pen.
				"SP1;PU400,4000;SI0.3,0.5;LO3;DI0,1;LBHello" + ETX,
				"PU0,0;SP0;"), "plot.hgl");

			Assert.Equal(new[] { ("1", Blue), ("2", Red), ("3", Magenta) }, pm.Layers.Select(l => (l.Name, l.Color)));

			var pen1 = ShapesOf(pm, "1");
			Assert.Equal(new[] { "L", "L", "L", "T" }, pen1.Select(s => s.ShortName));
			var lines = pen1.Take(3).Cast<LineShape>().ToList();
			Near(Plot(400, 400), lines[0].P0);
			Near(Plot(800, 400), lines[0].P1);
			Near(Plot(800, 800), lines[1].P1);
			Near(Plot(400, 800), lines[2].P1);
			var text = (TextShape)pen1[3];
			Assert.Equal(("Hello", ShapeBasis.TopLeft, 90.0, 5f, 0.6f), (text.Text, text.Basis, Math.Round(text.Angle, 9), text.TextStyle.FontHeight, (float)Math.Round(text.TextStyle.FontWidthScale, 6)));
			Near(Plot(400, 4000), text.P0);

			var pen2 = ShapesOf(pm, "2");
			Assert.Equal(new[] { "C", "A" }, pen2.Select(s => s.ShortName));
			var circle = (CircleShape)pen2[0];
			Near(Plot(2000, 2000), circle.P0);
			Assert.Equal((10.0, 1.0), (circle.Radius, circle.Flatness));
			var arc = (ArcShape)pen2[1];
			Near(Plot(2400, 2000), arc.P0);
			Assert.Equal((10.0, 0.0, 90.0), (Math.Round(arc.Radius, 9), Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9)));

			var pen3 = ShapesOf(pm, "3").Cast<PolylineShape>().ToList();
			Assert.Equal(4, pen3.Count);
			Assert.All(pen3, p => Assert.True(p.IsClosed));
			// The outline rectangle is drawn with the pen; the filled one only fills, in the layer's colour.
			Assert.Equal(new[] { Plot(4000, 2000), Plot(4400, 2000), Plot(4400, 2400), Plot(4000, 2400) }.Select(p => (p.X, p.Y)),
				pen3[0].Points.Select(p => (Math.Round(p.X, 9), Math.Round(p.Y, 9))));
			Assert.False(pen3[0].FillStyle.FillColor is FillByLayer);
			Assert.True(pen3[1].FillStyle.FillColor is FillByLayer && pen3[1].LineStyle.Color == 0x00FFFFFF);
			Near(Plot(4800, 2800), pen3[1].Points[2]);
			// The wedges: the arc from 0 to 90 degrees closed through the centre; the filled one from 180 back to 90.
			Near(Plot(4400, 2000), pen3[2].Points[0]);
			Near(Plot(4000, 2400), pen3[2].Points[^2]);
			Near(Plot(4000, 2000), pen3[2].Points[^1]);
			Assert.True(pen3[3].FillStyle.FillColor is FillByLayer);
			Near(Plot(3600, 2000), pen3[3].Points[0]);
			Near(Plot(4000, 2400), pen3[3].Points[^2]);
		}

		private static void Save(string path) => FileExchangeHost.Save(new ExportHpgl(), path);

		[Fact]
		public void SaveAsHpglAndReadBackGivesTheSameShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			pm.NewDocument();
			pm.CurrentPage = pm.AddNewPage();
			pm.Sheets.Clear();
			pm.Layers.Clear();
			var outline = pm.CreateNewLayer("Outline");
			var notes = pm.CreateNewLayer("Notes");
			pm.InsertLayer(-1, outline);
			pm.InsertLayer(-1, notes);
			var sheet = pm.CreateNewSheet("Main");
			pm.InsertSheet(-1, sheet);
			var shapes = sheet.GetShapes(outline);
			shapes.Add(new LineShape { P0 = new CadPoint(-50, -20), P1 = new CadPoint(30, 40) });
			var poly = new PolylineShape { IsClosed = true };
			poly.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(20, 0), new CadPoint(20, 10) });
			shapes.Add(poly);
			shapes.Add(new CircleShape { P0 = new CadPoint(10, 10), Radius = 15 });
			shapes.Add(new ArcShape { P0 = new CadPoint(-30, 30), Radius = 10, StartAngle = 30, SweepAngle = 90 });
			var text = new TextShape { Text = "Hello", P0 = new CadPoint(0, -60), Angle = 30, Basis = ShapeBasis.TopLeft };
			text.TextStyle.FontHeight = 5;
			sheet.GetShapes(notes).Add(text);
			var path = dir["drawing.hpgl"];

			Save(path);
			var written = File.ReadAllText(path);
			var read = Open(path);

			Assert.StartsWith("IN;", written);
			Assert.Contains("CI600;", written);
			Assert.Contains("LBHello" + ETX, written);
			// One pen per layer, from pen 1.
			Assert.Equal(new[] { "1", "2" }, read.Layers.Select(l => l.Name));
			var back = ShapesOf(read, "1");
			Assert.Equal(new[] { "L", "L", "L", "L", "C", "A" }, back.Select(s => s.ShortName));
			var line = (LineShape)back[0];
			Near(new CadPoint(-50, -20), line.P0);
			Near(new CadPoint(30, 40), line.P1);
			// The closed polyline comes back as its three edges.
			Assert.Equal(new[] { (0.0, 0.0, 20.0, 0.0), (20, 0, 20, 10), (20, 10, 0, 0) },
				back.Skip(1).Take(3).Cast<LineShape>().Select(l => (Math.Round(l.P0.X, 6), Math.Round(l.P0.Y, 6), Math.Round(l.P1.X, 6), Math.Round(l.P1.Y, 6))));
			var circle = (CircleShape)back[4];
			Near(new CadPoint(10, 10), circle.P0);
			Assert.Equal(15.0, circle.Radius, 6);
			var arc = (ArcShape)back[5];
			Near(new CadPoint(-30, 30), arc.P0);
			// The arc's start is written to 0.001 plotter unit.
			Assert.Equal((10.0, 30.0, 90.0), (Math.Round(arc.Radius, 4), Math.Round(arc.StartAngle, 4), Math.Round(arc.SweepAngle, 4)));
			var readText = (TextShape)Assert.Single(ShapesOf(read, "2"));
			Assert.Equal(("Hello", ShapeBasis.TopLeft, 30.0, 5f), (readText.Text, readText.Basis, Math.Round(readText.Angle, 3), (float)Math.Round(readText.TextStyle.FontHeight, 4)));
			Near(new CadPoint(0, -60), readText.P0);
		}

		/// <summary>
		/// Units and scale: without SC a unit is 0.025 mm from the paper's corner; SC maps user units onto
		/// P1-P2 (IP), relative moves and radii included, and a circle in unequal X/Y units is an ellipse.
		/// </summary>
		[Fact]
		public void UserScaleMapsUserUnitsOntoP1P2()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenPlot(dir, "IN;SP1;PU0,0;PD40,0;IP0,0,4000,4000;SC0,10,0,20;PU10,20;PD;PR0,-20;PA;PU5,10;CI5;SC;PU40,40;PD80,40;");

			var shapes = ShapesOf(pm, "1");
			Assert.Equal(new[] { "L", "L", "C", "L" }, shapes.Select(s => s.ShortName));
			Near(new CadPoint(-148.5, -105), ((LineShape)shapes[0]).P0);
			Near(new CadPoint(-147.5, -105), ((LineShape)shapes[0]).P1);
			// User (10, 20) is P2 = (4000, 4000); 20 user units down are 4000 plotter units.
			Near(Plot(4000, 4000), ((LineShape)shapes[1]).P0);
			Near(Plot(4000, 0), ((LineShape)shapes[1]).P1);
			var ellipse = (CircleShape)shapes[2];
			Near(Plot(2000, 2000), ellipse.P0);
			Assert.Equal((50.0, 0.5), (ellipse.Radius, ellipse.Flatness));
			// SC alone turns the scale off again.
			Near(Plot(80, 40), ((LineShape)shapes[3]).P1);
		}

		/// <summary>
		/// The pen colour table: a layer per pen named by its number, coloured by pen modulo 7 (pen 8 as pen
		/// 1, pen 7 as pen 0: black); pen 0 puts the pen away and draws nothing.
		/// </summary>
		[Fact]
		public void PensGiveLayersColouredFromTheTable()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenPlot(dir, "SP1;PU0,0;PD40,0;SP8;PD80,0;SP0;PD120,0;SP7;PD160,0;SP2;PD200,0;");

			Assert.Equal(new[] { ("1", Blue), ("8", Blue), ("7", Black), ("2", Red) }, pm.Layers.Select(l => (l.Name, l.Color)));
			Assert.Equal(4, pm.Layers.Sum(l => pm.Sheets[0].GetShapes(l).Count));
			Near(Plot(120, 0), ((LineShape)Assert.Single(ShapesOf(pm, "7"))).P0);
		}

		/// <summary>
		/// Label origins: HP-GL's LO numbers run up the columns (1 left bottom, 3 left top, 7 right bottom, 9
		/// right top); 11-19 put the text half a character (here 4 x 6 mm) away from the pen.
		/// </summary>
		[Theory]
		[InlineData(1, ShapeBasis.BottomLeft, 0, 0)]
		[InlineData(3, ShapeBasis.TopLeft, 0, 0)]
		[InlineData(5, ShapeBasis.Center, 0, 0)]
		[InlineData(7, ShapeBasis.BottomRight, 0, 0)]
		[InlineData(9, ShapeBasis.TopRight, 0, 0)]
		[InlineData(11, ShapeBasis.BottomLeft, 2, 3)]
		[InlineData(13, ShapeBasis.TopLeft, 2, -3)]
		[InlineData(18, ShapeBasis.CenterRight, -2, 0)]
		public void LabelOriginsPlaceTheText(int lo, ShapeBasis basis, double dx, double dy)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenPlot(dir, $"SP1;PU4000,4000;SI0.4,0.6;LO{lo};LBA{ETX}");

			var text = (TextShape)Assert.Single(ShapesOf(pm, "1"));
			Assert.Equal(basis, text.Basis);
			Near(new CadPoint(Plot(4000, 4000).X + dx, Plot(4000, 4000).Y + dy), text.P0);
		}

		/// <summary>
		/// A plot cut off keeps what was complete: the unpaired coordinate is dropped, a label without its
		/// terminator keeps its text.
		/// </summary>
		[Fact]
		public void TruncatedPlotKeepsWhatWasComplete()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenPlot(dir, "IN;SP1;PU0,0;PD400,0,400,400,800,\r\nSP2;PU0,800;LBcut of");

			var line = Assert.IsType<LineShape>(Assert.Single(ShapesOf(pm, "1").Skip(1)));
			Near(Plot(400, 400), line.P1);
			Assert.Equal("cut of", ((TextShape)Assert.Single(ShapesOf(pm, "2"))).Text);
		}

		/// <summary>
		/// A file that is not a plot stops the import with FormatException; no page is added.
		/// </summary>
		[Fact]
		public void FileThatIsNotHpglIsRejected()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			File.WriteAllBytes(dir["image.hpgl"], new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13 });

			Assert.Throws<FormatException>(() => Open(dir["image.hpgl"]));
			Assert.Empty(scope.Document.PageManager.Pages);
		}
	}
}
