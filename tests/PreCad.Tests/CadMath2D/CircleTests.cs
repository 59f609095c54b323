using CadMath2D;
using CadMath2D.Parameters;
using Xunit;
using static PreCad.Tests.CadMath2DTests.Geo;

namespace PreCad.Tests.CadMath2DTests
{
	/// <summary>Tangent circles and lines, normals, nearest points and arc editing of circles and ellipses.</summary>
	public class CircleTests
	{

		private static double LineDistance(CadPoint a0, CadPoint a1, CadPoint p)
			=> Math.Abs(CadPoint.Cross(a1 - a0, p - a0)) / (a1 - a0).Hypot();

		/// <summary>True when the circle touches the circle (c, r) from outside or inside.</summary>
		private static bool TouchesCircle(CircleParameter t, CadPoint c, double r)
		{
			double d = (t.P0 - c).Hypot();
			return Math.Abs(d - (t.Radius + r)) < 1e-6 || Math.Abs(d - Math.Abs(t.Radius - r)) < 1e-6;
		}

		/// <summary>Point and unit tangent of the ellipse (c, r, f, angle) at parameter angle t, computed here independently.</summary>
		private static (CadPoint p, CadPoint tan) Ellipse(CadPoint c, double r, double f, double angleDeg, double t)
		{
			double a = angleDeg * Math.PI / 180;
			var p = P(r * Math.Cos(t), r * f * Math.Sin(t)).RotatePoint(a) + c;
			var d = P(-r * Math.Sin(t), r * f * Math.Cos(t)).RotatePoint(a).UnitPoint();
			return (p, d);
		}

		/// <summary>Finds the parameter angle of a point on the ellipse and returns the local point and tangent there.</summary>
		private static (CadPoint p, CadPoint tan) OnEllipse(CadPoint c, double r, double f, double angleDeg, CadPoint q)
		{
			var l = (q - c).RotatePoint(-angleDeg * Math.PI / 180);
			var e = Ellipse(c, r, f, angleDeg, Math.Atan2(l.Y / f, l.X));
			Assert.True(CadPoint.PointEQ(e.p, q, 1e-6), $"{q} is not on the ellipse");
			return e;
		}

		[Fact]
		public void CirclesOfGivenRadiusTouchBothFiguresAndParallelLinesGiveNone()
		{
			CadPoint a0 = P(0, 0), a1 = P(10, 0), b0 = P(0, 0), b1 = P(3, 4);
			var cs = CircleHelper.GetTangentialCircles(a0, a1, b0, b1, 2.0);
			Assert.Equal(4, cs.Length);
			Assert.All(cs, c =>
			{
				Assert.Equal(2.0, c.Radius, 9);
				Assert.Equal(2.0, LineDistance(a0, a1, c.P0), 9);
				Assert.Equal(2.0, LineDistance(b0, b1, c.P0), 9);
			});
			// Parallel lines: no solution even when the radius is half their distance (the caller accepts that case).
			Assert.Empty(CircleHelper.GetTangentialCircles(P(0, 0), P(10, 0), P(0, 4), P(10, 4), 2.0));

			// Line and circle: every candidate touches both.
			// Line and a circle crossing it: two outside and two inside above the line, two outside below.
			var lc = CircleHelper.GetTangentialCircles(a0, a1, P(5, 1), 2.0, 1.0);
			Assert.Equal(6, lc.Length);
			Assert.All(lc, c => { Assert.Equal(1.0, LineDistance(a0, a1, c.P0), 9); Assert.True(TouchesCircle(c, P(5, 1), 2.0)); });
		}

		[Fact]
		public void CirclesThroughPointPassThroughItAndTouchBothFigures()
		{
			CadPoint a0 = P(0, 0), a1 = P(10, 0), b0 = P(0, 0), b1 = P(0, 10);
			var p = P(2, 1);
			var cs = CircleHelper.GetTangentialCircles(a0, a1, b0, b1, p);
			Assert.Equal(2, cs.Length);
			Assert.All(cs, c =>
			{
				Assert.Equal(c.Radius, (c.P0 - p).Hypot(), 9);
				Assert.Equal(c.Radius, LineDistance(a0, a1, c.P0), 9);
				Assert.Equal(c.Radius, LineDistance(b0, b1, c.P0), 9);
				Assert.True(c.P0.X > 0 && c.P0.Y > 0, "the circle lies in the angle that holds p");
			});
			// A point on one of the lines: the circles touch that line at the point (a double root).
			var on = CircleHelper.GetTangentialCircles(a0, a1, b0, b1, P(3, 0));
			Assert.Equal(2, on.Length);
			Assert.All(on, c => { Assert.Equal(3, c.P0.X, 6); Assert.Equal(3, c.Radius, 6); });

			var cc = CircleHelper.GetTangentialCircles(P(0, 0), 1.0, P(6, 0), 2.0, P(3, 4));
			Assert.NotEmpty(cc);
			Assert.All(cc, c =>
			{
				Assert.Equal(c.Radius, (c.P0 - P(3, 4)).Hypot(), 6);
				Assert.True(TouchesCircle(c, P(0, 0), 1.0) && TouchesCircle(c, P(6, 0), 2.0));
			});
		}

		[Fact]
		public void ThreeFigureTangentCirclesTouchAllThree()
		{
			// A triangle has its incircle and three excircles.
			CadPoint t0 = P(0, 0), t1 = P(8, 0), t2 = P(2, 6);
			var lll = CircleHelper.GetTangentialCircles(t0, t1, t1, t2, t2, t0);
			Assert.Equal(4, lll.Length);
			Assert.All(lll, c =>
			{
				Assert.Equal(c.Radius, LineDistance(t0, t1, c.P0), 9);
				Assert.Equal(c.Radius, LineDistance(t1, t2, c.P0), 9);
				Assert.Equal(c.Radius, LineDistance(t2, t0, c.P0), 9);
			});

			// Three disjoint circles outside each other: Apollonius' eight solutions.
			var ccc = CircleHelper.GetTangentialCircles(P(0, 0), 1.0, P(10, 0), 2.0, P(4, 8), 1.5);
			Assert.Equal(8, ccc.Length);
			Assert.All(ccc, c => Assert.True(TouchesCircle(c, P(0, 0), 1.0) && TouchesCircle(c, P(10, 0), 2.0) && TouchesCircle(c, P(4, 8), 1.5)));

			var llc = CircleHelper.GetTangentialCircles(P(0, 0), P(10, 0), P(0, 0), P(0, 10), P(6, 6), 2.0);
			Assert.NotEmpty(llc);
			Assert.All(llc, c =>
			{
				Assert.Equal(c.Radius, LineDistance(P(0, 0), P(10, 0), c.P0), 9);
				Assert.Equal(c.Radius, LineDistance(P(0, 0), P(0, 10), c.P0), 9);
				Assert.True(TouchesCircle(c, P(6, 6), 2.0));
			});
		}

		[Fact]
		public void TangentPointsFromPointAndAtDirectionTouchTheEllipse()
		{
			CadPoint c = P(1, 2);
			double r = 4, f = 0.5, ang = 30;
			var p = P(9, 5);
			var pts = CircleHelper.GetCircleTangentPoint(c, r, f, ang, p);
			Assert.Equal(2, pts.Length);
			Assert.All(pts, t =>
			{
				var e = OnEllipse(c, r, f, ang, t);
				Assert.Equal(0, CadPoint.Cross(e.tan, (p - t).UnitPoint()), 9);
			});
			Assert.False(CadPoint.PointEQ(pts[0], pts[1]));
			Assert.Empty(CircleHelper.GetCircleTangentPoint(c, r, f, ang, c + P(0.5, 0.5)));
			var onCurve = Ellipse(c, r, f, ang, 1.0).p;
			Assert.True(CadPoint.PointEQ(onCurve, Assert.Single(CircleHelper.GetCircleTangentPoint(c, r, f, ang, onCurve))));

			// At a given direction (degrees): the curve runs that way at both touch points.
			var dir = CadPoint.Pole(100 * Math.PI / 180);
			var at = CircleHelper.GetCircleTangentPoint(c, r, f, ang, 100.0);
			Assert.Equal(2, at.Length);
			Assert.All(at, t => Assert.Equal(0, CadPoint.Cross(OnEllipse(c, r, f, ang, t).tan, dir), 9));
		}

		[Fact]
		public void NormalFeetOnEllipseAreOnTheCurveAndPerpendicular()
		{
			CadPoint c = P(-3, 1);
			double r = 5, f = 0.4, ang = -25;
			// Near the centre of a flat ellipse four normals meet; far outside only two.
			foreach (var (p, n) in new[] { (c + P(0.3, 0.2), 4), (c + P(20, 9), 2) })
			{
				var feet = CircleHelper.GetCircleOrthogonalPoint(c, r, f, ang, p);
				Assert.Equal(n, feet.Count);
				Assert.All(feet, q => Assert.Equal(0, CadPoint.Dot(OnEllipse(c, r, f, ang, q).tan, (p - q).UnitPoint()), 9));
			}
			// TranslatePoint maps the ellipse onto a circle of its radius and back.
			var e = Ellipse(c, r, f, ang, 2.0).p;
			var local = CircleHelper.TranslatePoint(c, f, ang, e, false);
			Assert.Equal(r, local.Hypot(), 9);
			Assert.Equal(2.0, local.GetAngle(), 9);
			Assert.True(CadPoint.PointEQ(e, CircleHelper.TranslatePoint(c, f, ang, local, true)));
			// The centre of a circle has no normal foot.
			Assert.Empty(CircleHelper.GetCircleOrthogonalPoint(c, r, 1, 0, c));
		}

		[Fact]
		public void NearestPointOnCircleAndArcAndNearestCandidate()
		{
			var near = CircleHelper.GetNearPointOnCircle(P(0, 0), 5, 1, 0, P(0, 8));
			Assert.NotNull(near);
			Assert.True(CadPoint.PointEQ(P(0, 5), near!.Item1));
			Assert.Equal(3, near.Item2, 9);
			Assert.Null(CircleHelper.GetNearPointOnCircle(P(0, 0), 5, 1, 0, P(0, 0)));
			// An ellipse's centre is nearest the ends of its minor axis.
			Assert.Equal(2.5, CircleHelper.GetNearPointOnCircle(P(0, 0), 5, 0.5, 90, P(0, 0))!.Item2, 9);

			// The foot at 90° lies outside the clockwise arc 0 → -90, so the nearer end wins.
			var onArc = CircleHelper.GetNearPointOnArc(P(0, 0), 5, 1, 0, 0, -90, P(1, 8));
			Assert.True(CadPoint.PointEQ(P(5, 0), onArc!.Item1));
			// The third click picks the half circle on its side.
			var halves = new[] { new ArcParameter(P(0, 0), 5, 0, 180), new ArcParameter(P(0, 0), 5, 0, -180) };
			Assert.Equal(1, CircleHelper.GetNearArc(halves, P(1, -3)));
			Assert.Equal(0, CircleHelper.GetNearArc(halves, P(1, 3)));
			var circles = new List<CircleParameter> { new(P(0, 0), 5), new(P(0, 0), 2) };
			Assert.Equal(1, CircleHelper.GetNearCircle(circles, P(3, 0)));
			Assert.Equal(-1, CircleHelper.GetNearCircle(new List<CircleParameter>(), P(3, 0)));
		}

		[Fact]
		public void ContainmentAndOnArcFollowTheRotatedEllipseAndTheSweepDirection()
		{
			// Long axis along Y (angle 90): (0, 4) is inside, (4, 0) outside.
			Assert.True(CircleHelper.IsPointContained(P(0, 0), 5, 0.5, 90, P(0, 4)));
			Assert.False(CircleHelper.IsPointContained(P(0, 0), 5, 0.5, 90, P(4, 0)));
			Assert.False(CircleHelper.IsPointContained(P(0, 0), 5, 0.5, 90, P(0, 5)));

			var q = Ellipse(P(0, 0), 5, 0.5, 0, -Math.PI / 4).p; // parameter angle 315°
			Assert.True(CircleHelper.IsPointOnArc(P(0, 0), 5, 0.5, 0, 0, -90, q));
			Assert.False(CircleHelper.IsPointOnArc(P(0, 0), 5, 0.5, 0, 0, 90, q));
			Assert.False(CircleHelper.IsPointOnArc(P(0, 0), 5, 0.5, 0, 0, -90, q * 1.1));
		}

		[Fact]
		public void SplitArcKeepsDirectionAndDropsEmptyPieces()
		{
			var c = P(2, 2);
			var cut = Ellipse(c, 5, 0.6, 20, 60 * Math.PI / 180).p;
			var parts = CircleHelper.SplitArc(c, 5, 0.6, 20, 100, -90, cut);
			Assert.NotNull(parts[0]);
			Assert.NotNull(parts[1]);
			Assert.Equal(100, parts[0]!.StartAngle, 9);
			Assert.Equal(-40, parts[0]!.SweepAngle, 9);
			Assert.Equal(60, parts[1]!.StartAngle, 9);
			Assert.Equal(-50, parts[1]!.SweepAngle, 9);

			// A cut at the end leaves only the whole arc.
			var end = Ellipse(c, 5, 0.6, 20, 10 * Math.PI / 180).p;
			var atEnd = CircleHelper.SplitArc(c, 5, 0.6, 20, 100, -90, end);
			Assert.Equal(-90, atEnd[0]!.SweepAngle, 9);
			Assert.Null(atEnd[1]);
		}

		[Fact]
		public void OverlappingArcsMergeIntoTheFirstAndTouchingOnesUnlessEndsExcluded()
		{
			List<ArcParameter?> Arcs() => new()
			{
				new ArcParameter(P(0, 0), 5, 0, 90),
				new ArcParameter(P(0, 0), 5, 150, -90), // 60..150
				new ArcParameter(P(0, 0), 5, 150, 50),  // touches the second at 150
				new ArcParameter(P(1, 0), 5, 0, 90),    // another circle
				null,
			};
			var arcs = Arcs();
			Assert.Equal(new[] { 0, 0, 0, -1, -1 }, CircleHelper.CombineOverlapArcs(arcs, false));
			Assert.Equal(0, arcs[0]!.StartAngle, 9);
			Assert.Equal(200, arcs[0]!.SweepAngle, 9);

			arcs = Arcs();
			Assert.Equal(new[] { 0, 0, -1, -1, -1 }, CircleHelper.CombineOverlapArcs(arcs, true));
			Assert.Equal(150, arcs[0]!.SweepAngle, 9);

			// Arcs that cover the circle become the full circle marker (sweep NaN).
			var ring = new List<ArcParameter?> { new(P(0, 0), 5, 0, 200), new(P(0, 0), 5, 180, 200) };
			Assert.Equal(new[] { 0, 0 }, CircleHelper.CombineOverlapArcs(ring, false));
			Assert.True(double.IsNaN(ring[0]!.SweepAngle));
		}

		[Fact]
		public void CommonTangentsOfTwoEllipsesTouchBoth()
		{
			CadPoint c1 = P(0, 0), c2 = P(12, 3);
			var lines = CircleHelper.GetTangentialLine(c1, 3, 0.5, 30, c2, 2, 0.7, -40);
			Assert.Equal(4, lines.Count);
			Assert.All(lines, l =>
			{
				var d = (l.P1 - l.P0).UnitPoint();
				Assert.Equal(0, CadPoint.Cross(OnEllipse(c1, 3, 0.5, 30, l.P0).tan, d), 6);
				Assert.Equal(0, CadPoint.Cross(OnEllipse(c2, 2, 0.7, -40, l.P1).tan, d), 6);
			});
			// One ellipse inside the other: none.
			Assert.Empty(CircleHelper.GetTangentialLine(c1, 10, 0.8, 0, P(1, 1), 2, 0.5, 10));
		}

		[Fact]
		public void CornerEllipseTouchesBothLinesAtTheGivenPoints()
		{
			CadPoint c = P(1, 1), p0 = P(7, 1), p1 = c + P(2, 3);
			var oval = CircleHelper.GetTangentialEllipse(c, p0, p1);
			Assert.NotNull(oval);
			Assert.Equal(0, CadPoint.Cross(OnEllipse(oval!.P0, oval.Radius, oval.Flatness, oval.Angle, p0).tan, p0 - c), 6);
			Assert.Equal(0, CadPoint.Cross(OnEllipse(oval.P0, oval.Radius, oval.Flatness, oval.Angle, p1).tan, (p1 - c).UnitPoint()), 6);
			Assert.Null(CircleHelper.GetTangentialEllipse(c, p0, P(4, 1)));
		}

		[Fact]
		public void QuadrantDivisionKeepsChordErrorWithinLimit()
		{
			int n = CircleHelper.GetQuadrantDivision(100, 0.01, 1000);
			Assert.True(100 * (1 - Math.Cos(Math.PI / 4 / n)) <= 0.01);
			Assert.True(100 * (1 - Math.Cos(Math.PI / 4 / (n - 1))) > 0.01);
			Assert.Equal(16, CircleHelper.GetQuadrantDivision(100, 1e-9, 16));
		}
	}
}
