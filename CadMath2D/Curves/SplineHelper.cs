namespace CadMath2D.Curves
{
	/// <summary>Cardinal splines through a list of points, as CurveConverter.SplineToBezier draws them.</summary>
	public static class SplineHelper
	{
		/// <summary>The point of a spline nearest to a given point.</summary>
		public class NearPoint
		{
			public CadPoint P { get; set; } = new();
			/// <summary>Index of the spline point where the piece that holds P starts (Count-1 for the closing piece).</summary>
			public int Index { get; set; }
		}

		/// <summary>
		/// The point of the cardinal spline through pts (tension as in CurveConverter.SplineToBezier)
		/// nearest to p; null when the spline has fewer than two points.
		/// </summary>
		public static NearPoint? GetNearCardinalSplinePointOnSegment(IReadOnlyList<CadPoint> pts, bool isClosed, double tension, CadPoint p)
		{
			var near = BezierHelper.GetNearBezier3PointOnSegment(CurveConverter.SplineToBezier(pts, tension, isClosed), p);
			return near == null ? null : new NearPoint { P = near.P, Index = near.Index / 3 };
		}
	}
}
