/*
 * Unit tests for the core 2D helpers: angle conventions, line crossings and perpendicular feet,
 * angle bisectors, matrix transforms and their decomposition, ellipse transforms and rectangle
 * operations. Each test builds small inputs with P and checks results with AssertPoint or xUnit
 * asserts to 6 or 9 decimals; the tests share no state.
 */
using CadMath2D;
using CadMath2D.Parameters;
using Xunit;
using static PreCad.Tests.CadMath2DTests.Geo;

namespace PreCad.Tests.CadMath2DTests
{
	/// <summary>Points, lines, rectangles and transforms: Y up, counter-clockwise positive, radians unless named Deg.</summary>
	public class CoreTests
	{

		[Fact]
		public void AnglesTurnCounterClockwiseAndWrapInDegrees()
		{
			var p = P(1, 0);
			// Rotate changes p itself, as the assert on p shows.
			p.Rotate(Math.PI / 2);
			AssertPoint(P(0, 1), p);
			AssertPoint(P(0, 10), P(20, 10).RotatePoint(P(10, 10), Math.PI));
			// The same point reads as 270 in wrapped degrees but as a signed -π/2 in radians.
			Assert.Equal(270, P(0, -1).GetAngle360(), 9);
			Assert.Equal(-Math.PI / 2, P(0, -1).GetAngle(), 9);
			Assert.True(CadPoint.Cross(P(1, 0), P(0, 1)) > 0);
			// 350 + 30 = 380 wraps to 20; SubtractAngleDeg gives 10 - 40 = -30, which wraps to
			// 330.
			Assert.Equal(20, CadMath.NormalizeAngle360(350 + 30), 9);
			Assert.Equal(330, CadMath.SubtractAngleDeg(10, 40), 9);
			// The zero vector keeps no direction; TrimHelper3.ExtendRay uses this IsZero check to
			// reject a zero-length edge.
			Assert.True(P(0, 0).UnitPoint().IsZero());
		}

		[Fact]
		public void CrossPointOfLinesAndParallelLinesHaveNone()
		{
			// y = x and the line through (10, 0) and (9, 1), which is y = 10 - x, meet at (5, 5).
			var c = CrossPointHelper.GetCrossPoint(P(0, 0), P(1, 1), P(10, 0), P(9, 1));
			Assert.Equal(CrossPointHelper.CrossPointFlag.Cross, c.Flag);
			AssertPoint(P(5, 5), c.P);
			var parallel = CrossPointHelper.GetCrossPoint(P(0, 0), P(1, 0), P(0, 1), P(5, 1));
			// All three checks hold only if Parallel and NG both equal 0.
			Assert.True(parallel.Flag == 0 && parallel.Flag == CrossPointHelper.CrossPointFlag.NG && parallel.Flag == CrossPointHelper.CrossPointFlag.Parallel);
		}

		[Fact]
		public void PerpendicularFootTellsWhetherItIsWithinTheSegment()
		{
			var inside = CrossPointHelper.GetPerpPoint(P(0, 0), P(10, 0), P(3, 7));
			AssertPoint(P(3, 0), inside.P);
			Assert.True(inside.IsOnLine);
			// The foot at (12, 0) lies past the end (10, 0); it is still returned, with IsOnLine
			// false.
			var outside = CrossPointHelper.GetPerpPoint(P(0, 0), P(10, 0), P(12, -1));
			AssertPoint(P(12, 0), outside.P);
			Assert.False(outside.IsOnLine);
			Assert.True(CadPointHelper.IsPointOnLine(P(0, 0), P(10, 10), P(4, 4)));
			// A zero-length segment holds no point, not even its own end.
			Assert.False(CadPointHelper.IsPointOnLine(P(1, 1), P(1, 1), P(1, 1)));
		}

		[Fact]
		public void MidLineOfCrossingLinesBisectsTheAngleHoldingThePick()
		{
			// The X axis and the line y = x cross at the origin: the pick at (10, 1) lies in the 0°..45° angle.
			var m = CadPointHelper.GetMidLine(P(0, 0), P(1, 0), P(0, 0), P(1, 1), P(10, 1));
			// Half of the 0°..45° angle.
			Assert.Equal(22.5, (m[1] - m[0]).GetAngle360(), 6);
			// Picked on the other side of the X axis the angle is 135°..180°+, bisected at 112.5° (or 292.5°).
			var n = CadPointHelper.GetMidLine(P(0, 0), P(1, 0), P(0, 0), P(1, 1), P(-10, 1));
			Assert.Equal(112.5, (n[1] - n[0]).GetAngle360() % 180, 6);
			// Parallel lines y = 0 and y = 4 give the midline y = 2.
			var par = CadPointHelper.GetMidLine(P(0, 0), P(10, 0), P(0, 4), P(10, 4), P(0, 0));
			Assert.Equal(2, par[0].Y, 9);
			Assert.Equal(2, par[1].Y, 9);
		}

		[Fact]
		public void ScaleThenRotateAndDecomposeBack()
		{
			var m = new TransformMatrix();
			m.Scale(2, 1);
			m.Rotate(Math.PI / 2);
			// Later calls act after earlier ones: (1, 0) scales to (2, 0), then turns to (0, 2).
			AssertPoint(P(0, 2), m * P(1, 0));
			AssertPoint(P(-1, 0), m * P(0, 1));
			var d = m.ToMatrix2D().Decomposition()!;
			Assert.Equal(Math.PI / 2, d.AngleRad, 9);
			Assert.Equal(2, d.Mx, 9);
			Assert.Equal(1, d.My, 9);
			Assert.True(new Matrix2D(-1, 0, 0, 1).Decomposition()!.My < 0); // a mirror
			// Determinant 1·4 - 2·2 = 0, so no decomposition exists.
			Assert.Null(new Matrix2D(1, 2, 2, 4).Decomposition());
			AssertPoint(P(10, 10), TransformMatrix.CreateRotateMatrix(P(10, 0), Math.PI / 2) * P(20, 0));
			// About (1, 2): x = 1 + 5·2 = 11, y = 2 + 0·3 = 2.
			AssertPoint(P(11, 2), TransformMatrix.CreateScaleMatrix(P(1, 2), 2, 3) * P(6, 2));
			AssertPoint(P(1 + Math.Tan(0.3) * 2, 2), TransformMatrix.CreateShearMatrix(0.3, TransformMatrix.ShearType.HorzontalPreserveHeight, false) * P(1, 2));
		}

		[Fact]
		public void TransformedEllipseKeepsItsPoints()
		{
			// An ellipse turned 30° and stretched along X: every point of the old one must lie on the new one.
			var m = TransformMatrix.CreateRotateMatrix(P(0, 0), 0.5);
			m.Scale(3, 1);
			var arc = new OvalArcParameter(P(1, 2), 4, 0.5, 30, 20, 100);
			var start = m * arc.GetStartPoint();
			var end = m * arc.GetEndPoint();
			arc.Transform(m);
			// After the stretch, Flatness stays at most 1.
			Assert.True(arc.Flatness <= 1);
			AssertPoint(start, arc.GetStartPoint());
			AssertPoint(end, arc.GetEndPoint());
			// A mirror turns the arc clockwise.
			var mirrored = new OvalArcParameter(P(0, 0), 1, 1, 0, 0, 90);
			// Mirroring in X sends the start (1, 0) to (-1, 0) and flips the sweep sign.
			mirrored.Transform(TransformMatrix.CreateScaleMatrix(-1, 1));
			Assert.Equal(-90, mirrored.SweepAngle, 6);
			AssertPoint(P(-1, 0), mirrored.GetStartPoint());
		}

		[Fact]
		public void RectangleUnionContainmentAndRotation()
		{
			var r = new CadRect(P(4, 6), P(0, 2));
			Assert.Equal((0, 2, 4, 6), (r.Left, r.Bottom, r.Right, r.Top));
			// The four-number form keeps the given order until Sort, so Width is 0 - 4 = -4.
			var given = new CadRect(4, 6, 0, 2);
			Assert.Equal(-4, given.Width());
			given.Sort();
			Assert.Equal((0, 2, 4, 6), (given.Left, given.Bottom, given.Right, given.Top));
			var u = r.Copy();
			u.Spread(new CadRect(10, -1, 11, 3));
			Assert.Equal((0, -1, 11, 6), (u.Left, u.Bottom, u.Right, u.Top));
			Assert.True(u.Contains(r));
			Assert.False(r.Contains(u));
			Assert.True(r.Contains(P(4, 6)));
			Assert.True(r.IsIntersect(P(5, 7), 1));
			Assert.False(r.IsIntersect(new CadRect(5, 7, 6, 8)));
			// The ±1 square turned 45° puts a corner at distance √2 on the X axis.
			var box = new CadRect(P(0, 0), 1).SpreadRectByRotate(P(0, 0), Math.PI / 4);
			Assert.Equal(Math.Sqrt(2), box.Right, 9);
			Assert.True(new CadRect().IsNull());
			// Zero height makes the rectangle empty though not null.
			Assert.True(new CadRect(1, 1, 5, 1).IsEmpty());
		}
	}
}
