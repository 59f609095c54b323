namespace CadMath2D
{
	/// <summary>Crossing of two infinite lines and the perpendicular foot on a line, each line given by two points.</summary>
	public static class CrossPointHelper
	{
		/// <summary>
		/// How GetCrossPoint ended. Every name but Cross means that the lines have no single
		/// crossing point (parallel, overlapping or degenerate): the callers name that case
		/// differently, and its value is zero.
		/// </summary>
		public enum CrossPointFlag
		{
			None = 0,
			NG = None,
			Parallel = None,
			NotCross = None,
			Cross = 1,
		}

		public class CrossPoint
		{
			/// <summary>The crossing point; the end of the first line when there is none.</summary>
			public CadPoint P { get; set; } = new();
			public CrossPointFlag Flag { get; set; }
		}

		public class PerpPoint
		{
			/// <summary>The foot of the perpendicular on the infinite line.</summary>
			public CadPoint P { get; set; } = new();
			/// <summary>True when the foot lies within the segment.</summary>
			public bool IsOnLine { get; set; }
		}

		public static CrossPoint GetCrossPoint(CadPoint p0, CadPoint p1, CadPoint q0, CadPoint q1)
		{
			var d0 = p1 - p0;
			var d1 = q1 - q0;
			double den = CadPoint.Cross(d0, d1);
			double scale = d0.Hypot() * d1.Hypot();
			if (scale == 0 || Math.Abs(den) <= scale * 1e-12)
			{
				return new CrossPoint { P = p1.Copy(), Flag = CrossPointFlag.None };
			}
			double t = CadPoint.Cross(q0 - p0, d1) / den;
			return new CrossPoint { P = p0 + d0 * t, Flag = CrossPointFlag.Cross };
		}

		public static PerpPoint GetPerpPoint(CadPoint p0, CadPoint p1, CadPoint p)
		{
			var d = p1 - p0;
			double len2 = CadPoint.Dot(d, d);
			if (len2 == 0)
			{
				return new PerpPoint { P = p0.Copy(), IsOnLine = true };
			}
			double t = CadPoint.Dot(p - p0, d) / len2;
			double eps = CadMath.COMPARE_EPSILON / Math.Sqrt(len2);
			return new PerpPoint { P = p0 + d * t, IsOnLine = t >= -eps && t <= 1 + eps };
		}
	}
}
