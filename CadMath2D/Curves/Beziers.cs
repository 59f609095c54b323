namespace CadMath2D.Curves
{
	/// <summary>
	/// Cubic Bézier curves. A chain is a flat list of 3n+1 points: a start, then two handles and
	/// an end for each curve.
	/// </summary>
	public static class Beziers
	{
		public static CadPoint GetBezier3Point(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double t)
		{
			double s = 1 - t;
			double b0 = s * s * s, b1 = 3 * s * s * t, b2 = 3 * s * t * t, b3 = t * t * t;
			return new CadPoint(
				b0 * p0.X + b1 * p1.X + b2 * p2.X + b3 * p3.X,
				b0 * p0.Y + b1 * p1.Y + b2 * p2.Y + b3 * p3.Y);
		}

		/// <summary>
		/// div+1 points at even parameter steps from p0 to p3; without includeStart the first one
		/// (p0) is left out.
		/// </summary>
		public static List<CadPoint> CreateBezier3(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, int div, bool includeStart)
		{
			div = Math.Max(1, div);
			var list = new List<CadPoint>(div + 1);
			for (int i = includeStart ? 0 : 1; i <= div; i++)
			{
				list.Add(GetBezier3Point(p0, p1, p2, p3, (double)i / div));
			}
			return list;
		}

		/// <summary>
		/// Calls f with each curve of the chain and its index; f returning false stops.
		/// </summary>
		public static void EnumBezier3Points(IReadOnlyList<CadPoint> pts, Func<CadPoint, CadPoint, CadPoint, CadPoint, int, bool> f)
		{
			for (int i = 0, n = 0; i + 3 < pts.Count; i += 3, n++)
			{
				if (!f(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], n)) return;
			}
		}
	}
}
