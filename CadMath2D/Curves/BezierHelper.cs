namespace CadMath2D.Curves
{
	/// <summary>Nearest points, splitting and extents of cubic Bézier chains (3n+1 points).</summary>
	public static class BezierHelper
	{
		/// <summary>The point of a Bézier chain nearest to a given point.</summary>
		public class NearPoint
		{
			public CadPoint P { get; set; } = new();
			/// <summary>Index in the chain of the first point (start vertex) of the curve that holds P.</summary>
			public int Index { get; set; }
			/// <summary>Curve parameter of P, 0 to 1.</summary>
			public double T { get; set; }
		}

		/// <summary>The point of the chain nearest to p; null when the chain has no whole curve (fewer than 4 points).</summary>
		public static NearPoint? GetNearBezier3PointOnSegment(IReadOnlyList<CadPoint> pts, CadPoint p)
		{
			NearPoint? best = null;
			double bestD = double.MaxValue;
			Beziers.EnumBezier3Points(pts, (p0, p1, p2, p3, i) =>
			{
				double t = GetNearBezier3ParametricValue(p0, p1, p2, p3, p);
				var q = Beziers.GetBezier3Point(p0, p1, p2, p3, t);
				double d = (q - p).Hypot();
				if (d < bestD)
				{
					bestD = d;
					best = new NearPoint { P = q, Index = i * 3, T = t };
				}
				return true;
			});
			return best;
		}

		/// <summary>
		/// Splits the curve at parameter t into two curves as 7 points: p[0..3] before t and p[3..6]
		/// after it, p[3] being the point at t.
		/// </summary>
		public static CadPoint[] SplitBezier3(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double t)
		{
			CadPoint Lerp(CadPoint a, CadPoint b) => a + (b - a) * t;
			var a1 = Lerp(p0, p1);
			var b1 = Lerp(p1, p2);
			var c1 = Lerp(p2, p3);
			var a2 = Lerp(a1, b1);
			var b2 = Lerp(b1, c1);
			var m = Lerp(a2, b2);
			return new[] { p0.Copy(), a1, a2, m, b2, c1, p3.Copy() };
		}

		/// <summary>
		/// The bounding box of the curves themselves (not of their handles); the bounds of the points
		/// when there is no whole curve.
		/// </summary>
		public static CadRect GetBezier3Extent(IReadOnlyList<CadPoint> pts)
		{
			if (pts.Count < 4) return CadRect.GetBounds(pts);
			var r = new CadRect(pts[0], pts[0]);
			Beziers.EnumBezier3Points(pts, (p0, p1, p2, p3, _) =>
			{
				r.Spread(p3);
				foreach (double t in DerivativeRoots(p0.X, p1.X, p2.X, p3.X).Concat(DerivativeRoots(p0.Y, p1.Y, p2.Y, p3.Y)))
				{
					r.Spread(Beziers.GetBezier3Point(p0, p1, p2, p3, t));
				}
				return true;
			});
			return r;
		}

		/// <summary>The parameters in (0, 1) where one coordinate of the curve turns back.</summary>
		private static IEnumerable<double> DerivativeRoots(double v0, double v1, double v2, double v3)
		{
			// The derivative divided by 3 is a·t² + b·t + c.
			double a = -v0 + 3 * v1 - 3 * v2 + v3, b = 2 * (v0 - 2 * v1 + v2), c = v1 - v0;
			var roots = new List<double>();
			if (Math.Abs(a) < 1e-12)
			{
				if (Math.Abs(b) > 1e-12) roots.Add(-c / b);
			}
			else
			{
				double disc = b * b - 4 * a * c;
				if (disc >= 0)
				{
					double s = Math.Sqrt(disc);
					roots.Add((-b + s) / (2 * a));
					roots.Add((-b - s) / (2 * a));
				}
			}
			return roots.Where(t => t > 0 && t < 1);
		}

		/// <summary>
		/// Index of the chain point nearest to p: among the vertices (every third point) only, or
		/// among all points with the handles when includeHandles. -1 when the chain is empty.
		/// </summary>
		public static int GetNearBezier3Index(IReadOnlyList<CadPoint> pts, CadPoint p, bool includeHandles)
		{
			int step = includeHandles ? 1 : 3;
			var candidates = Enumerable.Range(0, (pts.Count + step - 1) / step).Select(k => pts[k * step]).ToList();
			int i = PolylineHelper.GetNearIndex(candidates, p);
			return i < 0 ? -1 : i * step;
		}

		/// <summary>The parameter t in [0, 1] of the point of the curve nearest to p.</summary>
		public static double GetNearBezier3ParametricValue(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, CadPoint p)
		{
			double Dist(double t) => (Beziers.GetBezier3Point(p0, p1, p2, p3, t) - p).Hypot();
			// A coarse scan finds the right stretch, a golden-section search inside it the minimum.
			const int n = 64;
			int best = 0;
			double bestD = Dist(0);
			for (int i = 1; i <= n; i++)
			{
				double d = Dist((double)i / n);
				if (d < bestD) { best = i; bestD = d; }
			}
			double lo = Math.Max(0, (best - 1.0) / n), hi = Math.Min(1, (best + 1.0) / n);
			double g = (Math.Sqrt(5) - 1) / 2;
			double x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
			double f1 = Dist(x1), f2 = Dist(x2);
			for (int k = 0; k < 60; k++)
			{
				if (f1 < f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = Dist(x1); }
				else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = Dist(x2); }
			}
			double tm = (lo + hi) / 2;
			return Dist(tm) <= bestD ? tm : (double)best / n;
		}
	}
}
