/*
 * Tests 005_Standard's editing tools and the rules those tools share. In StandardEditTests each
 * test adds shapes with t.Add, picks them with t.Pick at a point on the shape, and drives the host
 * with clicks, right clicks, double clicks, drags and boxes. It then compares the resulting
 * shapes, selection or messages with worked coordinates. StandardRuleTests checks how the host
 * routes the right button between picking and placing points, which shapes tools refuse and with
 * what message, and that a fillet with no corner reports its failure and resets. Both classes are
 * in the "Document" collection, so xUnit does not run them in parallel with each other.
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
	/// 005_Standard's tools that change or copy picked shapes.
	/// </summary>
	[Collection("Document")]
	public class StandardEditTests
	{
		/// <summary>
		/// Rounds each coordinate to six places so that floating-point error still lets results
		/// match exact tuples in Equal and Contains. The tuple order is (x0, y0, x1, y1).
		/// </summary>
		private static (double, double, double, double) Ends(LineShape l) => (Math.Round(l.P0.X, 6), Math.Round(l.P0.Y, 6), Math.Round(l.P1.X, 6), Math.Round(l.P1.Y, 6));

		[Fact]
		public void ChamferCutsTheCornerAtTheFixedLengthAndTrimsBothLines()
		{
			using var t = new ToolScope(new ChamferTool());
			var a = t.Add(Line(0, 0, 100, 0));
			var b = t.Add(Line(0, 0, 0, 100));
			// With the option checked, its stored length is used. The expected cut of 10 on each
			// line comes from that value.
			t.Option<OptionItemDouble>("Length").IsChecked = true;
			t.Pick(a, P(50, 0));
			t.Pick(b, P(0, 50));
			t.Host.Click(P(30, 30));

			var lines = t.Shapes.Cast<LineShape>().Select(Ends).ToList();
			// The result is three lines: the two trimmed lines and the chamfer edge. The edge's
			// ends are sorted by x, so the direction it was drawn in does not matter.
			Assert.Equal(3, lines.Count);
			Assert.Contains((10.0, 0.0, 100.0, 0.0), lines);
			Assert.Contains((0.0, 10.0, 0.0, 100.0), lines);
			var edge = lines[2];
			Assert.Equal(new[] { (0.0, 10.0), (10.0, 0.0) }, new[] { (edge.Item1, edge.Item2), (edge.Item3, edge.Item4) }.OrderBy(e => e.Item1));
		}

		[Fact]
		public void FilletRoundsTheCornerWithTheFixedRadiusOnADoubleClick()
		{
			using var t = new ToolScope(new FilletTool());
			var a = t.Add(Line(0, 0, 100, 0));
			var b = t.Add(Line(0, 0, 0, 100));
			t.Option<OptionItemDouble>("Radius").IsChecked = true;
			t.Pick(a, P(50, 0));
			t.Pick(b, P(0, 50));
			// The double click ends the tool. The expected fixed radius is 30, so the fillet
			// centre is (30, 30) and both lines are trimmed 30 from the corner. The sweep is
			// compared as an absolute value because its sign is not checked.
			t.Host.DoubleClick(P(80, 80));

			var lines = t.Shapes.OfType<LineShape>().Select(Ends).ToList();
			Assert.Contains((30.0, 0.0, 100.0, 0.0), lines);
			Assert.Contains((0.0, 30.0, 0.0, 100.0), lines);
			var arc = Assert.Single(t.Shapes.OfType<ArcShape>());
			Near(P(30, 30), arc.P0);
			Near(30, arc.Radius);
			Near(90, Math.Abs(arc.SweepAngle));
		}

		[Fact]
		public void EraseLineTrimsThePickedPieceBetweenTheCrossingLines()
		{
			using var t = new ToolScope(new EraseLineTool());
			var line = t.Add(Line(0, 0, 100, 0));
			t.Add(Line(30, -10, 30, 10));
			t.Add(Line(60, -10, 60, 10));
			// The pick at (45, 0) lies between the crossings at 30 and 60, so that piece goes. The
			// four lines left are the two remnants and the two crossing lines.
			t.Pick(line, P(45, 0));

			var lines = t.Shapes.Cast<LineShape>().Select(Ends).ToList();
			Assert.Equal(4, lines.Count);
			Assert.Contains((0.0, 0.0, 30.0, 0.0), lines);
			Assert.Contains((60.0, 0.0, 100.0, 0.0), lines);
		}

		[Fact]
		public void EraseLineByDragKeepsAPickedShapeTheLineMissesOnce()
		{
			using var t = new ToolScope(new EraseLineTool());
			t.Add(Line(0, 0, 100, 0));
			t.Add(Line(49, 8, 51, 8));
			// Right to left: the box takes both lines; its diagonal crosses only the first.
			t.Host.DragBox(P(60, -10), P(40, 10));

			// The box's diagonal runs from (60, -10) to (40, 10) and meets y = 8 at x = 42. That
			// is outside the short line's span of 49 to 51, so the short line survives.
			Assert.Single(t.Shapes.OfType<LineShape>(), l => Ends(l) == (49.0, 8.0, 51.0, 8.0));
		}

		[Fact]
		public void ExtendLineStretchesThePickedEndToTheBoundary()
		{
			using var t = new ToolScope(new ExtendLineTool());
			var boundary = t.Add(Line(100, -50, 100, 50));
			var line = t.Add(Line(0, 0, 50, 0));
			t.Pick(boundary, P(100, 0));
			t.Pick(line, P(40, 0));

			// The pick at 40 is nearer the end at 50, so that end moves to the boundary at x = 100
			// while (0, 0) stays.
			Assert.Equal((0.0, 0.0, 100.0, 0.0), Ends(Assert.IsType<LineShape>(t.Shapes[1])));
			// The boundary stays picked for the next line.
			Assert.Same(boundary, Assert.Single(t.Host.SelectedShapes).Shape);
		}

		[Fact]
		public void CutLineSplitsThePickedLineAtTheClick()
		{
			using var t = new ToolScope(new CutLineTool());
			var line = t.Add(Line(0, 0, 100, 0));
			t.Pick(line, P(50, 0));
			t.Host.Move(P(40, 1));
			// The click at (40, 1) is off the line. The cut is expected at (40, 0), directly below
			// it on the line.
			t.Host.Click(P(40, 1));

			var lines = t.Shapes.Cast<LineShape>().Select(Ends).ToList();
			Assert.Equal(2, lines.Count);
			Assert.Contains((0.0, 0.0, 40.0, 0.0), lines);
			Assert.Contains((40.0, 0.0, 100.0, 0.0), lines);
		}

		[Fact]
		public void CutCurveSplitsABezierAtAVertexOrInsideASegmentIntoSeparateParts()
		{
			// Built without a tool: a start point and two curve segments of three points each,
			// seven points in all.
			var bezier = new BezierShape();
			bezier.AddPoint(P(0, 0));
			bezier.AddCurve(P(1, 1), P(2, 1), P(3, 0));
			bezier.AddCurve(P(4, -1), P(5, -1), P(6, 0));

			// With (3, 0) the split falls on the fourth point, (3, 0), the end of the first
			// segment, and both parts carry that coordinate.
			var atVertex = bezier.CutCurve(3, 0);
			Points(atVertex[0].Points, 0, 0, 1, 1, 2, 1, 3, 0);
			Points(atVertex[1].Points, 3, 0, 4, -1, 5, -1, 6, 0);

			var inside = bezier.CutCurve(0, 0.5);
			// The parts' joining points must be separate objects, so editing one part's end leaves
			// the other's alone.
			Assert.NotSame(inside[0].Points[^1], inside[1].Points[0]);
		}

		[Fact]
		public void StretchMovesTheEndsInsideTheBoxByTheClickedOffset()
		{
			using var t = new ToolScope(new StretchTool());
			t.Add(Line(0, 0, 100, 0));
			// The box from (90, -5) to (110, 5) holds only the end at (100, 0). The clicks give an
			// offset of (25, 10), which moves that end to (125, 10).
			t.Host.DragBox(P(90, -5), P(110, 5));
			t.Host.Click(P(95, 0));
			t.Host.Click(P(120, 10));

			Assert.Equal((0.0, 0.0, 125.0, 10.0), Ends(Assert.IsType<LineShape>(Assert.Single(t.Shapes))));
		}

		/// <summary>
		/// The turn ends on the click of its second point, or on a cancel there.
		/// </summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RotateTurnsThePickedShapesAboutTheCentreByTheCursorAngle(bool click)
		{
			using var t = new ToolScope(new RotateTool());
			var line = t.Add(Line(10, 0, 20, 0));
			t.Pick(line, P(15, 0));
			// The right click ends the selection at the reference point, the click sets the centre.
			Assert.True(t.Host.RightClick(P(20, 0)));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(0, 20));
			if (click) t.Host.Click(P(0, 20)); else t.Host.Cancel(P(0, 20));

			// The centre is (0, 0), the reference is (20, 0) and the cursor is (0, 20), a 90
			// degree turn. That maps (10, 0) to (0, 10) and (20, 0) to (0, 20).
			Assert.Equal((0.0, 10.0, 0.0, 20.0), Ends(Assert.IsType<LineShape>(Assert.Single(t.Shapes))));
		}

		[Fact]
		public void ArrayCopyLaysTheShapeOnTheGridSpannedByTheTwoPoints()
		{
			using var t = new ToolScope(new ArrayCopyTool());
			var circle = t.Add(Circle(0, 0, 1));
			t.Pick(circle, P(1, 0));
			// The right click ends the selection at the reference point (0, 0), and the next click
			// starts the grid there.
			Assert.True(t.Host.RightClick(P(0, 0)));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(40, 40));
			Assert.True(t.Host.RightClick(P(40, 40)));

			// 5 x 5 over 40: a pitch of 10; without Copy the first one replaces the source.
			var centres = t.Shapes.Cast<CircleShape>().Select(c => (Math.Round(c.P0.X, 6), Math.Round(c.P0.Y, 6))).ToList();
			Assert.Equal(25, centres.Count);
			Assert.Equal(Enumerable.Range(0, 5).SelectMany(y => Enumerable.Range(0, 5).Select(x => (x * 10.0, y * 10.0))).OrderBy(c => c), centres.OrderBy(c => c));
		}

		[Fact]
		public void CircleCopyPlacesTheShapesEvenlyRoundTheCentre()
		{
			using var t = new ToolScope(new CircleCopyTool());
			var circle = t.Add(Circle(10, 0, 1));
			t.Pick(circle, P(11, 0));
			Assert.True(t.Host.RightClick(P(10, 0)));
			t.Host.Click(P(0, 0));
			t.Host.Move(P(10, 0));
			Assert.True(t.Host.RightClick(P(10, 0)));

			var centres = t.Shapes.Cast<CircleShape>().Select(c => c.P0).ToList();
			// The five copies are expected at steps of 72 degrees on a radius of 10 around (0, 0).
			// One of them is at (10, 0), where the source was.
			Assert.Equal(5, centres.Count);
			for (int i = 0; i < 5; i++)
			{
				var a = i * 2 * Math.PI / 5;
				Assert.Contains(centres, c => CadPoint.PointEQ(c, P(10 * Math.Cos(a), 10 * Math.Sin(a))));
			}
		}

		[Fact]
		public void CrossCopyCopiesTheShapesToTheCrossingsOfTheSecondPick()
		{
			using var t = new ToolScope(new CrossCopyTool());
			var circle = t.Add(Circle(0, 0, 1));
			var v = t.Add(Line(10, -10, 10, 10));
			var h = t.Add(Line(0, 5, 20, 5));
			t.Pick(circle, P(1, 0));
			Assert.True(t.Host.RightClick(P(0, 0)));
			// The lines picked second, v at x = 10 and h at y = 5, cross at (10, 5).
			t.Pick(v, P(10, 0));
			t.Pick(h, P(15, 5));
			Assert.True(t.Host.RightClick(P(15, 5)));

			// The crossing is found once, so it gets one copy; without Copy it moves the source there.
			Near(P(10, 5), Assert.Single(t.Shapes.OfType<CircleShape>()).P0);
		}

		[Fact]
		public void EvenlyCopyPutsTheCopiesBetweenTheTwoPickedLines()
		{
			using var t = new ToolScope(new EvenlyCopyTool());
			var a = t.Add(Line(0, 0, 100, 0));
			var b = t.Add(Line(0, 30, 100, 30));
			t.Pick(a, P(50, 0));
			t.Pick(b, P(50, 30));

			var lines = t.Shapes.Cast<LineShape>().Select(Ends).ToList();
			// The lines at 0 and 30 are kept, and the copies at 10 and 20 split the gap into three
			// equal parts.
			Assert.Equal(4, lines.Count);
			Assert.Contains((0.0, 10.0, 100.0, 10.0), lines);
			Assert.Contains((0.0, 20.0, 100.0, 20.0), lines);
		}

		[Fact]
		public void BaselineCopyMirrorsACopyOfTheShapesAboutTheTwoPointBaseline()
		{
			using var t = new ToolScope(new BaselineCopyTool());
			var line = t.Add(Line(10, 10, 20, 10));
			t.Pick(line, P(15, 10));
			Assert.True(t.Host.RightClick(P(15, 10)));
			t.Host.Click(P(0, 0));
			Assert.True(t.Host.RightClick(P(0, 20)));

			var lines = t.Shapes.Cast<LineShape>().Select(Ends).ToList();
			// The baseline from (0, 0) to (0, 20) is the y axis, so the copy has x negated. The
			// source stays first in the list.
			Assert.Equal(new[] { (10.0, 10.0, 20.0, 10.0), (-10.0, 10.0, -20.0, 10.0) }, lines);
		}

		[Fact]
		public void OverlapLineMergesTheOverlappingPickedLinesOnTheRightClick()
		{
			using var t = new ToolScope(new OverlapLineTool());
			var a = t.Add(Line(0, 0, 50, 0));
			var b = t.Add(Line(30, 0, 100, 0));
			t.Pick(a, P(10, 0));
			t.Pick(b, P(80, 0));
			Assert.True(t.Host.RightClick(P(80, 0)));

			Assert.Equal((0.0, 0.0, 100.0, 0.0), Ends(Assert.IsType<LineShape>(Assert.Single(t.Shapes))));
			// b is merged into a, which now spans 0 to 100, and the message counts one deleted
			// line.
			Assert.Equal("Deleted 1 overlapping lines and 0 overlapping circles", Assert.Single(t.Host.Messages));
		}

		[Fact]
		public void OperationJoinsTheTwoPickedOutlinesIntoOnePath()
		{
			using var t = new ToolScope(new OperationTool());
			var a = t.Add(Square(0, 0, 10));
			var b = t.Add(Square(5, 5, 10));
			t.Pick(a, P(0, 5));
			t.Pick(b, P(15, 10));

			var path = Assert.IsType<PathShape>(Assert.Single(t.Shapes));
			// The squares span 0 to 10 and 5 to 15, so the joined path's extent is expected from
			// (0, 0) to (15, 15).
			var e = path.GetCachedExtent(t.Host.DrawContext).Copy();
			e.Sort();
			Near(P(0, 0), P(e.Left, e.Bottom));
			Near(P(15, 15), P(e.Right, e.Top));
		}

		[Fact]
		public void ImageExportMovesTheExportAreaByTheDrag()
		{
			// OnActivating builds the WPF panel (ImageAreaControl): only the activation's second half runs.
			using var t = new ToolScope(new ImageExportTool(), activate: false);
			// OnActivated is called directly because the scope was built without activating the
			// tool.
			t.Host.Plugin.OnActivated();
			t.Host.Drag(P(0, 0), P(5, 0), P(10, 5));

			var area = Assert.IsType<PolylineShape>(t.Host.UIShape);
			// From the drag's first point to its last the offset is (10, 5). The expected area is
			// the one left after that move.
			Points(area.Points, -40, -45, 60, -45, 60, 55, -40, 55);
			Assert.True(t.Host.IsHandleVisible);
		}

		/// <summary>
		/// Builds a closed polyline whose corners go from (x, y) along x first, then up, then back.
		/// </summary>
		private static PolylineShape Square(double x, double y, double size)
		{
			var p = new PolylineShape();
			p.AddPoints(new[] { P(x, y), P(x + size, y), P(x + size, y + size), P(x, y + size) });
			p.IsClosed = true;
			return p;
		}
	}

	/// <summary>
	/// The rules 005's tools rest on: how PluginTool routes the right button, what the tools refuse to pick, and
	/// a failed construction.
	/// </summary>
	[Collection("Document")]
	public class StandardRuleTests
	{
		[Fact]
		public void PluginToolRoutesTheRightButtonByMode()
		{
			using var t = new ToolScope(new ArrayCopyTool());
			var circle = t.Add(Circle(0, 0, 1));
			// Picking: the plug-in's OnRButtonUp; with nothing picked it leaves the button to the context menu.
			Assert.False(t.Host.OnRButtonUp(P(0, 0), PreCad.Tool.ModifierKey.None));
			Assert.True(t.Host.IsSelectMode);
			t.Pick(circle, P(1, 0));
			Assert.True(t.Host.OnRButtonUp(P(0, 0), PreCad.Tool.ModifierKey.None));
			Assert.False(t.Host.IsSelectMode);
			// Placing points: a RButtonUp point; before the grid's second point it completes nothing, so the
			// menu opens and the drawing is unchanged.
			Assert.False(t.Host.OnRButtonUp(P(40, 40), PreCad.Tool.ModifierKey.None));
			// The right click was not taken, so the host offers its menu commands instead.
			Assert.NotEmpty(t.Host.ModifyCommands);
			Assert.Same(circle, Assert.Single(t.Shapes));
		}

		[Fact]
		public void ToolsRefuseShapesTheyCannotWorkOnAndSayWhy()
		{
			using var t = new ToolScope(new OperationTool());
			var open = new PolylineShape();
			open.AddPoints(new[] { P(0, 0), P(10, 0), P(10, 10) });
			var plugin = t.Host.Plugin;
			// An open polyline is refused with a message, and an arc is refused too, though its
			// message is not checked.
			Assert.False(plugin.IsShapeSelectable(open));
			Assert.Equal("The polyline is not closed.", plugin.GetCouldNotSelectMessage(open));
			Assert.False(plugin.IsShapeSelectable(Arc(0, 0, 10, 0, 90)));

			var fillet = new FilletTool();
			var flat = Arc(0, 0, 10, 0, 90);
			flat.Flatness = 0.5;
			Assert.False(fillet.IsShapeSelectable(flat));
			// The message is read through the IToolPlugin interface on a tool that is not wrapped
			// in a scope.
			Assert.Equal("An elliptic arc cannot be used.", ((PreCad.Plugin.IToolPlugin)fillet).GetCouldNotSelectMessage(flat));
		}

		[Fact]
		public void FilletOfParallelLinesReportsItAndStartsOver()
		{
			using var t = new ToolScope(new FilletTool());
			var a = t.Add(Line(0, 0, 100, 0));
			var b = t.Add(Line(0, 10, 100, 10));
			t.Pick(a, P(50, 0));
			t.Pick(b, P(50, 10));
			// Parallel lines have no corner, so the right click reaches a fillet that cannot be
			// built.
			Assert.True(t.Host.RightClick(P(50, 5)));

			Assert.Equal("Could not calculate.", Assert.Single(t.Host.Messages));
			Assert.True(t.Host.IsSelectMode);
			Assert.Empty(t.Host.SelectedShapes);
			// Both lines remain unchanged and in their original order.
			Assert.Equal(new CadShape[] { a, b }, t.Shapes);
		}
	}
}
