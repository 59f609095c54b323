using System.Text;
using CadMath2D;
using ExchangeSfc;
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
	/// 008_ExchangeSfc: Open an SXF feature comment file (ImportSfc through PluginFileReader, as
	/// FileController.OpenFileAsync runs it: CadDocument.Load, then the imported page is made current). The
	/// files are made by the tests in Shift-JIS. Unless a test says otherwise the sheet is A3 landscape
	/// (420 x 297), whose lower left corner lies at (-210, -148.5) in the drawing.
	/// </summary>
	[Collection("Document")]
	public class ExchangeSfcTests
	{
		/// <summary>
		/// The tables the shapes refer to: layers 1 Base, 2 Notes (hidden); colours 1 black, 2 red,
		/// 3 (0, 128, 255); line types 1 continuous, 2 dashed, 3 a user type 12-1.5-3.5-1.5; widths 1 0.13,
		/// 2 0.5; font 1 Arial.
		/// </summary>
		private static readonly string[] Tables =
		{
			"layer_feature('Base','1')",
			"layer_feature('Notes','0')",
			"pre_defined_colour_feature('black')",
			"pre_defined_colour_feature('red')",
			"user_defined_colour_feature('0','128','255')",
			"pre_defined_font_feature('continuous')",
			"pre_defined_font_feature('dashed')",
			"user_defined_font_feature('mine','4',('12.0','1.5','3.5','1.5'))",
			"width_feature('0.13')",
			"width_feature('0.5')",
			"text_font_feature('Arial')",
		};

		private const string A3Sheet = "drawing_sheet_feature('Sheet A','3','1','0','0')";

		/// <summary>
		/// A point of the A3 sheet as it lies in the drawing.
		/// </summary>
		private static CadPoint P(double x, double y) => new(x - 210, y - 148.5);

		/// <summary>
		/// An .sfc file: the header, then one feature comment per feature (numbered #10, #20 ... unless it
		/// starts with its own "#id =").
		/// </summary>
		private static string Sfc(IEnumerable<string> features)
		{
			var sb = new StringBuilder();
			sb.Append("ISO-10303-21;\r\nHEADER;\r\nFILE_DESCRIPTION(('SCADEC level2 feature_mode'),'2;1');\r\n");
			sb.Append("FILE_NAME('test.sfc','2024-01-01T00:00:00',('tests'),(''),'SCADEC_API_Ver3.30$$2.0','tests','');\r\n");
			sb.Append("FILE_SCHEMA(('ASSOCIATIVE_DRAUGHTING'));\r\nENDSEC;\r\nDATA;\r\n");
			int id = 10;
			foreach (var f in features)
			{
				sb.Append("/*SXF\r\n").Append(f.StartsWith('#') ? f : $"#{id} = {f}").Append("\r\nSXF*/\r\n");
				id += 10;
			}
			sb.Append("ENDSEC;\r\nEND-ISO-10303-21;\r\n");
			return sb.ToString();
		}

		private static PageManager OpenText(TempDir dir, string text)
		{
			File.WriteAllBytes(dir["drawing.sfc"], FileExchangeHost.ShiftJis.GetBytes(text));
			return FileExchangeHost.Open(new ImportSfc(), dir["drawing.sfc"]);
		}

		/// <summary>
		/// Opens the tables, the given shapes and the A3 sheet.
		/// </summary>
		private static PageManager OpenShapes(TempDir dir, params string[] shapes)
			=> OpenText(dir, Sfc(Tables.Concat(shapes).Append(A3Sheet)));

		[Fact]
		public void OpenSfcGivesTheSheetLayersAndLines()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir,
				"line_feature('1','2','2','2','10.0','20.0','110.0','20.0')",
				"line_feature('2','1','1','1','0','0','0','50')",
				// Layer 7 is not in the table: the line is dropped.
				"line_feature('7','2','1','1','0','0','10','10')");

			Assert.Equal("Sheet A", Assert.Single(pm.Sheets).Name);
			Assert.Equal(new[] { ("Base", true), ("Notes", false) }, pm.Layers.Select(l => (l.Name, l.Visible)));
			Assert.Equal(PaperSizeManager.PapaerSize_A3, scope.Document.PaperSize);
			var line = Assert.IsType<LineShape>(Assert.Single(ShapesOf(pm, "Base")));
			Geo.Near(P(10, 20), line.P0);
			Geo.Near(P(110, 20), line.P1);
			Assert.Equal((Red, 0.5f, "dashed"), (line.LineStyle.Color, line.LineStyle.Width, line.LineStyle.LineType.Name));
			// The file's black is shown white (and its white black), as on a dark screen.
			var other = Assert.IsType<LineShape>(Assert.Single(ShapesOf(pm, "Notes")));
			Assert.Equal((White, 0.13f, "solid"), (other.LineStyle.Color, other.LineStyle.Width, other.LineStyle.LineType.Name));
		}

		[Fact]
		public void OpenSfcGivesPolylines()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir, "polyline_feature('1','2','3','1','3',('0','10','20'),('0','10','0'))");

			var polyline = Assert.IsType<PolylineShape>(Assert.Single(ShapesOf(pm, "Base")));
			Assert.Equal(3, polyline.Points.Count);
			Geo.Near(P(0, 0), polyline.Points[0]);
			Geo.Near(P(10, 10), polyline.Points[1]);
			Geo.Near(P(20, 0), polyline.Points[2]);
			// The user line type 12-1.5-3.5-1.5 is a chain line.
			Assert.Equal("center", polyline.LineStyle.LineType.Name);
		}

		[Fact]
		public void OpenSfcGivesCircles()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir, "circle_feature('1','2','1','1','100','80','25')");

			var circle = Assert.IsType<CircleShape>(Assert.Single(ShapesOf(pm, "Base")));
			Geo.Near(P(100, 80), circle.P0);
			Assert.Equal(25, circle.Radius);
		}

		[Fact]
		public void OpenSfcGivesArcsInTheirDirection()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir,
				"arc_feature('1','2','1','1','100','80','25','0','30','120')",
				"arc_feature('1','2','1','1','100','80','25','1','120','30')");

			var arcs = ShapesOf(pm, "Base").Cast<ArcShape>().ToList();
			Assert.Equal(2, arcs.Count);
			Geo.Near(P(100, 80), arcs[0].P0);
			Assert.Equal((25.0, 30.0, 90.0), (arcs[0].Radius, arcs[0].StartAngle, arcs[0].SweepAngle), new DoubleTupleComparer());
			// Clockwise from 120 to 30 degrees: the same span swept backwards.
			Assert.Equal((25.0, 120.0, -90.0), (arcs[1].Radius, arcs[1].StartAngle, arcs[1].SweepAngle), new DoubleTupleComparer());
		}

		[Fact]
		public void OpenSfcGivesEllipsesAndEllipticalArcs()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir,
				"ellipse_feature('1','2','1','1','100','80','20','10','30')",
				"ellipse_arc_feature('1','2','1','1','100','80','20','10','0','30','0','90')",
				// Degenerate: nothing.
				"ellipse_feature('1','2','1','1','100','80','0','10','0')");

			var shapes = ShapesOf(pm, "Base");
			Assert.Equal(2, shapes.Count);
			var ellipse = Assert.IsType<CircleShape>(shapes[0]);
			Geo.Near(P(100, 80), ellipse.P0);
			Assert.Equal((20.0, 0.5, 30.0), (ellipse.Radius, ellipse.Flatness, ellipse.Angle), new DoubleTupleComparer());
			var arc = Assert.IsType<ArcShape>(shapes[1]);
			Assert.Equal((20.0, 0.5, 30.0), (arc.Radius, arc.Flatness, arc.Angle), new DoubleTupleComparer());
			Assert.Equal((0.0, 90.0, 0.0), (arc.StartAngle, arc.SweepAngle, 0.0), new DoubleTupleComparer());
		}

		[Fact]
		public void OpenSfcGivesTexts()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir,
				"text_string_feature('1','2','1','Title','50','60','5','30','0','15','0','7','1')",
				"text_string_feature('1','2','1','Tate','80','60','5','4','0','0','0','1','2')");

			var texts = ShapesOf(pm, "Base").Cast<TextShape>().ToList();
			Assert.Equal("Title", texts[0].Text);
			Geo.Near(P(50, 60), texts[0].P0);
			Assert.Equal((15.0, ShapeBasis.BottomLeft, Red), (texts[0].Angle, texts[0].Basis, texts[0].TextStyle.Color));
			Assert.Equal((5f, false), (texts[0].TextStyle.FontHeight, texts[0].TextStyle.IsTextVertical));
			// The width of the whole string is reached through the width scale.
			Assert.Equal(30, texts[0].GetOriginalTextArea(null).Width(), 3);
			// Vertical: the character size comes from the width. (The vertical flag itself does not survive
			// the page's drawing file: TextStyle's "sf" label has no letter for it.)
			Assert.Equal((ShapeBasis.TopLeft, 4f), (texts[1].Basis, texts[1].TextStyle.FontHeight));
		}

		[Fact]
		public void OpenSfcGivesSplines()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir, "spline_feature('1','2','1','1','0','7',('0','10','20','30','40','50','60'),('0','10','10','0','-10','-10','0'))");

			var bezier = Assert.IsType<BezierShape>(Assert.Single(ShapesOf(pm, "Base")));
			Assert.Equal(7, bezier.Points.Count);
			Geo.Near(P(0, 0), bezier.Points[0]);
			Geo.Near(P(30, 0), bezier.Points[3]);
			Geo.Near(P(60, 0), bezier.Points[6]);
		}

		[Fact]
		public void OpenSfcGivesDimensions()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			const string text = "'1','100','145','121','3.5','10.5','0','0','0','7','1'";
			var pm = OpenShapes(dir,
				// From (100, 100) to (200, 100), the dimension line at y = 120, filled arrows.
				"linear_dim_feature('1','2','1','1','100','120','200','120','1','100','100','100','102','100','122','1','200','100','200','102','200','122',"
					+ $"'3','1','100','120','1','3','1','200','120','1','1',{text})",
				// About (300, 100), radius 30, from 0 to 90 degrees.
				"angular_dim_feature('1','2','1','1','300','100','30','0','90','1','310','100','312','100','332','100','1','300','110','300','112','300','132',"
					+ $"'3','1','330','100','1','3','1','300','130','1','1',{text})",
				"radius_dim_feature('1','2','1','1','100','200','120','200','3','1','120','200','1','1'," + text + ")",
				"diameter_dim_feature('1','2','1','1','180','200','220','200','3','1','180','200','1','3','1','220','200','1','1'," + text + ")");

			var shapes = ShapesOf(pm, "Base");
			var linear = Assert.IsType<DimensionShape>(shapes[0]);
			Geo.Near(P(100, 120), linear.P0);
			Geo.Near(P(200, 120), linear.P1);
			Assert.Equal(18, linear.ExtensionLine0, 6);
			Assert.Equal(("100", ArrowType.FilledArrow), (linear.Text, linear.GetDimensionStyle().StartArrowStyle.ArrowType));
			var angle = Assert.IsType<AngleShape>(shapes[1]);
			Geo.Near(P(300, 100), angle.P0);
			Assert.Equal((30.0, 0.0, 90.0), (angle.Radius, angle.StartAngle, angle.SweepAngle));
			var radius = Assert.IsType<RadiusShape>(shapes[2]);
			Geo.Near(P(100, 200), radius.P0);
			Geo.Near(P(120, 200), radius.P1);
			var diameter = Assert.IsType<DiameterShape>(shapes[3]);
			Geo.Near(P(180, 200), diameter.P0);
			Geo.Near(P(220, 200), diameter.P1);
			Assert.All(new DimensionShapeBase[] { linear, angle, radius, diameter }, d => Assert.Equal("100", d.Text));
		}

		[Fact]
		public void OpenSfcGivesLabels()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir, "label_feature('1','2','1','1','3',('10','20','40'),('10','20','20'),'1','1','1','1','Note','42','21','3','12','0','0','0','5','1')");

			var leader = Assert.IsType<LeaderShape>(Assert.Single(ShapesOf(pm, "Base")));
			Assert.Equal("Note", leader.Text);
			Assert.Equal(3, leader.Points.Count);
			Geo.Near(P(10, 10), leader.Points[0]);
			Geo.Near(P(40, 20), leader.Points[2]);
			// The text centre, relative to the last vertex.
			Assert.Equal((LeaderBasis.Free, 2f, 1f), (leader.LeaderStyle.LeaderBasis, leader.LeaderStyle.LeaderOffset, leader.LeaderStyle.TextOffset));
			Assert.Equal(ArrowType.FilledCircle, leader.LeaderStyle.ArrowStyle.ArrowType);
		}

		[Fact]
		public void OpenSfcGivesBalloons()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir, "balloon_feature('1','2','1','1','2',('50','60'),('50','60'),'63.5','63.5','5','2','1','1','7','63.5','63.5','3','2','0','0','0','5','1')");

			var balloon = Assert.IsType<BalloonShape>(Assert.Single(ShapesOf(pm, "Base")));
			Assert.Equal("7", balloon.Text);
			Geo.Near(P(50, 50), balloon.Points[0]);
			Geo.Near(P(60, 60), balloon.Points[1]);
			Assert.Equal((5f, ArrowType.Circle), (balloon.BalloonStyle.Radius, balloon.BalloonStyle.ArrowStyle.ArrowType));
		}

		[Fact]
		public void OpenSfcGivesFillsHatchingsAndTiles()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir,
				// The boundary: a 40 mm square, its members written before it.
				"line_feature('1','1','1','1','0','0','40','0')",
				"line_feature('1','1','1','1','40','0','40','40')",
				"line_feature('1','1','1','1','40','40','0','40')",
				"line_feature('1','1','1','1','0','40','0','0')",
				"#900 = composite_curve_org_feature('2','1','1','1')",
				"fill_area_style_colour_feature('1','3','900','0',())",
				// Lines at 45 degrees, 10 mm apart.
				"fill_area_style_hatching_feature('1','1','2','1','1','0','0','10','45','900','0',())",
				// Plus signs, 10 mm apart.
				"fill_area_style_tiles_feature('1','cross','2','0','0','10','0','10','90','10','10','0','900','0',())");

			var shapes = ShapesOf(pm, "Base");
			// The curve's members are not shapes of their own.
			Assert.Equal(new[] { "Pa", "G", "Pa", "G", "Pa" }, shapes.Select(s => s.ShortName));
			var fill = (PathShape)shapes[0];
			Assert.Equal(unchecked((int)0xFF0080FF), Assert.IsType<FillSolid>(fill.FillStyle.FillColor).Color);
			Assert.Equal(Red, fill.LineStyle.Color);
			var square = new CadRect(P(0, 0), P(40, 40));
			foreach (var group in new[] { (GroupShape)shapes[1], (GroupShape)shapes[3] })
			{
				Assert.NotEmpty(group.Shapes);
				Assert.All(group.Shapes.Cast<LineShape>(), l => Assert.True(square.Contains(l.P0) && square.Contains(l.P1)));
			}
			// 45-degree lines through (0, 0) every 10 mm: the diagonal is one of them.
			Assert.Contains(((GroupShape)shapes[1]).Shapes.Cast<LineShape>(), l => CadPoint.PointEQ(l.P0, P(0, 0)) || CadPoint.PointEQ(l.P1, P(0, 0)));
		}

		[Fact]
		public void OpenSfcPlacesSymbolsAndMarkers()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenShapes(dir,
				// The part: one 10 mm line on layer 1, written before its definition.
				"line_feature('1','2','1','1','0','0','10','0')",
				"sfig_org_feature('Part','4')",
				// Layer 0: the members keep their layers; scaled 2 and turned 90 degrees at (100, 50).
				"sfig_locate_feature('0','Part','100','50','90','2','2')",
				// Layer 2: one group on that layer.
				"sfig_locate_feature('2','Part','200','50','0','1','1')",
				"point_marker_feature('1','2','30','30','4','0','1')");

			var onBase = ShapesOf(pm, "Base");
			var placed = Assert.IsType<LineShape>(onBase[0]);
			Geo.Near(P(100, 50), placed.P0);
			Geo.Near(P(100, 70), placed.P1);
			var marker = Assert.IsType<MarkerShape>(onBase[1]);
			Geo.Near(P(30, 30), marker.P0);
			Assert.Equal(("plus", 2.5f), (marker.MarkerStyle.TypeName, marker.MarkerStyle.Size));
			var group = Assert.IsType<GroupShape>(Assert.Single(ShapesOf(pm, "Notes")));
			var member = Assert.IsType<LineShape>(Assert.Single(group.Shapes));
			Geo.Near(P(200, 50), member.P0);
			Geo.Near(P(210, 50), member.P1);
		}

		// Rules the reader rests on.

		/// <summary>
		/// The paper comes from the sheet's type (0..4 = A0..A4, 9 = the file's own size, else A3) and
		/// orientation (1 = landscape); the file's origin, the paper's lower left corner, is moved by half
		/// the paper. A portrait sheet is only checked for its origin: the host picks the nearest stock size
		/// without turning it (PaperSizeManager.GetNearStockPaperSize).
		/// </summary>
		[Theory]
		[InlineData("'0','1','0','0'", "A0", -594.5, -420.5)]
		[InlineData("'4','1','0','0'", "A4", -148.5, -105)]
		[InlineData("'9','1','594','420'", "A2", -297, -210)]
		[InlineData("'7','1','0','0'", "A3", -210, -148.5)]
		[InlineData("'3','0','0','0'", null, -148.5, -210)]
		public void PaperComesFromTheSheetFeature(string paper, string? name, double x, double y)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenText(dir, Sfc(Tables.Append("line_feature('1','2','1','1','0','0','1','1')").Append($"drawing_sheet_feature('S',{paper})")));

			if (name != null)
			{
				Assert.Equal(name, scope.Document.PaperSize.Name);
			}
			Geo.Near(new CadPoint(x, y), ((LineShape)ShapesOf(pm, "Base")[0]).P0);
		}

		/// <summary>
		/// Layers come in table order with their visibility; names that repeat, and a partial drawing's
		/// sheet named like the main sheet, get bracketed numbers; a partial drawing (sfig flag 1) becomes a
		/// sheet of its own at the placement's scale.
		/// </summary>
		[Fact]
		public void LayersAndSheetsAreNamedFromTheFileAndNormalized()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenText(dir, Sfc(new[]
			{
				"layer_feature('A','1')",
				"layer_feature('A','1')",
				"layer_feature('B','0')",
				"line_feature('1','1','1','1','0','0','10','0')",
				"sfig_org_feature('S','1')",
				"sfig_locate_feature('0','S','0','0','0','0.5','0.5')",
				"line_feature('2','1','1','1','0','0','20','0')",
				"drawing_sheet_feature('S','3','1','0','0')",
			}));

			Assert.Equal(new[] { ("A", true), ("A[1]", true), ("B", false) }, pm.Layers.Select(l => (l.Name, l.Visible)));
			Assert.Equal(new[] { ("S", 1.0), ("S[1]", 0.5) }, pm.Sheets.Select(s => (s.Name, s.GetScale())));
			Geo.Near(P(20, 0), ((LineShape)Assert.Single(ShapesOf(pm, "A[1]"))).P1);
			Geo.Near(P(5, 0), ((LineShape)Assert.Single(ShapesOf(pm, "A", 1))).P1);
		}

		/// <summary>
		/// The file is Shift-JIS: names and texts are decoded (also characters whose second byte is 0x5C,
		/// as ソ and 表); '' is a quote; a feature may be wrapped between its values.
		/// </summary>
		[Fact]
		public void TextIsDecodedFromShiftJis()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = OpenText(dir, Sfc(new[]
			{
				"layer_feature('平面図','1')",
				"text_font_feature('Arial')",
				"text_string_feature('1','1','1','ソフト表示 it''s',\r\n'50','60','5','30','0','0','0','1','1')",
				"drawing_sheet_feature('図面１','3','1','0','0')",
			}));

			Assert.Equal("平面図", Assert.Single(pm.Layers).Name);
			Assert.Equal("図面１", Assert.Single(pm.Sheets).Name);
			Assert.Equal("ソフト表示 it's", ((TextShape)Assert.Single(ShapesOf(pm, "平面図"))).Text);
		}

		/// <summary>
		/// A file that is not an SFC file, or has a feature that cannot be read, is refused with
		/// InvalidDataException and no page is added.
		/// </summary>
		[Theory]
		[InlineData("DATA;\r\n/*SXF\r\n#10 = layer_feature('A','1')\r\nSXF*/\r\n")]
		[InlineData("ISO-10303-21;\r\nDATA;\r\n/*SXF\r\n#10 = line_feature('1','1','1')\r\nSXF*/\r\n")]
		[InlineData("ISO-10303-21;\r\nDATA;\r\n/*SXF\r\n#10 = line_feature('1','1','1','1','0','0','x','1')\r\nSXF*/\r\n")]
		[InlineData("ISO-10303-21;\r\nDATA;\r\n/*SXF\r\n#10 = layer_feature('A,'1')\r\nSXF*/\r\n")]
		public void ABadFileIsRefused(string text)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();

			Assert.Throws<InvalidDataException>(() => OpenText(dir, text));
			Assert.Empty(scope.Document.PageManager.Pages);
		}

		private sealed class DoubleTupleComparer : IEqualityComparer<(double, double, double)>
		{
			public bool Equals((double, double, double) a, (double, double, double) b)
				=> CadMath.FloatEQ(a.Item1, b.Item1) && CadMath.FloatEQ(a.Item2, b.Item2) && CadMath.FloatEQ(a.Item3, b.Item3);

			public int GetHashCode((double, double, double) obj) => 0;
		}
	}
}
