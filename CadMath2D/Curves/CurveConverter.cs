namespace CadMath2D.Curves
{
	/// <summary>Converts arcs, ellipses and cardinal splines into cubic Bézier chains (3n+1 points).</summary>
	public static class CurveConverter
	{
		/// <summary>
		/// Which of the four arcs of a given radius joins two points, as SVG's arc flags say:
		/// Lower is the arc of at most 180°, Upper the larger one; Left turns counter-clockwise,
		/// Right clockwise.
		/// </summary>
		public enum ArcDirection
		{
			LowerLeft,
			UpperLeft,
			LowerRight,
			UpperRight,
		}

		/// <summary>
		/// The arc of the ellipse (c, r, flatness, angle) from parameter angle sa through sw degrees,
		/// in curves of at most 90°. Empty when the arc has no extent.
		/// </summary>
		public static CadPoint[] ArcToBezier3(CadPoint c, double r, double flatness, double angle, double sa, double sw)
		{
			if (!double.IsFinite(sw) || !double.IsFinite(sa) || !double.IsFinite(r) || sw.FloatEQ(0) || r.FloatEQ(0))
			{
				return Array.Empty<CadPoint>();
			}
			int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(sw) / 90.0 - 1e-9));
			double step = sw.DegToRad() / n;
			double k = 4.0 / 3.0 * Math.Tan(step / 4);
			double rot = angle.DegToRad();
			CadPoint Map(double x, double y)
			{
				var p = new CadPoint(x * r, y * r * flatness);
				p.Rotate(rot);
				p.Offset(c);
				return p;
			}
			var pts = new CadPoint[n * 3 + 1];
			double a = sa.DegToRad();
			pts[0] = Map(Math.Cos(a), Math.Sin(a));
			for (int i = 0; i < n; i++)
			{
				double a0 = a + step * i, a1 = a0 + step;
				double c0 = Math.Cos(a0), s0 = Math.Sin(a0), c1 = Math.Cos(a1), s1 = Math.Sin(a1);
				pts[i * 3 + 1] = Map(c0 - k * s0, s0 + k * c0);
				pts[i * 3 + 2] = Map(c1 + k * s1, s1 - k * c1);
				pts[i * 3 + 3] = Map(c1, s1);
			}
			return pts;
		}

		/// <summary>The whole ellipse from parameter angle 0, counter-clockwise, in four curves.</summary>
		public static CadPoint[] CircleToBezier3(CadPoint c, double r, double flatness, double angle)
			=> ArcToBezier3(c, r, flatness, angle, 0, 360);

		/// <summary>
		/// A cardinal spline through pts as a Bézier chain, with the handles that GDI+ gives a curve
		/// of this tension: each handle lies tension/3 of the neighbouring chord away. The ends of an
		/// open spline use themselves as their missing neighbour.
		/// </summary>
		public static List<CadPoint> SplineToBezier(IReadOnlyList<CadPoint> pts, double tension, bool isClosed)
		{
			var list = new List<CadPoint>();
			int n = pts.Count;
			if (n < 2) return list;
			CadPoint At(int i) => isClosed ? pts[((i % n) + n) % n] : pts[Math.Clamp(i, 0, n - 1)];
			double k = tension / 3.0;
			int segments = isClosed ? n : n - 1;
			list.Add(pts[0].Copy());
			for (int i = 0; i < segments; i++)
			{
				var p0 = At(i - 1);
				var p1 = At(i);
				var p2 = At(i + 1);
				var p3 = At(i + 2);
				list.Add(p1 + (p2 - p0) * k);
				list.Add(p2 - (p3 - p1) * k);
				list.Add(p2.Copy());
			}
			return list;
		}
	}
}
