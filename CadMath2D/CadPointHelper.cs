using CadMath2D.Parameters;

namespace CadMath2D
{
	public static class CadPointHelper
	{
		/// <summary>
		/// Pushes a w×h rectangle turned by angle (degrees) through m: the new width, the height
		/// across it, and the direction of its width edge in degrees.
		/// </summary>
		public static RectParameter TransformedRectangle(double w, double h, double angle, Matrix2D m)
		{
			double rad = angle.DegToRad();
			var u = m * CadPoint.Pole(w, rad);
			var v = m * CadPoint.Pole(h, rad + Math.PI / 2);
			double width = u.Hypot();
			double height = width > 0 ? Math.Abs(CadPoint.Cross(u, v)) / width : v.Hypot();
			return new RectParameter
			{
				Width = width,
				Height = height,
				AngleDeg = width > 0 ? u.GetAngle360() : angle,
			};
		}

		/// <summary>True when p lies on the segment p0-p1; never for a zero-length segment.</summary>
		public static bool IsPointOnLine(CadPoint p0, CadPoint p1, CadPoint p)
		{
			if (CadPoint.PointEQ(p0, p1)) return false;
			var pp = CrossPointHelper.GetPerpPoint(p0, p1, p);
			return pp.IsOnLine && CadPoint.PointEQ(pp.P, p);
		}

		/// <summary>
		/// The middle line of two lines as two points on it: for parallel lines the line halfway
		/// between them, otherwise the bisector of the angle in which p lies.
		/// </summary>
		public static CadPoint[] GetMidLine(CadPoint a0, CadPoint a1, CadPoint b0, CadPoint b1, CadPoint p)
		{
			var da = (a1 - a0).UnitPoint();
			var db = (b1 - b0).UnitPoint();
			var cp = CrossPointHelper.GetCrossPoint(a0, a1, b0, b1);
			if (cp.Flag == CrossPointHelper.CrossPointFlag.None)
			{
				var m0 = (a0 + CrossPointHelper.GetPerpPoint(b0, b1, a0).P) * 0.5;
				return new[] { m0, m0 + da };
			}
			var c = cp.P;
			var u = p - c;
			// u = x·da + y·db: the signs of x and y name the angle that holds p.
			double den = CadPoint.Cross(da, db);
			double x = CadPoint.Cross(u, db) / den;
			double y = CadPoint.Cross(da, u) / den;
			var dir = da * (x < 0 ? -1 : 1) + db * (y < 0 ? -1 : 1);
			dir.Unit();
			return new[] { c.Copy(), c + dir };
		}

		/// <summary>The angle in radians from line a to line b, counter-clockwise, in (-π, π].</summary>
		public static double GetAngle(CadPoint a0, CadPoint a1, CadPoint b0, CadPoint b1)
		{
			var da = a1 - a0;
			var db = b1 - b0;
			return Math.Atan2(CadPoint.Cross(da, db), CadPoint.Dot(da, db));
		}
	}
}
