using CadMath2D.Parameters;

namespace CadMath2D
{
	/// <summary>
	/// Cuts figures by a closed clip polygon (its vertices, the closing edge implied). With cutInside
	/// the parts inside the polygon are removed and the parts outside are kept; otherwise the other
	/// way round. Each result lists the kept pieces in order along the figure; it is empty when
	/// nothing is kept.
	/// </summary>
	public static class ClippingHelper
	{
		/// <summary>The kept pieces of the line p0-p1, each running the same way as the line.</summary>
		public static List<LineParameter> ClipLine(CadPoint p0, CadPoint p1, IReadOnlyList<CadPoint> clip, bool cutInside)
			=> Clip(new PolyCurve(new[] { p0, p1 }, false, true), clip, cutInside).Cast<LineParameter>().ToList();

		/// <summary>
		/// The kept runs of the polyline as open point lists. On a closed polyline a run may pass over
		/// the first vertex; when nothing is cut the one run ends where it starts.
		/// </summary>
		public static List<List<CadPoint>> ClipPolyline(IReadOnlyList<CadPoint> pts, bool isClosed, IReadOnlyList<CadPoint> clip, bool cutInside)
			=> Clip(new PolyCurve(pts, isClosed, false), clip, cutInside).Select(x => ((PolylineParameter)x).Points).ToList();

		/// <summary>
		/// The kept arcs of the elliptic arc, running the same way; with isCircle the arc is taken as
		/// the whole ellipse, whose kept runs may pass over the start angle, and one arc of sweep 360
		/// means that it was not cut.
		/// </summary>
		public static List<OvalArcParameter> ClipOvalArc(OvalArcParameter a, bool isCircle, IReadOnlyList<CadPoint> clip, bool cutInside)
		{
			var curve = new EllipseCurve(a.P0, a.Radius, a.Flatness, a.Angle, a.StartAngle, a.SweepAngle, isCircle);
			return Clip(curve, clip, cutInside).Cast<OvalArcParameter>().ToList();
		}

		/// <summary>The kept runs of the Bézier chain, each a chain of 3n+1 points.</summary>
		public static List<List<CadPoint>> ClipBezier(IReadOnlyList<CadPoint> pts, IReadOnlyList<CadPoint> clip, bool cutInside)
			=> Clip(new BezierCurve(pts), clip, cutInside).Select(x => ((BezierParameter)x).Points).ToList();

		private static List<IFigureParameter> Clip(CutCurve curve, IReadOnlyList<CadPoint> clip, bool cutInside)
		{
			var result = new List<IFigureParameter>();
			if (curve.Length <= 0 || clip.Count < 3) return result;
			var cuts = Enumerable.Range(0, clip.Count).SelectMany(i => curve.CrossSegment(clip[i], clip[(i + 1) % clip.Count]));
			var iv = curve.Intervals(curve.SortCuts(cuts));
			// Kept stretches next to each other make one run; on a loop the last run may go on into the first.
			var runs = new List<(double A, double B)>();
			bool lastKept = false;
			foreach (var (a, b) in iv)
			{
				bool keep = IsInside(clip, curve.PointAt((a + b) / 2)) != cutInside;
				if (keep && lastKept) runs[^1] = (runs[^1].A, b);
				else if (keep) runs.Add((a, b));
				lastKept = keep;
			}
			if (curve.IsLoop && runs.Count > 1 && runs[0].A == iv[0].A && lastKept)
			{
				runs[0] = (runs[^1].A, runs[0].B + curve.Length);
				runs.RemoveAt(runs.Count - 1);
			}
			result.AddRange(runs.Select(r => curve.Piece(r.A, r.B)));
			return result;
		}

		/// <summary>Even-odd test of p against the polygon.</summary>
		private static bool IsInside(IReadOnlyList<CadPoint> poly, CadPoint p)
		{
			bool inside = false;
			for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
			{
				var a = poly[i];
				var b = poly[j];
				if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
			}
			return inside;
		}
	}
}
