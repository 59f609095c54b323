using CadMath2D.Curves;

namespace CadMath2D.Path
{
	/// <summary>
	/// Builds a path sub-path by sub-path. The points given are copied, so the path never shares
	/// them with the caller. Consecutive lines (or curves) share one element.
	/// </summary>
	public class PathMaker
	{
		private readonly List<IPathElement> mList = new();
		/// <summary>The end of the open sub-path; null when none is open.</summary>
		private CadPoint? mCurrent;

		private PathMaker() { }

		/// <summary>Runs f on a new maker and returns its path; a sub-path f leaves open is ended open.</summary>
		public static List<IPathElement> CreatePathList(Action<PathMaker> f)
		{
			var pm = new PathMaker();
			f(pm);
			pm.EndPath(false);
			return pm.mList;
		}

		/// <summary>Starts a sub-path at p, ending an open one (not closed) first.</summary>
		public void BeginPath(CadPoint p)
		{
			EndPath(false);
			mList.Add(new StartPathElement(p.Copy()));
			mCurrent = p.Copy();
		}

		/// <summary>Ends the open sub-path, closed back to its start when close; does nothing when none is open.</summary>
		public void EndPath(bool close)
		{
			if (mCurrent == null) return;
			mList.Add(new EndPathElement(close));
			mCurrent = null;
		}

		/// <summary>A straight segment from the current point to p.</summary>
		public void AddLine(CadPoint p) => Append<LinePathElement>(e => e.Points, p);

		/// <summary>A cubic Bézier curve from the current point with handles c1, c2 to p.</summary>
		public void AddBezier(CadPoint c1, CadPoint c2, CadPoint p) => Append<BezierPathElement>(e => e.Points, c1, c2, p);

		/// <summary>The polyline as a sub-path of its own, closed when isClosed; nothing for no points.</summary>
		public void AddPolyline(IReadOnlyList<CadPoint> pts, bool isClosed)
		{
			if (pts.Count == 0) return;
			BeginPath(pts[0]);
			foreach (var p in pts.Skip(1)) AddLine(p);
			EndPath(isClosed);
		}

		/// <summary>
		/// The whole ellipse (center c, radius r, flatness, angle in degrees) as a closed sub-path of its
		/// own, counter-clockwise from parameter angle 0; nothing when it has no size.
		/// </summary>
		public void AddCircle(CadPoint c, double r, double flatness, double angle)
		{
			var bz = CurveConverter.CircleToBezier3(c, r, flatness, angle);
			if (bz.Length == 0) return;
			BeginPath(bz[0]);
			AddBezierChain(bz);
			EndPath(true);
		}

		/// <summary>
		/// An arc of the ellipse of radius r, flatness and angle (degrees) from the current point to end,
		/// as SVG's arcTo: d picks the arc of at most 180° (Lower) or the larger one (Upper), turning
		/// counter-clockwise (Left) or clockwise (Right). A radius too small to span the two points
		/// grows to half the span; a degenerate ellipse gives a straight line; nothing when end is the
		/// current point.
		/// </summary>
		public void AddArc(double r, CadPoint end, CurveConverter.ArcDirection d, double flatness, double angle)
		{
			var cur = Current();
			if (CadPoint.PointEQ(cur, end)) return;
			// In the ellipse's own frame about the current point the ellipse is a circle of radius r.
			double rot = angle.DegToRad();
			var e = (end - cur).RotatePoint(-rot);
			e.Y /= flatness;
			double half = e.Hypot() / 2;
			bool ccw = d == CurveConverter.ArcDirection.LowerLeft || d == CurveConverter.ArcDirection.UpperLeft;
			bool large = d == CurveConverter.ArcDirection.UpperLeft || d == CurveConverter.ArcDirection.UpperRight;
			r = Math.Abs(r);
			if (!e.IsFinite() || half.FloatEQ(0) || r.FloatEQ(0))
			{
				AddLine(end);
				return;
			}
			r = Math.Max(r, half);
			// A counter-clockwise arc of at most 180° has its center on the left of the chord.
			var c = e * 0.5 + e.Rotate90Point().UnitPoint() * (Math.Sqrt(r * r - half * half) * (ccw != large ? 1 : -1));
			double sa = (-c).GetAngle360();
			double sweep = CadMath.SubtractAngleDeg((e - c).GetAngle360(), sa);
			if (!ccw) sweep -= 360;
			var center = cur + new CadPoint(c.X, c.Y * flatness).RotatePoint(rot);
			var bz = CurveConverter.ArcToBezier3(center, r, flatness, angle, sa, sweep);
			if (bz.Length < 4)
			{
				AddLine(end);
				return;
			}
			bz[^1] = end.Copy();
			AddBezierChain(bz);
		}

		/// <summary>Appends the elements as they are (not copied), after ending an open sub-path.</summary>
		public void AddPathElements(IEnumerable<IPathElement> list)
		{
			EndPath(false);
			mList.AddRange(list);
		}

		private CadPoint Current() => mCurrent ?? throw new InvalidOperationException("PathMaker: BeginPath must come before a segment.");

		/// <summary>The curves of a chain after its first point, which is the current point.</summary>
		private void AddBezierChain(IReadOnlyList<CadPoint> bz)
		{
			for (int i = 1; i + 2 < bz.Count; i += 3) AddBezier(bz[i], bz[i + 1], bz[i + 2]);
		}

		/// <summary>Adds copies of pts to the last element when it is a T, else to a new T; the last point becomes current.</summary>
		private void Append<T>(Func<T, List<CadPoint>> points, params CadPoint[] pts) where T : IPathElement, new()
		{
			Current();
			if (mList[^1] is not T e)
			{
				e = new T();
				mList.Add(e);
			}
			points(e).AddRange(pts.Select(p => p.Copy()));
			mCurrent = pts[^1].Copy();
		}
	}
}
