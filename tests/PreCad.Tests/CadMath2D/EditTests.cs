using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Parameters;
using CadMath2D.Path;
using Xunit;
using static PreCad.Tests.CadMath2DTests.Geo;

namespace PreCad.Tests.CadMath2DTests
{
	/// <summary>Offset, trim, extend, fillet, chamfer and clip: positive offsets go right, cuts come from the callbacks' crossings.</summary>
	public class EditTests
	{
		private static void AssertPoints(CadPoint[] expected, IReadOnlyList<CadPoint> actual)
		{
			Assert.Equal(expected.Length, actual.Count);
			for (int i = 0; i < expected.Length; i++) AssertPoint(expected[i], actual[i]);
		}

		/// <summary>Crossings of the segment p0-p1 with the vertical lines x = xs.</summary>
		private static List<CadPoint> CrossVertical(CadPoint p0, CadPoint p1, params double[] xs)
			=> xs.Where(x => (p0.X - x) * (p1.X - x) <= 0 && p0.X != p1.X).Select(x => p0 + (p1 - p0) * ((x - p0.X) / (p1.X - p0.X))).ToList();

		[Fact]
		public void PositiveOffsetGoesRightAndPolylineCornersAreMitred()
		{
			// The tool's sign: Cross(p - P0, P1 - P0) > 0 for a click right of the line.
			Assert.True(CadPoint.Cross(P(5, -3) - P(0, 0), P(10, 0) - P(0, 0)) > 0);
			var l = OffsetHelper.OffsetLine(P(0, 0), P(10, 0), 2);
			AssertPoint(P(0, -2), l.P0);
			AssertPoint(P(10, -2), l.P1);

			AssertPoints(new[] { P(0, 1), P(9, 1), P(9, 10) }, OffsetHelper.OffsetPolyline(new List<CadPoint> { P(0, 0), P(10, 0), P(10, 10) }, false, -1, false));
			var square = new List<CadPoint> { P(0, 0), P(10, 0), P(10, 10), P(0, 10) };
			AssertPoints(new[] { P(-1, -1), P(11, -1), P(11, 11), P(-1, 11) }, OffsetHelper.OffsetPolyline(square, true, 1, false));
		}

		[Fact]
		public void ReduceEndPointDropsEdgesThatTheOffsetTurnsRound()
		{
			// The 1-long top of the hump cannot take an inward offset of 2: its offset runs backwards.
			var pts = new List<CadPoint> { P(0, 0), P(10, 10), P(11, 10), P(21, 0) };
			var kept = OffsetHelper.OffsetPolyline(pts, false, 2, false);
			Assert.Equal(4, kept.Count);
			Assert.True(kept[2].X < kept[1].X);
			double s = Math.Sqrt(2);
			AssertPoints(new[] { P(s, -s), P(10.5, 10.5 - 2 * s), P(21 - s, -s) }, OffsetHelper.OffsetPolyline(pts, false, 2, true));
		}

		[Fact]
		public void BezierOffsetKeepsControlPointsAndItsDistanceWithinTolerance()
		{
			// A counter-clockwise half circle of radius 10; its right side is the outside.
			var arc = CurveConverter.ArcToBezier3(P(0, 0), 10, 1, 0, 0, 180).ToList();
			var split = OffsetHelper.OffsetBezier3(arc, 2, 0.001);
			foreach (var (pts, tol) in new[] { (split, 0.001), (OffsetHelper.OffsetBezier3Simple(arc, 2), 0.05) })
			{
				Assert.Equal(1, pts.Count % 3);
				AssertPoint(P(12, 0), pts[0]);
				AssertPoint(P(-12, 0), pts[^1]);
				Beziers.EnumBezier3Points(pts, (p0, p1, p2, p3, _) =>
				{
					foreach (var q in Beziers.CreateBezier3(p0, p1, p2, p3, 8, true))
					{
						Assert.InRange((BezierHelper.GetNearBezier3PointOnSegment(arc, q)!.P - q).Hypot(), 2 - tol, 2 + tol);
					}
					return true;
				});
			}
			Assert.True(split.Count > 7);
		}

		[Fact]
		public void PathOffsetMitresLinesAndRoundsOuterCornersOfCurves()
		{
			var path = new List<IPathElement> { new StartPathElement(P(0, 0)), new LinePathElement(), new EndPathElement(true) };
			((LinePathElement)path[1]).Points.AddRange(new[] { P(10, 0), P(10, 10), P(0, 10) });
			var res = OffsetHelper.OffsetPath(path, 1, 0.01);
			Assert.Equal(3, res.Count);
			AssertPoint(P(-1, -1), ((StartPathElement)res[0]).P);
			AssertPoints(new[] { P(11, -1), P(11, 11), P(-1, 11) }, ((LinePathElement)res[1]).Points);
			Assert.True(((EndPathElement)res[2]).IsClosed);

			// A line then a curve leaving at a right angle to the left: the outer (right) corner gets an arc of radius 1 about (10, 0).
			var bend = new BezierPathElement();
			bend.Points.AddRange(new[] { P(10, 3), P(10, 7), P(10, 10) });
			var line = new LinePathElement();
			line.Points.Add(P(10, 0));
			var open = OffsetHelper.OffsetPath(new List<IPathElement> { new StartPathElement(P(0, 0)), line, bend, new EndPathElement(false) }, 1, 0.01);
			var curve = (BezierPathElement)open[2];
			Assert.Equal(6, curve.Points.Count);
			AssertPoint(P(11, 0), curve.Points[2]);
			Assert.Equal(1, (Beziers.GetBezier3Point(P(10, -1), curve.Points[0], curve.Points[1], curve.Points[2], 0.5) - P(10, 0)).Hypot(), 3);
		}

		[Fact]
		public void SplitSelectsThePieceBetweenTheCrossingsAroundTheHit()
		{
			var line = new LineParameter(P(0, 0), P(10, 0));
			var res = TrimHelper2.SplitLine(line, P(5, 0.5), false, (p0, p1) => CrossVertical(p0, p1, 3, 7));
			var sel = Assert.IsType<LineParameter>(res.Select);
			AssertPoints(new[] { P(3, 0), P(7, 0) }, new[] { sel.P0, sel.P1 });
			Assert.Equal(2, res.RemainList.Count);
			AssertPoint(P(3, 0), ((LineParameter)res.RemainList[0]).P1);
			AssertPoint(P(7, 0), ((LineParameter)res.RemainList[1]).P0);

			// With exactly, a hit off the figure selects nothing and leaves it whole.
			var off = TrimHelper2.SplitLine(line, P(5, 0.5), true, (p0, p1) => CrossVertical(p0, p1, 3, 7));
			Assert.Null(off.Select);
			AssertPoint(P(10, 0), ((LineParameter)Assert.Single(off.RemainList)).P1);

			// A polyline piece keeps the vertices between its crossings, and the rest stays one piece.
			var poly = new PolylineParameter(new[] { P(0, 0), P(10, 0), P(10, 10), P(20, 10) }, false);
			var pr = TrimHelper2.SplitPolyline(poly, P(9, 1), false, (p0, p1) => CrossVertical(p0, p1, 5, 15));
			AssertPoints(new[] { P(5, 0), P(10, 0), P(10, 10), P(15, 10) }, ((PolylineParameter)pr.Select!).Points);
			Assert.Equal(2, pr.RemainList.Count);
		}

		[Fact]
		public void SplitCircleAndBezierCutAtTheCrossingsOnly()
		{
			var circle = new OvalParameter(P(0, 0), 10, 1, 0);
			var res = TrimHelper2.SplitCircle(circle, P(6, 6), false, _ => new List<CadPoint> { P(0, 10), P(10, 0) });
			var sel = Assert.IsType<OvalArcParameter>(res.Select);
			Assert.Equal(0, sel.StartAngle, 9);
			Assert.Equal(90, sel.SweepAngle, 9);
			var rest = Assert.IsType<OvalArcParameter>(Assert.Single(res.RemainList));
			Assert.Equal(90, rest.StartAngle, 9);
			Assert.Equal(270, rest.SweepAngle, 9);
			Assert.IsType<OvalParameter>(TrimHelper2.SplitCircle(circle, P(6, 6), false, _ => new List<CadPoint>()).Select);

			var bz = new BezierParameter(new[] { P(0, 0), P(0, 10), P(10, 10), P(10, 0) });
			var br = TrimHelper2.SplitBezier(bz, P(1, 3), false, (p0, p1, p2, p3) => new List<CadPoint> { Beziers.GetBezier3Point(p0, p1, p2, p3, 0.5) });
			var first = ((BezierParameter)br.Select!).Points;
			Assert.Equal(4, first.Count);
			AssertPoint(P(0, 0), first[0]);
			AssertPoint(P(5, 7.5), first[3]);
			AssertPoint(P(10, 0), ((BezierParameter)Assert.Single(br.RemainList)).Points[3]);
		}

		[Fact]
		public void ExtendCarriesTheNearEndToTheNearestCrossingBeyondIt()
		{
			// The boundary is reported where it crosses the carrier line, behind the end too.
			Func<CadPoint, CadPoint, List<CadPoint>> boundary = (_, _) => new List<CadPoint> { P(-3, 0), P(3, 0), P(12, 0), P(8, 0) };
			var line = new LineParameter(P(0, 0), P(5, 0));
			var r = TrimHelper3.ExtendLine(line, P(4, 0), boundary);
			Assert.NotNull(r);
			AssertPoint(P(0, 0), r!.Item1.P0);
			AssertPoint(P(8, 0), r.Item1.P1);
			Assert.Null(TrimHelper3.ExtendLine(line, P(1, 0), (_, _) => new List<CadPoint> { P(3, 0), P(8, 0) }));

			var poly = new PolylineParameter(new[] { P(0, 10), P(0, 0), P(5, 0) }, false);
			var rp = TrimHelper3.ExtendPolyline(poly, P(4, 0), (p0, p1) => CrossVertical(p0, p1, 8));
			AssertPoint(P(8, 0), rp!.Item1.Points[2]);

			// An arc 0..90 of radius 10 reaches the boundary at 120 degrees.
			var arc = new OvalArcParameter(P(0, 0), 10, 1, 0, 0, 90);
			var ra = TrimHelper3.ExtendArc(arc, CadPoint.Pole(10, 80.0.DegToRad()), _ => new List<CadPoint> { CadPoint.Pole(10, 120.0.DegToRad()), CadPoint.Pole(10, 300.0.DegToRad()) });
			Assert.Equal(0, ra!.Item1.StartAngle, 6);
			Assert.Equal(120, ra.Item1.SweepAngle, 6);
		}

		[Fact]
		public void FilletOfTwoLinesSitsInTheCornerOfThePointAndTrimsThem()
		{
			var a = new LineParameter(P(10, 0), P(-10, 0));
			var b = new LineParameter(P(0, -10), P(0, 10));
			var arc = FilletHelper.CreateFillet(a, b, P(3, 3), 2);
			AssertPoint(P(2, 2), arc.P0);
			Assert.Equal(2, arc.Radius, 9);
			Assert.Equal(180, arc.StartAngle, 9);
			Assert.Equal(90, arc.SweepAngle, 9);
			AssertPoints(new[] { P(10, 0), P(2, 0) }, new[] { a.P0, a.P1 });
			AssertPoints(new[] { P(0, 2), P(0, 10) }, new[] { b.P0, b.P1 });
			// Radius 0: the circle whose arc passes through p.
			var through = FilletHelper.CreateFillet(new LineParameter(P(0, 0), P(10, 0)), new LineParameter(P(0, 0), P(0, 10)), P(1, 1), 0);
			Assert.Equal(through.Radius, ((P(1, 1) - through.P0).Hypot()), 9);
			Assert.True(through.Radius > 2);

		}

		[Fact]
		public void FilletBetweenLineAndArcRunsOnIntoThePickedParts()
		{
			// The circle of radius 1 touching y = 0 and, from outside, the circle (0, 4) r 3, right of it;
			// the arc runs clockwise from 0 to 330 degrees, keeps its part at the pick (3, 4) and is carried
			// on to the touching point at about 311 degrees.
			var line = new LineParameter(P(-10, 0), P(10, 0));
			var circle = new ArcParameter(P(0, 4), 3, 0, -30);
			var f = FilletHelper.CreateFillet(line, P(8, 0), circle, P(3, 4), P(3, 1), 1);
			Assert.Equal(1, f.P0.Y, 9);
			Assert.Equal(4, (f.P0 - circle.P0).Hypot(), 9);
			Assert.True(f.P0.X > 0);
			AssertPoint(P(f.P0.X, 0), line.P0);
			AssertPoint(P(10, 0), line.P1);
			Assert.Equal(0, CadMath.NormalizeAngle360(circle.StartAngle), 9);
			var touch = circle.P0 + (f.P0 - circle.P0) * (3.0 / 4);
			AssertPoint(touch, circle.P0 + CadPoint.Pole(3, (circle.StartAngle + circle.SweepAngle).DegToRad()));

			// Through the circle (0, 0) r 5: the inner circle at (3.87, 1) lies nearer p but would turn
			// back against the kept parts, so the outer one at (5.92, 1) is taken.
			var through = new LineParameter(P(-10, 0), P(10, 0));
			var f2 = FilletHelper.CreateFillet(through, P(8, 0), new ArcParameter(P(0, 0), 5, 0, 180), P(0, 5), P(3.9, 1.9), 1);
			AssertPoint(P(Math.Sqrt(35), 1), f2.P0);
		}

		[Fact]
		public void ChamferCutsTheCornerAtTheGivenLengthsOrThroughThePoint()
		{
			var a = new LineParameter(P(-10, 0), P(10, 0));
			var b = new LineParameter(P(0, 10), P(0, -10));
			var c = ChamferHelper.MakeChamfer(a, 3, b, 4, P(-1, -1));
			AssertPoints(new[] { P(-3, 0), P(0, -4) }, new[] { c!.P0, c.P1 });
			AssertPoints(new[] { P(-10, 0), P(-3, 0) }, new[] { a.P0, a.P1 });
			AssertPoints(new[] { P(0, -4), P(0, -10) }, new[] { b.P0, b.P1 });
			// Called again on the trimmed lines, the lengths still count from the crossing.
			var again = ChamferHelper.MakeChamfer(a, 1, b, 1, P(-1, -1));
			AssertPoints(new[] { P(-1, 0), P(0, -1) }, new[] { again!.P0, again.P1 });

			var t = ChamferHelper.MakeChamfer(new LineParameter(P(0, 0), P(10, 0)), new LineParameter(P(0, 0), P(0, 10)), P(2, 1));
			AssertPoints(new[] { P(3, 0), P(0, 3) }, new[] { t!.P0, t.P1 });
			Assert.Null(ChamferHelper.MakeChamfer(new LineParameter(P(0, 0), P(10, 0)), new LineParameter(P(0, 1), P(10, 1)), P(2, 1)));
		}

		[Fact]
		public void ClippingKeepsTheOutsideWhenCuttingInsideAndTheInsideOtherwise()
		{
			var rect = new CadRect(0, 0, 10, 10).GetVertices();
			var outside = ClippingHelper.ClipLine(P(-5, 5), P(15, 5), rect, true);
			Assert.Equal(2, outside.Count);
			AssertPoints(new[] { P(-5, 5), P(0, 5), P(10, 5), P(15, 5) }, new[] { outside[0].P0, outside[0].P1, outside[1].P0, outside[1].P1 });
			var inside = Assert.Single(ClippingHelper.ClipLine(P(-5, 5), P(15, 5), rect, false));
			AssertPoints(new[] { P(0, 5), P(10, 5) }, new[] { inside.P0, inside.P1 });
			Assert.Empty(ClippingHelper.ClipLine(P(2, 2), P(8, 8), rect, true));

			// A circle about the corner keeps its outside as one arc; one not cut keeps its sweep of 360.
			var circle = new OvalArcParameter(P(0, 0), 3, 1, 0, 0, 360);
			var arc = Assert.Single(ClippingHelper.ClipOvalArc(circle, true, rect, true));
			Assert.Equal(90, arc.StartAngle, 9);
			Assert.Equal(270, arc.SweepAngle, 9);
			Assert.Equal(360, Assert.Single(ClippingHelper.ClipOvalArc(new OvalArcParameter(P(5, 5), 3, 1, 0, 0, 360), true, rect, false)).SweepAngle, 9);

			// A closed polyline cut on one side becomes one open run over its first vertex.
			var square = new List<CadPoint> { P(8, 2), P(12, 2), P(12, 8), P(8, 8) };
			var run = Assert.Single(ClippingHelper.ClipPolyline(square, true, rect, false));
			AssertPoints(new[] { P(10, 8), P(8, 8), P(8, 2), P(10, 2) }, run);
			var bz = Assert.Single(ClippingHelper.ClipBezier(new[] { P(-5, 5), P(0, 5), P(10, 5), P(15, 5) }, rect, false));
			AssertPoint(P(0, 5), bz[0]);
			AssertPoint(P(10, 5), bz[3]);
		}
	}
}
