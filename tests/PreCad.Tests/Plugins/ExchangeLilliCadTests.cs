/*
 * Writes small LilliCad text drawings to a temporary folder and opens each one through
 * FileExchangeHost with ImportLcd. The tests then check what the returned PageManager and the
 * scope's document hold: paper size, sheet scale, layers, every entry type with its converted
 * coordinates and styles, where the drawing origin lands, and that broken files are refused. Each
 * test owns a DocumentScope and a TempDir for its whole run, and Write has to come before Open
 * because Open only reads the path. Bitmap builds the one entry the tests cannot write by hand,
 * because part of it is compressed.
 */
using System.IO.Compression;
using CadMath2D;
using ExchangeLilliCad;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using Xunit;
using static PreCad.Tests.Model.Argb;
using static PreCad.Tests.Plugins.Geo;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 002_ExchangeLilliCad: Open a LilliCad text drawing (ImportLcd through PluginFileReader, as
	/// FileController.OpenFileAsync runs it: CadDocument.Load, then the imported page is made current). The
	/// files are made by the tests in Shift-JIS: "PAPER" with width, height, scale, orientation and origin,
	/// then "LAYER" blocks of entries as LcdReaderBase parses them (the line style is style, colour, width;
	/// angles are radians; a string is a line count and lines behind one marker character).
	/// </summary>
	[Collection("Document")]
	public class ExchangeLilliCadTests
	{
		/// <summary>
		/// Every call makes a new ImportLcd.
		/// </summary>
		private static PageManager Open(string path) => FileExchangeHost.Open(new ImportLcd(), path);

		private static string Write(TempDir dir, string text)
		{
			// Every call uses the same file name, so a second Write in one folder replaces the
			// first file.
			var path = dir["drawing.lcd"];
			// A raw string literal takes the line endings of the source file, so CRLF is turned
			// into LF to give the reader the same text on any checkout; Shift-JIS then carries
			// names such as 図面 into the file.
			File.WriteAllText(path, text.Replace("\r\n", "\n"), FileExchangeHost.ShiftJis);
			return path;
		}

		/// <summary>
		/// A bitmap entry: the image bytes in three blocks, plain, DEFLATE behind a two-byte header (indented
		/// lines) and plain.
		/// </summary>
		private static string Bitmap(string geometry, byte[] bytes)
		{
			// The split needs at least nine bytes: bytes 0 to 4 stay plain, 5 to 8 are compressed,
			// and 9 to the end stay plain (possibly empty).
			var (a, b, c) = (bytes[..5], bytes[5..9], bytes[9..]);
			using var ms = new MemoryStream();
			// DeflateStream writes raw DEFLATE with no header, so the two header bytes the entry
			// expects are written first by hand.
			ms.Write(new byte[] { 0x78, 0x9C });
			// leaveOpen keeps ms readable after ds is disposed; the compressed data is complete
			// only once ds is disposed, which is why ToArray comes after this block.
			using (var ds = new DeflateStream(ms, CompressionLevel.Optimal, true))
			{
				ds.Write(b);
			}
			// Each block line gives the uncompressed byte count and BASE64; the middle block has
			// flag 1 and two leading spaces, the last has flag 0, and the first has no flag.
			return $"BITMAP\n{geometry}\n{a.Length} BASE64\n{Convert.ToBase64String(a)}\n{b.Length} BASE64 1\n  {Convert.ToBase64String(ms.ToArray())}\n{c.Length} BASE64 0\n{Convert.ToBase64String(c)}\n";
		}

		[Fact]
		public void OpenLcdGivesPaperScaleOriginLayersAndEveryEntry()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			// A3 landscape at 1:2 with the origin at the top left corner: (x, y) lands on (x / 2 - 210, y / 2 + 148.5).
			var path = Write(dir, """
				#LilliCad
				PAPER
				420 297 0.5 1 0
				LAYER
				Base
				LINE
				0 0 10 20 0 255 0.5 0 0 1 2.5
				POLYGON
				0 0 0.25 65280 1 0 0 0
				3
				0 0
				10 0
				10 10
				SPLINE
				0 0 0.25 0 0 0 0
				3
				0 0
				10 10
				20 0
				TEXT
				10 20 30 5 5 0 0 0 0 255
				 Arial
				2
				 Hello
				 world
				RECT
				0 0 20 10 0 0 0.25 16711680
				CIRCLE
				100 100 20 0 0 0.25 16777216
				ELLIPSE
				50 50 20 10 0 0 0.25 16777216
				ARC
				0 0 10 0 1.5707963267948966 0 0 0.25 16777216 0 0 0 0
				MARK
				5 5 1
				LAYER
				図面
				SIZE
				0 10 40 10 0 0 40 0 20 10 0 0 0.25 0 0 16777216
				 Arial
				2.5 1 2 2 1 1 2
				1
				 40
				RADIUS
				0 0 10 0 5 0 0 0.25 0 0 16777216
				 Arial
				2.5 1 2 2 1 1 2
				1
				 R10
				DIAMETER
				0 0 10 0 0 0 0 0.25 1 0 16777216
				 Arial
				2.5 1 2 2 1 1 2
				1
				 D20
				ANGLE
				0 0 10 0 1.5707963267948966 0.7853981633974483 0 0 0.25 0 0 16777216
				 Arial
				2.5 1 2 2 1 1 2
				1
				 90
				LABEL
				0 0 0.25 1 2 16777216
				1
				 Note
				1
				 Arial
				3 0 1 0
				2
				0 0
				10 10
				BALLOON
				0 0 0.25 1 2 16777216
				0 0
				1
				 1
				1
				 Arial
				3 0 0
				2
				0 0
				10 10
				GROUP
				2
				LINE
				0 0 2 2 0 0 0 0 0 0 0
				CIRCLE
				0 0 2 0 0 0.25 16777216

				""" + Bitmap("0 0 20 10", SampleDrawing.ImageBytes));

			// Open makes the file's one page current, so Sheets and Layers below belong to it.
			var pm = Open(path);

			Assert.Equal((420.0, 297.0), (scope.Document.PaperSize.GetSize().Width, scope.Document.PaperSize.GetSize().Height));
			var sheet = Assert.Single(pm.Sheets);
			// The third PAPER field, 0.5, becomes the sheet scale.
			Assert.Equal(0.5, sheet.GetScale());
			Assert.Equal(new[] { "Base", "図面" }, pm.Layers.Select(l => l.Name));
			var shapes = sheet.GetShapes(pm.Layers[0]);
			// Entries keep their file order; RECT comes in as a polyline ("P") like POLYGON, and
			// ELLIPSE as a circle ("C") with a flatness.
			Assert.Equal(new[] { "L", "P", "S", "T", "P", "C", "C", "A", "M" }, shapes.Select(s => s.ShortName));
			var notes = sheet.GetShapes(pm.Layers[1]);
			// GROUP with count 2 takes the next two entries as its members, so the BITMAP after
			// them is a separate entry of the second layer.
			Assert.Equal(new[] { "Dim", "Rad", "Dia", "Ang", "Lea", "Bal", "G", "Img" }, notes.Select(s => s.ShortName));

			// Worked point: file (10, 20) gives (10 / 2 - 210, 20 / 2 + 148.5) = (-205, 158.5).
			var line = (LineShape)shapes[0];
			Near(-210, 148.5, line.P0);
			Near(-205, 158.5, line.P1);
			// Colour 255 is red in the file's 0x00BBGGRR order; the trailing fields give no start
			// arrow and an open end arrow of size 2.5.
			Assert.Equal((Red, 0.5f, ArrowType.None, ArrowType.OpenArrow, 2.5f),
				(line.LineStyle.Color, line.LineStyle.Width, line.StartArrowStyle.ArrowType, line.EndArrowStyle.ArrowType, line.EndArrowStyle.Size));
			var polygon = (PolylineShape)shapes[1];
			Assert.True(polygon.IsClosed);
			// 65280 is 0x00FF00, which is green.
			Assert.Equal(Green, ((FillSolid)polygon.FillStyle.FillColor).Color);
			Assert.Equal(3, ((SplineShape)shapes[2]).Points.Count);
			var text = (TextShape)shapes[3];
			// The two lines behind the marker space are joined with "\n"; the file height 5 is
			// halved to 2.5 by the 1:2 scale.
			Assert.Equal(("Hello\nworld", "Arial", 2.5f, Red), (text.Text, text.TextStyle.FontName, text.TextStyle.FontHeight, text.TextStyle.Color));
			Near(-205, 158.5, text.P0);
			var rect = (PolylineShape)shapes[4];
			// RECT 0 0 20 10 gives its corners in turn: (0, 0) -> (-210, 148.5), (20, 0) -> (-200,
			// 148.5), (20, 10) -> (-200, 153.5), (0, 10) -> (-210, 153.5).
			Assert.Equal(new[] { (-210.0, 148.5), (-200.0, 148.5), (-200.0, 153.5), (-210.0, 153.5) }, rect.Points.Select(p => (p.X, p.Y)));
			// 16711680 is 0xFF0000, which is blue in 0x00BBGGRR order.
			Assert.Equal(Blue, ((FillSolid)rect.FillStyle.FillColor).Color);
			var circle = (CircleShape)shapes[5];
			// Centre (100, 100) halves to (50, 50) and moves to (-160, 198.5); radius 20 halves to
			// 10.
			Near(-160, 198.5, circle.P0);
			Assert.Equal(10.0, circle.Radius);
			var ellipse = (CircleShape)shapes[6];
			// The first radius 20 halves to 10, and the flatness is the ratio of the two radii, 10
			// / 20 = 0.5.
			Assert.Equal((10.0, 0.5), (ellipse.Radius, ellipse.Flatness));
			var arc = (ArcShape)shapes[7];
			// The radians 0 and pi / 2 become 0 and 90 degrees; the sweep is rounded so a tiny
			// floating-point error does not fail the check.
			Assert.Equal((5.0, 0.0, 90.0), (arc.Radius, arc.StartAngle, Math.Round(arc.SweepAngle, 9)));
			Assert.True(((MarkerShape)shapes[8]).LineStyle.IsConstruction);

			var size = (DimensionShape)notes[0];
			Near(-210, 148.5, size.P0);
			// P1 comes from file x 40: 40 / 2 - 210 = -190.
			Near(-190, 148.5, size.P1);
			Assert.Equal(("40", 5.0, 0.5f, true), (size.Text, size.ExtensionLine0, size.TextPosition, size.EnableAutoDimension));
			var radius = (RadiusShape)notes[1];
			Near(-205, 148.5, radius.P1);
			Assert.Equal(("R10", 0.5f), (radius.Text, radius.TextPosition));
			var diameter = (DiameterShape)notes[2];
			// P1 lies on the far side of the centre from the given point: -10 / 2 - 210 = -215.
			Near(-215, 148.5, diameter.P1);
			Assert.Equal(("D20", 0.5f, false), (diameter.Text, diameter.TextPosition, diameter.EnableAutoDimension));
			var angle = (AngleShape)notes[3];
			Assert.Equal(("90", 5.0, 90.0, 0.5f), (angle.Text, angle.Radius, Math.Round(angle.SweepAngle, 9), angle.TextPosition));
			var leader = (LeaderShape)notes[4];
			// The label's font height 3 is halved to 1.5.
			Assert.Equal(("Note", 2, 1.5f), (leader.Text, leader.Points.Count, leader.TextStyle.FontHeight));
			Near(-205, 153.5, leader.Points[1]);
			var balloon = (BalloonShape)notes[5];
			Assert.Equal(("1", 2), (balloon.Text, balloon.Points.Count));
			Assert.True(balloon.BalloonStyle.Radius > 1);
			var group = (GroupShape)notes[6];
			Assert.Equal(new[] { "L", "C" }, group.Shapes.Select(s => s.ShortName));
			var image = (ImageShape)notes[7];
			// P0 is the image's centre: the box 0 0 20 10 is centred on (10, 5), which maps to
			// (-205, 151); its size halves to 10 by 5.
			Near(-205, 151, image.P0);
			Assert.Equal((10.0, 5.0), (image.Width, image.Height));
			// Only the first ImageBytes.Length bytes of the stored image are compared with the
			// source.
			Assert.Equal(SampleDrawing.ImageBytes, image.Bytes![..SampleDrawing.ImageBytes.Length]);
		}

		/// <summary>
		/// Flags pick the origin on a 3 x 3 grid row by row from the top left: 0 is top left, 4 the
		/// centre, 5 the middle of the right edge, 8 bottom right; flag 9 also gives the centre.
		/// </summary>
		[Theory]
		[InlineData(0, 1, -210.0, 148.5)]
		[InlineData(4, 1, 0.0, 0.0)]
		[InlineData(8, 1, 210.0, -148.5)]
		[InlineData(5, 1, 210.0, 0.0)]
		// An upright paper turns the grid: the width is then 297.
		[InlineData(2, 0, 148.5, 210.0)]
		[InlineData(9, 1, 0.0, 0.0)]
		public void PaperOriginFlagPlacesTheDrawingOrigin(int flag, int horizontal, double x, double y)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			// Scale 1 and a marker at file (0, 0), so the marker lands exactly on the point the
			// flag chooses.
			var path = Write(dir, $"PAPER\n420 297 1 {horizontal} {flag}\nLAYER\nA\nMARK\n0 0 1\n");

			var pm = Open(path);

			Near(x, y, ((MarkerShape)pm.Sheets[0].GetShapes(pm.Layers[0])[0]).P0);
		}

		[Fact]
		public void ColoursAndLineStylesAreConverted()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			// Colours are 0x00BBGGRR, 0x1000000 is no colour; style 2 is a 2.5 / 2.5 dash, bit 0x80 a hidden line.
			var path = Write(dir, """
				PAPER
				420 297 1 1 4
				LAYER
				A
				LINE
				0 0 1 1 0 3368601 0 0 0 0 0
				LINE
				0 0 1 1 2 16777216 0 0 0 0 0
				LINE
				0 0 1 1 128 0 0 0 0 0 0
				CIRCLE
				0 0 1 0 0 0 G1 0.5 2 255 16711680
				""");

			var shapes = Open(path).Sheets[0].GetShapes(CadDocument.GetInstance().PageManager.Layers[0]);

			var styles = shapes.Take(3).Select(s => ((LineShape)s).LineStyle).ToArray();
			// 3368601 is 0x336699, so red is 0x99, green 0x66 and blue 0x33, made opaque as
			// 0xFF996633.
			Assert.Equal(unchecked((int)0xFF996633), styles[0].Color);
			// 16777216 is 0x1000000, which comes in as transparent white.
			Assert.Equal((0x00FFFFFF, "dash_space"), (styles[1].Color, styles[1].LineType.Name));
			// Style 128 sets only the 0x80 bit.
			Assert.True(styles[2].IsConstruction);
			Assert.False(styles[0].IsConstruction);
			// "G1 angle 2 start end": a linear gradation, its angle in radians.
			var gradient = Assert.IsType<LinearGradient>(((CircleShape)shapes[3]).FillStyle.FillColor);
			// 0.5 radians is 0.5 * 180 / pi = 28.6479 degrees, checked to three places.
			Assert.Equal(28.6479, gradient.Angle, 3);
		}

		[Fact]
		public void BadFilesAreRefusedAndAddNoPage()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();

			// There is no PAPER block.
			Assert.Throws<FileFormatException>(() => Open(Write(dir, "LAYER\nA\nMARK\n0 0 1\n")));
			// An entry comes before any LAYER.
			Assert.Throws<FileFormatException>(() => Open(Write(dir, "PAPER\n420 297 1 1 4\nMARK\n0 0 1\n")));
			// The TEXT entry is cut off before its font and line-count lines.
			Assert.Throws<FileFormatException>(() => Open(Write(dir, "PAPER\n420 297 1 1 4\nLAYER\nA\nTEXT\n0 0 1 1 1 0 0 0 0 0\n")));
			// None of the three failures leaves a page behind.
			Assert.Empty(scope.Document.PageManager.Pages);
		}
	}
}
