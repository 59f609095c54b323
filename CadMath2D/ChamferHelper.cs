using CadMath2D.Parameters;

namespace CadMath2D
{
	/// <summary>
	/// Chamfers: the straight edge that cuts off the corner of two crossing lines that holds p. The
	/// lines are cut back (or carried on) in place to the ends of the edge, keeping their arms of that
	/// corner.
	/// </summary>
	public static class ChamferHelper
	{
		/// <summary>
		/// The chamfer edge from la along a to lb along b, both measured from the crossing of the lines;
		/// null when the lines are parallel, a length is negative or both are 0.
		/// </summary>
		public static LineParameter? MakeChamfer(LineParameter a, double la, LineParameter b, double lb, CadPoint p)
		{
			if (la < 0 || lb < 0 || (la.FloatEQ(0) && lb.FloatEQ(0))) return null;
			if (!FilletHelper.GetCorner(a, b, p, out var x, out var da, out var db, out _, out _)) return null;
			var ea = x + da * la;
			var eb = x + db * lb;
			FilletHelper.TrimLine(a, ea, da);
			FilletHelper.TrimLine(b, eb, db);
			return new LineParameter(ea, eb);
		}

		/// <summary>
		/// The chamfer with equal lengths on both lines whose edge passes through p; null when the lines
		/// are parallel or p lies on their crossing.
		/// </summary>
		public static LineParameter? MakeChamfer(LineParameter a, LineParameter b, CadPoint p)
		{
			if (!FilletHelper.GetCorner(a, b, p, out _, out _, out _, out double la, out double lb)) return null;
			return MakeChamfer(a, la + lb, b, la + lb, p);
		}
	}
}
