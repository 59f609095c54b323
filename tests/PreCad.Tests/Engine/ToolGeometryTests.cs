using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.Tool.Helper;
using Xunit;
using static PreCad.Tests.CadMath2DTests.Geo;

namespace PreCad.Tests.Engine
{
	/// <summary>
	/// Geometry of the built-in tools (TOOL chain). Circle3PTool and Arc3PTool compute in SetPoint
	/// without the DrawController, so they are driven click by click as DrawTool.OnMouseEvent does
	/// (Down, Up, one step on when the click does not finish; only the anchor it also sets is left
	/// out). The others reach the DrawController in SetPoint/OnShapeSelected (support line, error
	/// message, option panel), so their shape work is tested where it is done: CornerTool.MakeCorner,
	/// Angle3PTool.SetArc, the line copies of LineCopyTool and HatchingStyle.MakeHatching.
	/// </summary>
	public class ToolGeometryTests
	{
		/// <summary>A click as DrawTool.OnMouseEvent hands it on: true when the tool finished.</summary>
		private static bool Click(DrawTool tool, CadPoint p)
		{
			tool.SetPoint(p, ButtonAction.Down, ModifierKey.None);
			var done = tool.SetPoint(p, ButtonAction.Up, ModifierKey.None);
			if (!done)
			{
				tool.ProcessCount++;
			}
			return done;
		}

		private static LineShape Line(double x0, double y0, double x1, double y1)
		{
			var l = new LineShape();
			l.P0.Set(P(x0, y0));
			l.P1.Set(P(x1, y1));
			return l;
		}

		[Fact]
		public void Circle3PGoesThroughTheThreeClicksAndRetriesTheThirdOnALine()
		{
			var tool = new Circle3PTool();
			Assert.False(Click(tool, P(0, 0)));
			tool.SetPoint(P(10, 0), ButtonAction.None, ModifierKey.None);
			var circle = (CircleShape)tool.ModifyCommands.Single().GetNewShape()!;
			// Before the third point the first two are a diameter.
			AssertPoint(P(5, 0), circle.P0);
			Assert.Equal(5, circle.Radius, 9);

			Assert.False(Click(tool, P(10, 0)));
			Assert.False(Click(tool, P(20, 0)));
			Assert.True(Click(tool, P(0, 10)));
			circle = (CircleShape)tool.ModifyCommands.Single().GetNewShape()!;
			AssertPoint(P(5, 5), circle.P0);
			Assert.Equal(Math.Sqrt(50), circle.Radius, 9);
		}

		[Fact]
		public void Arc3PRunsFromFirstToLastClickThroughTheMiddleOneWithFanRadii()
		{
			foreach (var (mid, start, sweep) in new[] { (P(0, 10), 180.0, -180.0), (P(0, -10), 180.0, 180.0) })
			{
				var tool = new Arc3PTool();
				Assert.True(tool.OnCommand("Option::Fan", false));
				Assert.False(Click(tool, P(-10, 0)));
				Assert.False(Click(tool, mid));
				Assert.True(Click(tool, P(10, 0)));

				var arc = (ArcShape)tool.ModifyCommands[0].GetNewShape()!;
				AssertPoint(P(0, 0), arc.P0);
				Assert.Equal((10.0, start, sweep), (Math.Round(arc.Radius, 9), Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9)));
				AssertPoint(P(-10, 0), arc.GetStartPoint());
				AssertPoint(P(10, 0), arc.GetEndPoint());

				var radii = tool.ModifyCommands.Skip(1).Select(c => (LineShape)c.GetNewShape()!).ToList();
				Assert.Equal(2, radii.Count);
				AssertPoint(P(0, 0), radii[0].P0);
				AssertPoint(P(-10, 0), radii[0].P1);
				AssertPoint(P(10, 0), radii[1].P1);
			}
		}

		[Fact]
		public void CornerKeepsThePickedSideOfEachLineUpToTheCrossing()
		{
			var layer = new CadLayer { Name = "L" };
			LineShape? Corner(LineShape l, CadPoint pick, CadPoint cross) =>
				CornerTool.MakeCorner(new HitShape(new ShapePosition(l, layer), pick), cross);

			// A short line is extended to the crossing, a long one cut back to it.
			var extended = Corner(Line(0, 0, 4, 0), P(1, 0), P(6, 0))!;
			AssertPoint(P(0, 0), extended.P0);
			AssertPoint(P(6, 0), extended.P1);
			var cut = Corner(Line(6, -3, 6, 10), P(6, 8), P(6, 0))!;
			AssertPoint(P(6, 0), cut.P0);
			AssertPoint(P(6, 10), cut.P1);
			// Picked beyond the crossing, that part stays; a reversed line keeps its direction.
			var beyond = Corner(Line(10, 0, 0, 0), P(8, 0), P(5, 0))!;
			AssertPoint(P(10, 0), beyond.P0);
			AssertPoint(P(5, 0), beyond.P1);
			// The source is not touched (the tool replaces it through ModifyShapeCommand).
			var src = Line(0, 0, 4, 0);
			Corner(src, P(1, 0), P(6, 0));
			AssertPoint(P(4, 0), src.P1);
			// Nothing left on the picked side.
			Assert.Null(Corner(Line(0, 0, 5, 0), P(5, 0), P(5, 0)));
		}

		[Fact]
		public void Angle3PMeasuresTheSideOfTheArcClickWithExtensionLinesBackToTheLegPoints()
		{
			foreach (var (position, start, sweep) in new[] { (P(6, 6), 0.0, 90.0), (P(-6, -6), 90.0, 270.0) })
			{
				var shape = new AngleShape();
				Angle3PTool.SetArc(shape, P(0, 0), P(10, 0), P(0, 4), position);
				Assert.Equal((Math.Round(Math.Sqrt(72), 9), start, sweep), (Math.Round(shape.Radius, 9), Math.Round(shape.StartAngle, 9), Math.Round(shape.SweepAngle, 9)));
				// AngleShape draws extension line 0 from the arc at StartAngle towards the centre by
				// ExtensionLine0, line 1 likewise at the end; they must end on the leg points.
				var end0 = CadPoint.Pole(CadMath.DegToRad(shape.StartAngle)) * (shape.Radius - shape.ExtensionLine0);
				var end1 = CadPoint.Pole(CadMath.DegToRad(shape.StartAngle + shape.SweepAngle)) * (shape.Radius - shape.ExtensionLine1);
				var legs = start == 0 ? (P(10, 0), P(0, 4)) : (P(0, 4), P(10, 0));
				AssertPoint(legs.Item1, end0);
				AssertPoint(legs.Item2, end1);
			}
		}

		[Fact]
		public void LineCopiesAreParallelClonesOffsetAlongThePerpendicularTowardsTheClick()
		{
			// LineCopyTool: foot of the perpendicular from the click, copy i at i * step along it.
			var src = Line(0, 0, 10, 5);
			src.LineStyle = new LineStyle(unchecked((int)0xFF00FF00), 0.3f, LineTypeManager.LineTypeList[0], 0);
			var click = P(1, 12);
			var v = click - CrossPointHelper.GetPerpPoint(src.P0, src.P1, click).P;
			var distance = v.Hypot();
			v.Unit();
			var copies = Enumerable.Range(1, 3).Select(i =>
			{
				var c = src.Clone();
				c.Offset(v * (distance / 3 * i));
				return (LineShape)c;
			}).ToList();

			AssertPoint(P(0, 0), src.P0);
			AssertPoint(P(10, 5), src.P1);
			for (var i = 0; i < 3; i++)
			{
				Assert.True(copies[i].LineStyle.Equals(src.LineStyle));
				AssertPoint(src.P1 - src.P0, copies[i].P1 - copies[i].P0);
				var foot = CrossPointHelper.GetPerpPoint(src.P0, src.P1, copies[i].P0).P;
				Assert.Equal(distance / 3 * (i + 1), (copies[i].P0 - foot).Hypot(), 9);
			}
			// The last copy runs through the click.
			Assert.True(CadMath.FloatEQ(0, CadPoint.Cross(copies[2].P1 - copies[2].P0, click - copies[2].P0)));
		}
	}

	/// <summary>
	/// HatchingTool's hatching: HatchingStyle.MakeHatching over the selected shapes, from the paper
	/// origin. The styles are shared statics (SetLineStyle changes them), so their tests stay in
	/// this one class.
	/// </summary>
	public class HatchingTests
	{
		private static readonly DrawContext D = DrawContext.CreateDrawDC();

		/// <summary>A 10 x 10 outline from (0,1) made of four loose lines (one reversed) and a square hole (3,5)-(7,7).</summary>
		private static List<CadShape> OutlineWithHole()
		{
			static LineShape L(double x0, double y0, double x1, double y1)
			{
				var l = new LineShape();
				l.P0.Set(new CadPoint(x0, y0));
				l.P1.Set(new CadPoint(x1, y1));
				return l;
			}
			var hole = new PolylineShape { IsClosed = true };
			foreach (var (x, y) in new[] { (3.0, 5.0), (7.0, 5.0), (7.0, 7.0), (3.0, 7.0) })
			{
				hole.AddPoint(new CadPoint(x, y));
			}
			return new List<CadShape> { L(0, 1, 10, 1), L(10, 11, 10, 1), L(10, 11, 0, 11), L(0, 11, 0, 1), hole };
		}

		private static List<LineShape> Hatch(string style, double space, double angle, LineStyle? lineStyle = null)
		{
			var hs = HatchingStyleManager.GetHatchingStyle(style)!;
			hs.SetLineStyle(lineStyle ?? new LineStyle());
			var group = new GroupShape();
			hs.MakeHatching(group, OutlineWithHole(), new CadPoint(), 2, space, angle, D);
			return group.Shapes.Cast<LineShape>().ToList();
		}

		private static List<(double, double, double)> Rows(IEnumerable<LineShape> lines) => lines
			.Select(l => (Math.Round(l.P0.Y, 6), Math.Round(Math.Min(l.P0.X, l.P1.X), 6), Math.Round(Math.Max(l.P0.X, l.P1.X), 6)))
			.OrderBy(x => x).ToList();

		[Fact]
		public void HatchLinesFillTheJoinedOutlineAroundTheHoleInTheLineStyle()
		{
			var blue = new LineStyle(unchecked((int)0xFF0000FF), 0.25f, LineTypeManager.LineTypeList[0], 0);
			var lines = Hatch("single", 1, 0, blue);

			Assert.Equal(new[] { (2.0, 0.0, 10.0), (4.0, 0.0, 10.0), (6.0, 0.0, 3.0), (6.0, 7.0, 10.0), (8.0, 0.0, 10.0), (10.0, 0.0, 10.0) }, Rows(lines));
			Assert.All(lines, l => Assert.True(l.LineStyle.Equals(blue)));
			Assert.NotSame(lines[0].LineStyle, lines[1].LineStyle);
		}

		[Fact]
		public void DoubleStyleAddsAParallelLineAtTheSpaceAndCrossStyleATurnedPass()
		{
			var doubled = Rows(Hatch("double", 0.5, 0)).Where(r => r.Item2 == 0 && r.Item3 == 10).Select(r => r.Item1);
			Assert.Equal(new[] { 2.0, 2.5, 4.0, 4.5, 8.0, 8.5, 10.0, 10.5 }, doubled);

			var cross = Hatch("cross", 0, 0);
			Assert.Equal(6, cross.Count(l => CadMath.FloatEQ(l.P0.Y, l.P1.Y)));
			// The second pass is vertical; x = 4 and 6 run through the hole, so they come in two pieces.
			var vertical = cross.Where(l => CadMath.FloatEQ(l.P0.X, l.P1.X) && l.P0.X > 0.5 && l.P0.X < 9.5);
			Assert.Equal(new[] { 2.0, 4.0, 4.0, 6.0, 6.0, 8.0 }, vertical.Select(l => Math.Round(l.P0.X, 6)).OrderBy(x => x));
		}
	}
}
