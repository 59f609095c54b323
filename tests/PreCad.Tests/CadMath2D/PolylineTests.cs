/*
 * Exercises PolylineHelper, LineHelper, BezierHelper and SplineHelper on small figures whose
 * expected points, indexes and areas are worked out from the coordinates. Pts, P and AssertPoint
 * keep the data short. Inside is a separate even-odd check that judges triangulations and joined
 * outlines without calling the helpers under test. Point lists are compared through their ToString
 * text. Assert.Same checks that cleaning keeps the surviving point objects.
 */
using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Parameters;
using Xunit;
using static PreCad.Tests.CadMath2DTests.Geo;

namespace PreCad.Tests.CadMath2DTests
{
	/// <summary>Polyline, line, Bézier and spline helpers: nearest points, cutting, measuring, cleaning and building outlines.</summary>
	public class PolylineTests
	{
		/// <summary>
		/// Builds the same coordinate pairs as in the path tests, through Geo.P.
		/// </summary>
		private static List<CadPoint> Pts(params double[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => P(xy[2 * i], xy[2 * i + 1])).ToList();

		/// <summary>Even-odd inside test, the way GDI+ fills a polygon by default.</summary>
		private static bool Inside(IReadOnlyList<CadPoint> poly, CadPoint p)
		{
			bool inside = false;
			// j trails i by one and starts at the last vertex, so the closing edge is tested on
			// the first pass.
			for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
			{
				// An edge counts when it straddles the horizontal through p and crosses it right
				// of p. Each crossing flips the result, so a point inside a hole, crossed twice
				// more, ends outside.
				if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y)
					&& p.X < poly[j].X + (poly[i].X - poly[j].X) * (p.Y - poly[j].Y) / (poly[i].Y - poly[j].Y)) inside = !inside;
			}
			return inside;
		}

		[Fact]
		public void NearestPointIsOnTheNearestEdgeIncludingTheClosingOne()
		{
			var square = Pts(0, 0, 10, 0, 10, 10, 0, 10);
			// Open, the polyline stops at (0,10), so the nearest point to (-3,7) is that end,
			// about 4.24 away; Index 2 names the start of the last segment.
			var open = PolylineHelper.GetNearPointOnSegment(square, false, P(-3, 7));
			Assert.NotNull(open);
			AssertPoint(P(0, 10), open!.P); // the open polyline ends at (0,10)
			Assert.Equal(2, open.Index);
			// Closed, the edge (0,10)-(0,0) at index 3 counts and gives (0,7) at distance 3.
			var closed = PolylineHelper.GetNearPointOnSegment(square, true, P(-3, 7))!;
			AssertPoint(P(0, 7), closed.P);
			Assert.Equal(3, closed.Index);
			Assert.Equal(3, closed.Distance, 9);
			// Two equal points leave no segment to project onto, so null comes back.
			Assert.Null(PolylineHelper.GetNearPointOnSegment(Pts(1, 1, 1, 1), false, P(0, 0)));
			// An empty list gives -1, and (9,9) is nearest vertex 2, (10,10).
			Assert.Equal(-1, PolylineHelper.GetNearIndex(new List<CadPoint>(), P(0, 0)));
			Assert.Equal(2, PolylineHelper.GetNearIndex(square, P(9, 9)));
		}

		[Fact]
		public void SplitGivesTwoPiecesOpenAndOneOpenedPieceClosed()
		{
			var line = Pts(0, 0, 10, 0, 10, 10);
			// The cut at (4,0) on the first segment gives the part up to the cut and the part from
			// it; both pieces hold the cut point.
			var pieces = PolylineHelper.SplitPolyline(line, false, P(4, 0));
			Assert.Equal(2, pieces.Count);
			Assert.Equal(Pts(0, 0, 4, 0).Select(p => p.ToString()), pieces[0].Select(p => p.ToString()));
			Assert.Equal(Pts(4, 0, 10, 0, 10, 10).Select(p => p.ToString()), pieces[1].Select(p => p.ToString()));
			Assert.Single(PolylineHelper.SplitPolyline(line, false, P(0, 0))); // a cut at an end leaves the whole

			// The cut at (0,5) on the closing edge opens the loop there: (0,5), the four corners
			// from (0,0), and (0,5) again, six points.
			var loop = PolylineHelper.SplitPolyline(Pts(0, 0, 10, 0, 10, 10, 0, 10), true, P(0, 5));
			Assert.Single(loop);
			Assert.Equal(6, loop[0].Count);
			AssertPoint(P(0, 5), loop[0][0]);
			AssertPoint(P(0, 0), loop[0][1]);
			AssertPoint(P(0, 5), loop[0][^1]);
		}

		[Fact]
		public void LengthAddsTheClosingEdgeAndAreaIgnoresOrientation()
		{
			var cw = Pts(0, 0, 0, 10, 10, 10, 10, 0);
			// Open, three sides give 30; closed, the edge from (10,0) back to (0,0) adds 10. The
			// points run clockwise, yet the area is +100.
			Assert.Equal(30, PolylineHelper.MeasureLengh(cw, false), 9);
			Assert.Equal(40, PolylineHelper.MeasureLengh(cw, true), 9);
			Assert.Equal(100, PolylineHelper.MeasureArea(cw), 9);
			// The repeated (5,0) makes the last segment zero length, so the last valid one is
			// (0,0)-(5,0); two equal points give no valid segment.
			var seg = PolylineHelper.GetLastValidSegment(Pts(0, 0, 5, 0, 5, 0))!;
			AssertPoint(P(0, 0), seg.P0);
			AssertPoint(P(5, 0), seg.P1);
			Assert.Null(PolylineHelper.GetFirstValidSegment(Pts(1, 1, 1, 1)));
		}

		[Fact]
		public void DegenerateDropsRepeatsAndStraightVerticesInPlace()
		{
			var pts = Pts(0, 0, 0, 0, 5, 0, 10, 0, 10, 10, 0, 10, 0, 5, 0, 0);
			var kept = pts[4];
			// Closed: the doubled (0,0), the final (0,0) that repeats the first, and the straight
			// vertices (5,0) and (0,5) go, leaving the corners. The object at index 4, (10,10),
			// must now sit at index 2.
			PolylineHelper.Degenerate(pts, true, false);
			Assert.Equal(Pts(0, 0, 10, 0, 10, 10, 0, 10).Select(p => p.ToString()), pts.Select(p => p.ToString()));
			Assert.Same(kept, pts[2]);

			var open = Pts(0, 0, 5, 0, 5, 0, 10, 0, 0, 0);
			PolylineHelper.Degenerate(open, false, true); // only repeats go; the straight vertex and the return stay
			Assert.Equal(Pts(0, 0, 5, 0, 10, 0, 0, 0).Select(p => p.ToString()), open.Select(p => p.ToString()));
		}

		[Fact]
		public void RegularPolygonFollowsItsMode()
		{
			// vertex mode puts the first corner at radius 10 along angle 0, (10,0), then goes
			// counter-clockwise to (0,10).
			var v = PolylineHelper.CreatePolygon(4, P(0, 0), 10, 0, "vertex");
			AssertPoint(P(10, 0), v[0]);
			AssertPoint(P(0, 10), v[1]); // counter-clockwise
			// In side mode, 10 reaches the middle of each side, so the first corners are (10,-10)
			// and (10,10).
			var s = PolylineHelper.CreatePolygon(4, P(0, 0), 10, 0, "side");
			AssertPoint(P(10, -10), s[0]);
			AssertPoint(P(10, 10), s[1]);
			// In bottom mode the corners (10,0) and (5, 10·√3/2) describe an equilateral triangle
			// of side 10.
			var b = PolylineHelper.CreatePolygon(3, P(0, 0), 10, 0, "bottom");
			AssertPoint(P(10, 0), b[1]);
			AssertPoint(P(5, 10 * Math.Sqrt(3) / 2), b[2]);
			// Fewer than three sides give an empty list.
			Assert.Empty(PolylineHelper.CreatePolygon(2, P(0, 0), 10, 0, "vertex"));
		}

		[Fact]
		public void TriangulationCoversAConcavePolygonAndPairsIntoConvexQuads()
		{
			// A chevron, clockwise, notched down to (10,5): the triangles must fill it and stay out of the notch.
			var chevron = Pts(0, 0, 0, 20, 10, 5, 20, 20, 20, 0);
			var tris = PolylineHelper.ConvertPolygonToTriangle(chevron);
			Assert.Equal(3, tris.Count);
			// The 20 by 20 square less the notch triangle (0,20),(10,5),(20,20) is 400 - 150 =
			// 250; MeasureArea ignores orientation, so the sum holds whichever way each triangle
			// turns.
			Assert.Equal(250, tris.Sum(t => PolylineHelper.MeasureArea(t)), 9);
			// Each triangle's centroid must fall inside the chevron, which keeps the triangles out
			// of the notch.
			Assert.All(tris, t => Assert.True(Inside(chevron, (t[0] + t[1] + t[2]) / 3)));
			// Three collinear points enclose nothing, so no triangle comes back.
			Assert.Empty(PolylineHelper.ConvertPolygonToTriangle(Pts(0, 0, 5, 0, 10, 0)));

			// Every pair of the chevron's triangles would make a concave quadrilateral, so none is joined.
			Assert.Equal(3, PolylineHelper.ConvertTriangleAndRectangle(tris).Count);
			// The square's two triangles pair into one convex four-corner piece of area 100.
			var square = PolylineHelper.ConvertTriangleAndRectangle(PolylineHelper.ConvertPolygonToTriangle(Pts(0, 0, 10, 0, 10, 10, 0, 10)));
			Assert.Single(square);
			Assert.Equal(4, square[0].Length);
			Assert.Equal(100, PolylineHelper.MeasureArea(square[0]), 9);
		}

		[Fact]
		public void PolygonsJoinIntoOneFillOutlineAndSegmentsIntoLoops()
		{
			var outer = Pts(0, 0, 10, 0, 10, 10, 0, 10);
			var hole = Pts(3, 3, 7, 3, 7, 7, 3, 7);
			// The hole runs the same way as the outline; the joined polygon must be filled at
			// (1,5) and empty at (5,5) under the even-odd rule.
			var one = PolylineHelper.PolygonsToSinglePolygon(new List<IReadOnlyList<CadPoint>> { outer, hole })!;
			Assert.True(Inside(one, P(1, 5)));
			Assert.False(Inside(one, P(5, 5)));
			// A single two-point input gives null.
			Assert.Null(PolylineHelper.PolygonsToSinglePolygon(new List<IReadOnlyList<CadPoint>> { Pts(0, 0, 1, 1) }));

			// Three pieces of a triangle, one reversed and one end off by 0.05, make one closed loop.
			var pieces = new List<IReadOnlyList<CadPoint>> { Pts(0, 0, 10, 0), Pts(5, 10, 10, 0), Pts(5, 10, 0.05, 0) };
			// Tolerance 0.1 bridges the 0.05 gap at (0,0), so the pieces close into one loop of
			// three corners.
			var loops = PolylineHelper.GetConnectedLines(pieces, 0.1);
			Assert.Single(loops);
			Assert.Equal(3, loops[0].Count);
			var open = PolylineHelper.GetConnectedLines(pieces, 0.01); // the gap stays open
			Assert.Single(open);
			// Left open, the loop keeps both (0,0) and (0.05,0), four points in all.
			Assert.Equal(4, open[0].Count);
		}

		[Fact]
		public void OverlappingCollinearLinesMergeIntoTheFirst()
		{
			var lines = new List<LineParameter?>
			{
				new(0, 0, 5, 0), new(8, 0, 3, 0), new(8, 0, 12, 0), new(0, 1, 5, 1), null,
			};
			var r = LineHelper.CombineOverlapLines(lines, false);
			Assert.Equal(new[] { 0, 0, 0, -1, -1 }, r);
			AssertPoint(P(0, 0), lines[0]!.P0);
			AssertPoint(P(12, 0), lines[0]!.P1);

			var touching = new List<LineParameter?> { new(0, 0, 5, 0), new(5, 0, 9, 0) };
			// With true passed, lines that only share (5,0) are expected to stay apart, -1 each.
			Assert.Equal(new[] { -1, -1 }, LineHelper.CombineOverlapLines(touching, true));

			// (15,3) projects beyond (10,0), so the nearest point is clamped to that end.
			AssertPoint(P(10, 0), LineHelper.GetNearPointOnLine(P(0, 0), P(10, 0), P(15, 3)));
			// The arm of line (-5,0)-(10,0) on the picked side of the corner (0,0).
			AssertPoint(P(-5, 0), LineHelper.GetExtendPoint(P(0, 0), new LineParameter(-5, 0, 10, 0), P(-2, 0)));
		}

		[Fact]
		public void BezierNearestPointSplitAndExtentFollowTheCurve()
		{
			// Two curves; the second one bulges up to y = 7.5 at t = 0.5.
			var chain = Pts(0, 0, 3, 0, 7, 0, 10, 0, 10, 10, 20, 10, 20, 0);
			// The second curve at t = 0.5 gives ((10+30+60+20)/8, (0+30+30+0)/8) = (15,7.5); Index
			// 3 is that curve's first point in the list.
			var near = BezierHelper.GetNearBezier3PointOnSegment(chain, P(15, 9))!;
			Assert.Equal(3, near.Index);
			Assert.Equal(0.5, near.T, 6);
			AssertPoint(P(15, 7.5), near.P);
			// Two points are too few for a cubic, so null comes back.
			Assert.Null(BezierHelper.GetNearBezier3PointOnSegment(Pts(0, 0, 1, 1), P(0, 0)));

			// The seven points hold both halves, which share s[3], the curve point at t = 0.5; t =
			// 0.5 on the right half is t = 0.75 on the whole curve.
			var s = BezierHelper.SplitBezier3(chain[3], chain[4], chain[5], chain[6], 0.5);
			AssertPoint(near.P, s[3]);
			AssertPoint(Beziers.GetBezier3Point(chain[3], chain[4], chain[5], chain[6], 0.75), Beziers.GetBezier3Point(s[3], s[4], s[5], s[6], 0.5));

			var r = BezierHelper.GetBezier3Extent(chain);
			Assert.Equal(7.5, r.Top, 9); // the curve, not its handles at y = 10
			// Among the curve ends 0, 3 and 6, (20,0) at index 6 is nearest (19,9); the results
			// show the handle (20,10) at index 5, about 1.4 away, winning only when true is
			// passed.
			Assert.Equal(6, BezierHelper.GetNearBezier3Index(chain, P(19, 9), false));
			Assert.Equal(5, BezierHelper.GetNearBezier3Index(chain, P(19, 9), true));
		}

		[Fact]
		public void SplineNearestPointNamesThePieceStart()
		{
			var pts = Pts(0, 0, 10, 0, 10, 10, 0, 10);
			// (-5,5) lies left of the piece from (0,10) back to (0,0), which bows out past x = 0;
			// Index 3 names that piece's first point.
			var near = SplineHelper.GetNearCardinalSplinePointOnSegment(pts, true, 0.5, P(-5, 5))!;
			Assert.Equal(3, near.Index); // the closing piece from (0,10) back to (0,0)
			Assert.True(near.P.X < 0 && near.P.Y > 0 && near.P.Y < 10);
			// Asked at a point the spline passes through, it returns that point.
			AssertPoint(P(10, 0), SplineHelper.GetNearCardinalSplinePointOnSegment(pts, false, 0.5, P(10, 0))!.P);
			// A single point makes no piece, so null comes back.
			Assert.Null(SplineHelper.GetNearCardinalSplinePointOnSegment(Pts(1, 1), false, 0.5, P(0, 0)));
		}
	}
}
