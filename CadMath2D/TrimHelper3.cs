using CadMath2D.Parameters;

namespace CadMath2D
{
	/// <summary>
	/// Extending to a boundary: the end of a figure nearest the hit point is carried on, straight or
	/// round its ellipse, to the nearest crossing that the callback reports. The second item of a
	/// result tells which end moved (0 the start; 1, or the last point index of a polyline, the end).
	/// </summary>
	public static class TrimHelper3
	{
		/// <summary>How far (paper units) a straight extension is offered to the callback.</summary>
		private const double ExtendLength = 1.0e5;
		/// <summary>How far (paper units) a reported crossing may lie off the extension.</summary>
		private const double OnRayTolerance = 1e-3;

		/// <summary>
		/// The line with its end nearest the hit carried on to the nearest crossing beyond it; f gets
		/// the extension from that end outwards. Null when nothing is crossed.
		/// </summary>
		public static Tuple<LineParameter, int>? ExtendLine(LineParameter l, CadPoint hit, Func<CadPoint, CadPoint, List<CadPoint>> f)
		{
			int end = (hit - l.P0).Hypot() < (hit - l.P1).Hypot() ? 0 : 1;
			var p = ExtendRay(end == 0 ? l.P1 : l.P0, end == 0 ? l.P0 : l.P1, f);
			if (p == null) return null;
			return Tuple.Create(end == 0 ? new LineParameter(p, l.P1.Copy()) : new LineParameter(l.P0.Copy(), p), end);
		}

		/// <summary>
		/// The open polyline with the end nearer the hit along it carried on from its end edge to the
		/// nearest crossing; null for a closed polyline or when nothing is crossed.
		/// </summary>
		public static Tuple<PolylineParameter, int>? ExtendPolyline(PolylineParameter l, CadPoint hit, Func<CadPoint, CadPoint, List<CadPoint>> f)
		{
			var first = PolylineHelper.GetFirstValidSegment(l.Points);
			var last = PolylineHelper.GetLastValidSegment(l.Points);
			if (l.IsClosed || first == null || last == null) return null;
			var near = PolylineHelper.GetNearPointOnSegment(l.Points, false, hit)!;
			var before = l.Points.Take(near.Index + 1).Append(near.P).ToList();
			bool atStart = PolylineHelper.MeasureLengh(before, false) * 2 < PolylineHelper.MeasureLengh(l.Points, false);
			var p = atStart ? ExtendRay(first.P1, first.P0, f) : ExtendRay(last.P0, last.P1, f);
			if (p == null) return null;
			var pts = PolylineHelper.CopyPoints(l.Points);
			int index = atStart ? 0 : pts.Count - 1;
			pts[index] = p;
			return Tuple.Create(new PolylineParameter(pts, false), index);
		}

		/// <summary>
		/// The arc with its end nearer the hit (along the arc) carried on round its ellipse to the
		/// nearest crossing; f gets the whole ellipse. Null when nothing is crossed short of closing the arc.
		/// </summary>
		public static Tuple<OvalArcParameter, int>? ExtendArc(OvalArcParameter l, CadPoint hit, Func<OvalArcParameter, List<CadPoint>> f)
		{
			double sweep = Math.Abs(l.SweepAngle), dir = l.SweepAngle < 0 ? -1 : 1;
			var curve = new EllipseCurve(l.P0, l.Radius, l.Flatness, l.Angle, l.StartAngle, l.SweepAngle, true);
			// Off the arc, the end across the shorter gap is the nearer one.
			double sh = curve.Locate(hit, 0);
			bool atStart = sh <= sweep ? sh * 2 < sweep : 360 - sh < sh - sweep;
			var ellipse = new OvalArcParameter(l.P0.Copy(), l.Radius, l.Flatness, l.Angle, 0, 360);
			// How far past the chosen end, in degrees, each crossing lies.
			var ext = f(ellipse).Select(q => curve.Locate(q, 0)).Select(s => atStart ? 360 - s : s - sweep)
				.Where(e => e > 1e-9 && e < 360 - sweep - 1e-9).ToList();
			if (ext.Count == 0) return null;
			double e = ext.Min();
			var r = new OvalArcParameter(l.P0.Copy(), l.Radius, l.Flatness, l.Angle,
				atStart ? CadMath.NormalizeAngle360(l.StartAngle - dir * e) : l.StartAngle, dir * (sweep + e));
			return Tuple.Create(r, atStart ? 0 : 1);
		}

		/// <summary>The nearest crossing beyond p1 on the ray from p0 through p1; null when none.</summary>
		private static CadPoint? ExtendRay(CadPoint p0, CadPoint p1, Func<CadPoint, CadPoint, List<CadPoint>> f)
		{
			var u = (p1 - p0).UnitPoint();
			if (u.IsZero()) return null;
			var far = p1 + u * ExtendLength;
			return f(p1.Copy(), far)
				.Where(q => Math.Abs(CadPoint.Cross(u, q - p1)) <= OnRayTolerance)
				.Select(q => CadPoint.Dot(q - p1, u))
				.Where(s => s.FloatGT(0))
				.Select(s => (double?)s)
				.Min() is double d ? p1 + u * d : null;
		}
	}
}
