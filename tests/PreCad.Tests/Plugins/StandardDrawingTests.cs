/*
 * Drives 005_Standard's drawing tools through a ToolScope and checks the shapes each one adds to
 * the drawing. Each test wraps one tool, feeds it cursor events through the scope's Host (moves,
 * clicks, right clicks, drags, cancels and commands), then reads t.Shapes. Geo's statically
 * imported helpers build points with P and check them with Near and Points. Every class in the
 * "Document" collection shares that collection, so xUnit runs these tests one at a time with the
 * others in it rather than in parallel.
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
	/// 005_Standard's tools that draw from clicked points.
	/// </summary>
	[Collection("Document")]
	public class StandardDrawingTests
	{
		[Fact]
		public void MarkerPutsARotatedConstructionMarkerAtEachClick()
		{
			using var t = new ToolScope(new MarkerTool());
			// The option is set before any click, so the expected 30 degrees on the marker comes
			// from it and not from the cursor.
			t.Option<OptionItemDouble>("Angle").Value = 30;
			t.Host.Move(P(1, 1));
			t.Host.Click(P(10, 20));
			t.Host.Click(P(30, 20));

			// Two clicks give two markers. Only the first is checked: its P0 is the click at (10,
			// 20), not the earlier Move to (1, 1).
			Assert.Equal(2, t.Shapes.Count);
			var m = Assert.IsType<MarkerShape>(t.Shapes[0]);
			Near(P(10, 20), m.P0);
			Near(30, m.Angle);
			Assert.True(m.LineStyle.IsConstruction);
		}

		[Fact]
		public void BaselinePutsACrossOfPaperWideLinesThroughTheClick()
		{
			using var t = new ToolScope(new BaselineTool());
			t.Host.Click(P(10, 20));

			// The expected lines run the full paper width and height, so the test reads the size
			// from the host instead of fixing the numbers.
			var size = t.Host.PaperSize.GetSize();
			var lines = t.Shapes.Cast<LineShape>().ToList();
			Assert.Equal(2, lines.Count);
			// The paper is centred on the origin.
			Points(new[] { lines[0].P0, lines[0].P1 }, -size.Width / 2, 20, size.Width / 2, 20);
			Points(new[] { lines[1].P0, lines[1].P1 }, 10, -size.Height / 2, 10, size.Height / 2);
		}

		[Fact]
		public void BreakLineDrawsAZigzagBetweenTheClickAndTheRightClick()
		{
			using var t = new ToolScope(new BreakLineTool());
			t.Host.Move(P(0, 0));
			t.Host.Click(P(0, 0));
			// The right click must be taken by the tool and return true. The first click and the
			// right click span 0 to 100 along the x axis.
			Assert.True(t.Host.RightClick(P(100, 0)));

			var zigzag = Assert.IsType<PolylineShape>(Assert.Single(t.Shapes));
			// The span's midpoint is 50. The expected notch runs from 47 to 53, with a peak of +3
			// at 48.5 and a trough of -3 at 51.5, and the line is straight on either side of it.
			Points(zigzag.Points, 0, 0, 47, 0, 48.5, 3, 51.5, -3, 53, 0, 100, 0);
		}

		[Fact]
		public void HalfCircleTakesTheDiameterThenTheSide()
		{
			using var t = new ToolScope(new HalfCircleTool());
			t.Host.Click(P(0, 0));
			t.Host.Click(P(20, 0));
			t.Host.Click(P(10, 5));

			// The first two clicks are the diameter from (0, 0) to (20, 0), giving centre (10, 0)
			// and radius 10. The click at (10, 5) lies above the diameter, so the upper half is
			// kept.
			var arc = Assert.IsType<ArcShape>(Assert.Single(t.Shapes));
			Near(P(10, 0), arc.P0);
			Near(10, arc.Radius);
			// The half on the side of the third click, counter-clockwise after Normalize.
			Near(0, arc.StartAngle);
			Near(180, arc.SweepAngle);
		}

		[Fact]
		public void QuarterCircleTakesTheCentreTheStartThenTheSide()
		{
			using var t = new ToolScope(new QuarterCircleTool());
			t.Host.Click(P(0, 0));
			t.Host.Click(P(10, 0));
			t.Host.Click(P(7, -7));

			// The centre is (0, 0) and the start is (10, 0), giving radius 10. The side click (7,
			// -7) lies below the x axis, so the quarter runs from 270 to 360 degrees.
			var arc = Assert.IsType<ArcShape>(Assert.Single(t.Shapes));
			Near(P(0, 0), arc.P0);
			Near(10, arc.Radius);
			Near(270, arc.StartAngle);
			Near(90, arc.SweepAngle);
		}

		[Fact]
		public void OvalTakesCentreRadiusAndFlatnessAndCancelFinishesAtTheFixedAngle()
		{
			using var t = new ToolScope(new OvalTool());
			t.Host.Click(P(0, 0));
			t.Host.Click(P(10, 0));
			t.Host.Click(P(3, 5));
			// After three clicks the oval is still waiting for its angle, so nothing has been
			// added yet.
			Assert.Empty(t.Shapes);
			// The angle is an option (checked, 0): the cancel steps over it and finishes the oval.
			t.Host.Cancel(P(3, 5));

			var oval = Assert.IsType<CircleShape>(Assert.Single(t.Shapes));
			Near(P(0, 0), oval.P0);
			Near(10, oval.Radius);
			Near(0.5, oval.Flatness);
			Near(0, oval.Angle);
		}

		[Fact]
		public void Oval2PFitsTheEllipseInTheTwoCorners()
		{
			using var t = new ToolScope(new Oval2PTool());
			t.Host.Click(P(0, 0));
			t.Host.Click(P(20, 10));

			// The corners span a 20 by 10 box. The expected centre is its middle, the radius 10 is
			// half its width, and the flatness 0.5 is its height over its width.
			var oval = Assert.IsType<CircleShape>(Assert.Single(t.Shapes));
			Near(P(10, 5), oval.P0);
			Near(10, oval.Radius);
			Near(0.5, oval.Flatness);
		}

		[Fact]
		public void SplineTakesAPointPerClickAndTheRightClickFinishes()
		{
			using var t = new ToolScope(new SplineTool());
			t.Host.Move(P(0, 0));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(10, 10));
			t.Host.Click(P(10, 10));
			t.Host.Move(P(20, 0));
			t.Host.Click(P(20, 0));
			t.Host.Move(P(25, 5));
			t.Host.RightClick(P(25, 5));

			// The right click at (25, 5) finishes the spline without adding a point, so only the
			// three clicked points remain.
			var spline = Assert.IsType<SplineShape>(Assert.Single(t.Shapes));
			Points(spline.Points, 0, 0, 10, 10, 20, 0);
		}

		/// <summary>
		/// Cancel right after a click takes back that click alone: its point follows the cursor again.
		/// </summary>
		[Fact]
		public void SplineCancelAfterAClickTakesBackOnlyThatClick()
		{
			using var t = new ToolScope(new SplineTool());
			t.Host.Move(P(0, 0));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(10, 10));
			t.Host.Click(P(10, 10));
			t.Host.Command("EditCancel");
			t.Host.Move(P(5, 5));
			t.Host.Click(P(5, 5));
			t.Host.Move(P(20, 0));
			t.Host.RightClick(P(20, 0));

			// EditCancel removes (10, 10). The next click puts (5, 5) in its place, and the right
			// click adds nothing, which leaves two points.
			Points(Assert.IsType<SplineShape>(Assert.Single(t.Shapes)).Points, 0, 0, 5, 5);
		}

		[Fact]
		public void BezierTakesThreePointsPerSegmentAndTheRightClickDropsTheTrailingOne()
		{
			using var t = new ToolScope(new BezierTool());
			t.Host.Move(P(0, 0));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(30, 0));
			t.Host.Click(P(30, 0));
			t.Host.Click(P(10, 10));
			t.Host.Click(P(20, 10));
			t.Host.Move(P(40, 0));
			t.Host.RightClick(P(40, 0));

			// The second click (30, 0) is expected as the segment's end point and the next two
			// clicks as its control points. The right click at (40, 0) adds no point.
			var bezier = Assert.IsType<BezierShape>(Assert.Single(t.Shapes));
			Points(bezier.Points, 0, 0, 10, 10, 20, 10, 30, 0);
		}

		[Fact]
		public void FreeHandSamplesTheDragAtTheSpacingAndTheReleaseEndsIt()
		{
			using var t = new ToolScope(new FreeHandTool());
			t.Host.Move(P(0, 0));
			// The drag runs through six points. (6, 0) lies 1 from (5, 0) and (10, 6) lies 1 from
			// (10, 5), which is why the expected polyline has four points.
			t.Host.Drag(P(0, 0), P(5, 0), P(6, 0), P(10, 0), P(10, 5), P(10, 6));

			var line = Assert.IsType<PolylineShape>(Assert.Single(t.Shapes));
			// (6, 0) and (10, 6) lie closer than Space (2) to the point before.
			Points(line.Points, 0, 0, 5, 0, 10, 0, 10, 5);
		}

		[Fact]
		public void DoubleLineOffsetsBothSidesOfTheClickedPathAndFinishesOnTheRightClick()
		{
			using var t = new ToolScope(new DoubleLineTool());
			t.Host.Move(P(0, 0));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(100, 0));
			t.Host.Click(P(100, 0));
			t.Host.Move(P(100, 50));
			t.Host.Click(P(100, 50));
			t.Host.RightClick(P(100, 50));

			// Gap 25: each side 12.5 off the path, mitred at the corner; without the polyline option the
			// sides come as line segments.
			var ends = t.Shapes.Cast<LineShape>().Select(l => (Math.Round(l.P0.X, 6), Math.Round(l.P0.Y, 6), Math.Round(l.P1.X, 6), Math.Round(l.P1.Y, 6))).ToList();
			// The path turns at (100, 0). The inner side's corner is at 100 - 12.5 = 87.5 and the
			// outer side's at 100 + 12.5 = 112.5. Both sides end at y = 50, the last click.
			Assert.Equal(4, ends.Count);
			Assert.Contains((0.0, 12.5, 87.5, 12.5), ends);
			Assert.Contains((87.5, 12.5, 87.5, 50.0), ends);
			Assert.Contains((0.0, -12.5, 112.5, -12.5), ends);
			Assert.Contains((112.5, -12.5, 112.5, 50.0), ends);
		}

		[Fact]
		public void CloudMarkDrawsAClosedCloudAroundTheDraggedStroke()
		{
			using var t = new ToolScope(new CloudMarkTool());
			t.Host.Move(P(-5, -5));
			t.Host.Drag(P(0, 0), P(10, 0), P(10, 10), P(0, 10));

			var cloud = Assert.IsType<BezierShape>(Assert.Single(t.Shapes));
			// The first and last control points coincide, which is how the closed outline is
			// checked.
			Near(cloud.Points[0], cloud.Points[^1]);
			// One bump per stroke step (3) and two more (6 + 4) back to the start, three points each.
			Assert.Equal(1 + 3 * 5, cloud.Points.Count);
		}

		[Fact]
		public void LeaderRunsFromTheFirstClickToTheSecondWithTheTypedText()
		{
			using var t = new ToolScope(new LeaderTool());
			t.Host.Move(P(0, 0));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(20, 10));
			t.Host.Click(P(20, 10));

			var leader = Assert.IsType<LeaderShape>(Assert.Single(t.Shapes));
			Points(leader.Points, 0, 0, 20, 10);
			Assert.Equal("text", leader.Text);
		}

		[Fact]
		public void BalloonRunsFromTheFirstClickToTheSecondWithTheTypedText()
		{
			using var t = new ToolScope(new BalloonTool());
			t.Host.Move(P(0, 0));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(20, 10));
			t.Host.Click(P(20, 10));

			var balloon = Assert.IsType<BalloonShape>(Assert.Single(t.Shapes));
			Points(balloon.Points, 0, 0, 20, 10);
			Assert.Equal("text", balloon.Text);
		}

		[Fact]
		public void MultiTextTakesItsTextFromThePropertyDialogOnTheRightClick()
		{
			using var t = new ToolScope(new MultiTextTool());
			// The dialog is replaced by a function that sets the text and returns true, as if the
			// user accepted it. No window opens.
			t.Host.ShapePropertyDialog = s => { ((TextShape)s).Text = "Hello"; return true; };
			t.Host.Move(P(5, 5));
			t.Host.RightClick(P(5, 5));
			// The angle is fixed (checked, 0), so the click places the text.
			t.Host.Click(P(5, 5));

			var text = Assert.IsType<TextShape>(Assert.Single(t.Shapes));
			Assert.Equal("Hello", text.Text);
			Near(P(5, 5), text.P0);
			Near(0, text.Angle);
			// The dialog's text becomes the next default.
			Assert.Equal("Hello", t.Option<OptionItemText>("text").Value);
		}

		[Fact]
		public void OutlineTextTurnsTheTextIntoClosedPolylinesCentredOnTheClick()
		{
			using var t = new ToolScope(new OutlineTextTool());
			t.Host.Click(P(50, 50));

			Assert.NotEmpty(t.Shapes);
			Assert.All(t.Shapes, s => Assert.True(Assert.IsType<PolylineShape>(s).IsClosed));
			var points = t.Shapes.SelectMany(s => ((PolylineShape)s).Points).ToList();
			// The middle of the bounding box of all outline points must land on the click at (50,
			// 50).
			Near(P(50, 50), P((points.Min(q => q.X) + points.Max(q => q.X)) / 2, (points.Min(q => q.Y) + points.Max(q => q.Y)) / 2));
		}
	}
}
