using CadMath2D.Parameters;

namespace CadMath2D
{
	/// <summary>Helpers for straight segments.</summary>
	public static class LineHelper
	{
		/// <summary>
		/// The end of line, taken as reaching to corner (a point on its infinite line), on the side
		/// of corner where hit lies: the endpoint farthest from corner on that side. When no part of
		/// the line lies on that side, the foot of hit on the line.
		/// </summary>
		public static CadPoint GetExtendPoint(CadPoint corner, LineParameter line, CadPoint hit)
		{
			var foot = CrossPointHelper.GetPerpPoint(line.P0, line.P1, hit).P;
			var dir = foot - corner;
			if (dir.IsZero()) dir = line.P1 - line.P0;
			double t0 = CadPoint.Dot(line.P0 - corner, dir), t1 = CadPoint.Dot(line.P1 - corner, dir);
			var far = t0 >= t1 ? line.P0 : line.P1;
			return Math.Max(t0, t1) > 0 ? far.Copy() : foot;
		}

		/// <summary>The point of the segment p0-p1 nearest to p (an end when the foot falls outside); p0 for a zero-length segment.</summary>
		public static CadPoint GetNearPointOnLine(CadPoint p0, CadPoint p1, CadPoint p)
		{
			var d = p1 - p0;
			double len2 = CadPoint.Dot(d, d);
			if (len2 == 0) return p0.Copy();
			double t = Math.Clamp(CadPoint.Dot(p - p0, d) / len2, 0, 1);
			return p0 + d * t;
		}

		/// <summary>
		/// Merges collinear lines that overlap (or, unless excludeEndPoints, touch at an end) into the
		/// first line of each group, whose entry in lines is replaced by the merged line, keeping its
		/// direction. Returns for each line -1 when it is left alone (or null or of no length), its
		/// own index when it survives a merge, and the survivor's index when it is merged away.
		/// </summary>
		public static int[] CombineOverlapLines(List<LineParameter?> lines, bool excludeEndPoints)
		{
			var result = Enumerable.Repeat(-1, lines.Count).ToArray();
			for (int i = 0; i < lines.Count; i++)
			{
				if (result[i] >= 0 || lines[i] is not { } li || CadPoint.PointEQ(li.P0, li.P1)) continue;
				var u = (li.P1 - li.P0).UnitPoint();
				double T(CadPoint q) => CadPoint.Dot(q - li.P0, u);
				bool OnLine(CadPoint q) => Math.Abs(CadPoint.Cross(u, q - li.P0)) <= CadMath.COMPARE_EPSILON;
				CadPoint lo = li.P0, hi = li.P1;
				bool grown = true;
				while (grown)
				{
					grown = false;
					for (int j = i + 1; j < lines.Count; j++)
					{
						if (result[j] >= 0 || lines[j] is not { } lj || CadPoint.PointEQ(lj.P0, lj.P1)) continue;
						if (!OnLine(lj.P0) || !OnLine(lj.P1)) continue;
						var (a, b) = T(lj.P0) <= T(lj.P1) ? (lj.P0, lj.P1) : (lj.P1, lj.P0);
						bool overlap = excludeEndPoints
							? T(a).FloatLT(T(hi)) && T(b).FloatGT(T(lo))
							: T(a).FloatLE(T(hi)) && T(lo).FloatLE(T(b));
						if (!overlap) continue;
						if (T(a) < T(lo)) lo = a;
						if (T(b) > T(hi)) hi = b;
						result[i] = i;
						result[j] = i;
						grown = true;
					}
				}
				if (result[i] == i) lines[i] = new LineParameter(lo.Copy(), hi.Copy());
			}
			return result;
		}
	}
}
