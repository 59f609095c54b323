/*
 * Each test wraps one tool in a ToolScope, adds the base lines or circles, picks them through
 * t.Pick, then drives the host with moves and clicks as a user would. The result is read from
 * t.Shapes, where the new shape follows the base shapes in the order they were added, so its index
 * equals the number of base shapes. Expected points are worked out by hand from the geometry and
 * compared with Geo's Near and Points helpers.
 */
using CadMath2D;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using Standard;
using Xunit;
using static PreCad.Tests.Plugins.Geo;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 005_Standard's tools that draw on picked lines and circles.
	/// </summary>
	[Collection("Document")]
	public class StandardSelectionTests
	{
		[Fact]
		public void AngledLineRunsAtTheOptionAngleToThePickedLineAndEndsOnTheRightClick()
		{
			using var t = new ToolScope(new AngledLineTool());
			var baseLine = t.Add(Line(0, 0, 100, 0));
			t.Pick(baseLine, P(50, 0));
			t.Host.Click(P(10, 10));
			t.Host.Move(P(30, 40));
			Assert.True(t.Host.RightClick(P(30, 40)));

			// 45 degrees to the picked line, ending at the cursor's foot on the nearer of the two rays.
			var line = Assert.IsType<LineShape>(t.Shapes[1]);
			// Worked: the cursor lies (20, 30) from the start; its foot on the 45 degree ray is 25
			// along each axis, giving (35, 35) at 7.1 from the cursor, while the foot (5, 15) on
			// the 135 degree ray lies 35.4 away.
			Near(P(10, 10), line.P0);
			Near(P(35, 35), line.P1);
		}

		[Fact]
		public void OrthogonalLineStandsPerpendicularOnThePickedLine()
		{
			using var t = new ToolScope(new OrthogonalLineTool());
			var baseLine = t.Add(Line(0, 0, 100, 0));
			t.Pick(baseLine, P(50, 0));
			t.Host.Click(P(10, 10));
			t.Host.Click(P(50, 30));

			var line = Assert.IsType<LineShape>(t.Shapes[1]);
			Near(P(10, 10), line.P0);
			// The end is the foot of the second click (50, 30) on the perpendicular through (10,
			// 10), so only its y is kept.
			Near(P(10, 30), line.P1);
		}

		[Fact]
		public void ParaLineRunsParallelToThePickedLineAndCancelFinishesIt()
		{
			using var t = new ToolScope(new ParaLineTool());
			var baseLine = t.Add(Line(0, 0, 100, 50));
			t.Pick(baseLine, P(50, 25));
			t.Host.Click(P(0, 20));
			t.Host.Move(P(40, 60));
			t.Host.Cancel(P(40, 60));

			var line = Assert.IsType<LineShape>(t.Shapes[1]);
			Near(P(0, 20), line.P0);
			// Worked: the base runs along (2, 1); the cursor lies (40, 40) from the start, which
			// projects to 24 times (2, 1), so the end is (0, 20) + (48, 24).
			Near(P(48, 44), line.P1);
		}

		[Fact]
		public void ParaLineFinishesOnTheClickOfItsSecondPoint()
		{
			using var t = new ToolScope(new ParaLineTool());
			var baseLine = t.Add(Line(0, 0, 100, 50));
			t.Pick(baseLine, P(50, 25));
			t.Host.Click(P(0, 20));
			t.Host.Move(P(40, 60));
			t.Host.Click(P(40, 60));

			var line = Assert.IsType<LineShape>(t.Shapes[1]);
			Near(P(0, 20), line.P0);
			Near(P(48, 44), line.P1);
			// Unlike Cancel, the second click both fixes the end and returns the host to select
			// mode.
			Assert.True(t.Host.IsSelectMode);
		}

		[Fact]
		public void MiddleLineRunsHalfwayBetweenTheTwoPickedLinesOverTheClickedSpan()
		{
			using var t = new ToolScope(new MiddleLineTool());
			var a = t.Add(Line(0, 0, 100, 0));
			var b = t.Add(Line(0, 20, 100, 20));
			t.Pick(a, P(50, 0));
			t.Pick(b, P(50, 20));
			t.Host.Click(P(10, 5));
			t.Host.Move(P(60, 5));
			t.Host.Click(P(60, 5));

			var line = Assert.IsType<LineShape>(t.Shapes[2]);
			// The picked lines lie at y 0 and 20, so the middle is y 10; the clicks' x values, 10
			// and 60, give the ends.
			Near(P(10, 10), line.P0);
			Near(P(60, 10), line.P1);
		}

		[Fact]
		public void TangentLineRunsFromTheCircleToTheClickOnThePickedSide()
		{
			using var t = new ToolScope(new TangentLineTool());
			var circle = t.Add(Circle(0, 0, 10));
			t.Pick(circle, P(7, 7));
			t.Host.Move(P(30, 0));
			t.Host.Click(P(30, 0));

			var line = Assert.IsType<LineShape>(t.Shapes[1]);
			// Worked: from (30, 0) to a circle of radius 10 at the origin, the touch point has x =
			// 100 / 30 and y = sqrt(100 - 100 / 9); the pick at (7, 7) chooses the upper of the
			// two.
			Near(P(10.0 / 3, Math.Sqrt(800.0 / 9)), line.P0);
			Near(P(30, 0), line.P1);
		}

		[Fact]
		public void TangentLine2TakesTheTangentOfTheTwoCirclesNearestThePicks()
		{
			using var t = new ToolScope(new TangentLine2Tool());
			var a = t.Add(Circle(0, 0, 10));
			var b = t.Add(Circle(50, 0, 10));
			t.Pick(a, P(0, 10));
			t.Pick(b, P(50, 10));
			t.Host.Click(P(25, 30));

			var line = Assert.IsType<LineShape>(t.Shapes[2]);
			// Ordered by X so the check does not depend on which end the tool writes first; picks
			// on both top halves give the upper outer tangent, y = 10.
			Points(new[] { line.P0, line.P1 }.OrderBy(q => q.X), 0, 10, 50, 10);
		}

		[Fact]
		public void CircleOnLineTouchesThePickedLineWithItsCentreAtTheCursor()
		{
			using var t = new ToolScope(new CircleOnLineTool());
			var baseLine = t.Add(Line(0, 0, 100, 0));
			t.Pick(baseLine, P(50, 0));
			t.Host.Move(P(30, 10));
			t.Host.DoubleClick(P(30, 10));

			var circle = Assert.IsType<CircleShape>(t.Shapes[1]);
			Near(P(30, 10), circle.P0);
			// The radius is the cursor's distance to the picked line, here its y of 10.
			Near(10, circle.Radius);
		}

		[Fact]
		public void CircleOn2LineKeepsTheCandidateNearestTheRightClick()
		{
			using var t = new ToolScope(new CircleOn2LineTool());
			var a = t.Add(Line(0, 0, 100, 0));
			var b = t.Add(Line(0, 0, 0, 100));
			t.Pick(a, P(50, 0));
			t.Pick(b, P(0, 50));
			// The circles touching both lines through the click: radius 20 (2 -/+ sqrt 2).
			t.Host.Click(P(20, 20));
			t.Host.RightClick(P(11.7, 0.5));

			var circle = Assert.IsType<CircleShape>(t.Shapes[2]);
			// A circle at (r, r) touching both axes passes (20, 20) when sqrt 2 (20 - r) = r; the
			// smaller root, about 11.72, touches the x axis at (11.72, 0), right beside the right
			// click.
			var r = 20 * (2 - Math.Sqrt(2));
			Near(r, circle.Radius);
			Near(P(r, r), circle.P0);
		}

		[Fact]
		public void CircleOn3LineAddsTheCandidateNearestTheDoubleClick()
		{
			using var t = new ToolScope(new CircleOn3LineTool());
			var left = t.Add(Line(0, -50, 0, 50));
			var bottom = t.Add(Line(-50, 0, 50, 0));
			var right = t.Add(Line(20, -50, 20, 50));
			t.Pick(left, P(0, 5));
			t.Pick(bottom, P(10, 0));
			t.Pick(right, P(20, 5));
			// Two circles touch the three lines: radius 10 above and below the bottom line.
			t.Host.Click(P(10, 0));
			t.Host.DoubleClick(P(10, -19));

			var circle = Assert.IsType<CircleShape>(t.Shapes[3]);
			// The lower circle's bottom point (10, -20) lies next to the double click at (10,
			// -19), so it wins over the upper circle.
			Near(P(10, -10), circle.P0);
			Near(10, circle.Radius);
		}

		[Fact]
		public void EllipseOn2LineTouchesBothPickedLinesAtTheirPickedEnds()
		{
			using var t = new ToolScope(new EllipseOn2LineTool());
			var a = t.Add(Line(0, 0, 60, 0));
			var b = t.Add(Line(0, 0, 0, 40));
			t.Pick(a, P(30, 0));
			t.Pick(b, P(0, 20));

			// Tangent at (60, 0) and (0, 40), the ends on the picked side of the corner.
			var oval = Assert.IsType<CircleShape>(t.Shapes[2]);
			// No click is needed: the second pick makes the ellipse. Here the centre is the corner
			// opposite the lines' crossing and the semi-axes are 60 and 40; they are rounded and
			// sorted because either of Radius and Radius times Flatness may be the longer.
			Near(P(60, 40), oval.P0);
			Assert.Equal(new[] { 40.0, 60.0 }, new[] { oval.Radius, oval.Radius * oval.Flatness }.Select(v => Math.Round(v, 6)).OrderBy(v => v));
		}

		[Fact]
		public void CircleCenterCrossesEachPickedCircleWithCentreLines()
		{
			using var t = new ToolScope(new CircleCenterTool());
			var circle = t.Add(Circle(10, 10, 10));
			t.Pick(circle, P(20, 10));

			// Ratio 110 %: half-length 11.
			var lines = t.Shapes.OfType<LineShape>().ToList();
			Assert.Equal(2, lines.Count);
			// The horizontal centre line comes first in the drawing, then the vertical one.
			Points(new[] { lines[0].P0, lines[0].P1 }, -1, 10, 21, 10);
			Points(new[] { lines[1].P0, lines[1].P1 }, 10, -1, 10, 21);
		}

		[Fact]
		public void DividePointMarksThePickedLineInEqualParts()
		{
			using var t = new ToolScope(new DividePointTool());
			var line = t.Add(Line(0, 0, 90, 0));
			t.Pick(line, P(45, 0));

			var markers = t.Shapes.OfType<MarkerShape>().ToList();
			// The 90 long line is cut into 30 long parts, so markers sit on both ends and the two
			// inner points.
			Points(markers.Select(m => m.P0), 0, 0, 30, 0, 60, 0, 90, 0);
			Assert.All(markers, m => Assert.True(m.LineStyle.IsConstruction));
		}

		[Fact]
		public void SkewDimensionSlidesThePickedDimensionAlongItsLine()
		{
			using var t = new ToolScope(new SkewDimensionTool());
			var dim = new DimensionShape();
			dim.P0.Set(0, 0);
			dim.P1.Set(100, 0);
			dim.Direction.Set(0, 1);
			dim.ExtensionLine0 = 10;
			dim.ExtensionLine1 = 10;
			t.Add(dim);
			t.Pick(dim, P(50, 5));
			t.Host.Move(P(55, 5));
			t.Host.Click(P(60, 5));

			// The line through the extension ends' foot (50, 10) and the cursor meets P0-P1 20 further on.
			var skewed = Assert.IsType<DimensionShape>(Assert.Single(t.Shapes));
			// The picked dimension is replaced by a new shape rather than changed in place, so the
			// drawing still holds exactly one shape.
			Assert.NotSame(dim, skewed);
			Near(P(20, 0), skewed.P0);
			Near(P(120, 0), skewed.P1);
			// The new direction runs from the meeting point (70, 0) back to the foot (50, 10),
			// that is (-20, 10) normalised, and the extension length is that segment's length,
			// sqrt 500.
			Near(P(-2 / Math.Sqrt(5), 1 / Math.Sqrt(5)), skewed.Direction);
			Near(Math.Sqrt(500), skewed.ExtensionLine0);
		}
	}
}
