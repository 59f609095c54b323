/*
 * Runs a Preco script through PrecoParser into a stub listener that records each delivered shape
 * with its layer name and each layer switch, then checks the resulting shapes, styles and layers.
 * The listener supplies default styles and a DocToPaper that halves lengths. The line and circle
 * assertions show that halving, while the arc radius and the text position keep the values
 * written. Shapes made between group and end group arrive inside one GroupShape instead of one by
 * one.
 */
using CadMath2D;
using PreCad.Preco;
using PreCad.Shape;
using PreCad.Shape.Style;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// Preco script text parsed into shapes, delivered to a listener as 004's
	/// CoordinateFileTool receives them; document lengths are half as long on paper here.
	/// </summary>
	public class PrecoTests
	{
		/// <summary>
		/// Reports the current layer as "Current", hands out default styles and a transparent fill,
		/// and only records what the parser delivers.
		/// </summary>
		private sealed class Listener : PrecoParser.IDocumentListener
		{
			public readonly List<(CadShape Shape, string Layer)> Shapes = new();
			public readonly List<string> Layers = new();
			public DrawContext DrawContext { get; } = DrawContext.CreateDrawDC();
			/// <summary>
			/// Halves a document point: 10 0 becomes 5 0, and circle 4 4 2 becomes centre 2 2 with
			/// radius 1.
			/// </summary>
			public CadPoint DocToPaper(CadPoint p) => p * 0.5;
			public double DocToPaper(double p) => p * 0.5;
			public bool OnPrepareParse(PrecoContext pc) => true;
			public string? GetCurrentLayerName(PrecoContext pc) => "Current";
			public LineStyle GetCurrentLineStyle(PrecoContext pc) => new();
			public FillStyle GetCurrentFillStyle(PrecoContext pc) => FillStyle.CreateTransparentFillStyle();
			public TextStyle GetCurrentTextStyle(PrecoContext pc) => new();
			public MarkerStyle GetCurrentMarkerStyle(PrecoContext pc) => new();
			public void OnAddShape(CadShape shape, string layerName, PrecoContext pc) => Shapes.Add((shape, layerName));
			public void OnChangeLayer(string layerName, PrecoContext pc) => Layers.Add(layerName);
		}

		[Fact]
		public void ScriptBecomesStyledShapesOnTheirLayers()
		{
			// Bare coordinate lines form one path, delivered as two LineShapes for the three
			// points; the trailing comment and the blank line raise no warning, and the & carries
			// the spline's points onto the next line, giving four in all.
			const string script = """
				#preco
				layer "A"
				lc red
				lw 0.5
				0 0
				10 0   # a comment
				10 10

				circle 4 4 2
				ps 1
				fc blue
				arc 0 0 10 0 90
				layer "B"
				group
				polyline 0 0 1 1 2 0
				fh 3
				text "hi" 1 2 30
				end group
				mt "circle"
				marker 3 4
				lz 1
				spline 0 0 1 1 2 0 &
				  3 1
				bezier 0 0 1 1 2 1 3 0
				""";
			var listener = new Listener();
			var parser = new PrecoParser(listener);

			parser.Parse(new StringReader(script));

			Assert.Empty(parser.WarningMessageList);
			Assert.Equal(new[] { "A", "B" }, listener.Layers);
			// Eight shapes in all: two line segments, the circle and the arc on A, then the group,
			// marker, spline and bezier on B; the polyline and the text appear only inside the
			// group.
			Assert.Equal(new[] { "A", "A", "A", "A", "B", "B", "B", "B" }, listener.Shapes.Select(s => s.Layer));
			var shapes = listener.Shapes.Select(s => s.Shape).ToList();
			var l0 = Assert.IsType<LineShape>(shapes[0]);
			var l1 = Assert.IsType<LineShape>(shapes[1]);
			Assert.Equal(new[] { 0.0, 0, 5, 0, 5, 0, 5, 5 }, new[] { l0.P0, l0.P1, l1.P0, l1.P1 }.SelectMany(p => new[] { p.X, p.Y }));
			Assert.Equal((unchecked((int)0xFFFF0000), 0.5f), (l1.LineStyle.Color, l1.LineStyle.Width));
			var circle = Assert.IsType<CircleShape>(shapes[2]);
			Assert.Equal((2.0, 2.0, 1.0), (circle.P0.X, circle.P0.Y, circle.Radius));
			var arc = Assert.IsType<ArcShape>(shapes[3]);
			// The radius stays 10 as written, unlike the halved line and circle values.
			Assert.Equal((10.0, 0.0, 90.0), (arc.Radius, arc.StartAngle, arc.SweepAngle));
			Assert.Equal(unchecked((int)0xFF0000FF), ((FillSolid)arc.FillStyle.FillColor).Color);
			var group = Assert.IsType<GroupShape>(shapes[4]);
			Assert.IsType<PolylineShape>(group.Shapes[0]);
			var text = Assert.IsType<TextShape>(group.Shapes[1]);
			// fh 3, set before the text, becomes its font height; the text keeps position 1 2 and
			// angle 30 as written.
			Assert.Equal(("hi", 1.0, 2.0, 30.0, 3f), (text.Text, text.P0.X, text.P0.Y, text.Angle, text.TextStyle.FontHeight));
			Assert.Equal(MarkerStyle.MarkerNameCircle, Assert.IsType<MarkerShape>(shapes[5]).MarkerStyle.TypeName);
			var spline = Assert.IsType<SplineShape>(shapes[6]);
			Assert.Equal((4, true), (spline.Points.Count, spline.IsClosed));
			Assert.Equal(7, Assert.IsType<BezierShape>(shapes[7]).Points.Count);
		}
	}
}
