using CadMath2D.Curves;

namespace CadMath2D.Path
{
	/// <summary>Walking, copying and searching paths (lists of IPathElement), and chaining open pieces.</summary>
	public static class PathHelper
	{
		/// <summary>
		/// Receives the segments of a path from WalkPath, in path order. Every method returning false
		/// stops the walk.
		/// </summary>
		public interface IPathWalker
		{
			/// <summary>Called once before anything else.</summary>
			bool OnInitialize();
			/// <summary>A sub-path starts at p.</summary>
			bool OnStart(CadPoint p);
			/// <summary>A straight segment from current to next.</summary>
			bool OnLine(CadPoint current, CadPoint next);
			/// <summary>A cubic Bézier curve from current with handles p1, p2 to the end p3.</summary>
			bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3);
			/// <summary>A sub-path ends at current; start is its first point, isClosed whether it returns there.</summary>
			bool OnEnd(CadPoint current, CadPoint start, bool isClosed);
		}

		/// <summary>An open piece of a drawing, given by its ends, for GetConnectedElementsList.</summary>
		public class OpenShapeElement
		{
			private readonly object mTag;

			public CadPoint ElementStart { get; set; }
			public CadPoint ElementEnd { get; set; }

			/// <summary>tag is the piece the ends belong to; it travels with the element.</summary>
			public OpenShapeElement(CadPoint start, CadPoint end, object tag)
			{
				ElementStart = start;
				ElementEnd = end;
				mTag = tag;
			}

			/// <summary>The same piece walked the other way.</summary>
			internal OpenShapeElement Reversed() => new OpenShapeElement(ElementEnd, ElementStart, mTag);
		}

		/// <summary>The point of a path nearest to a given point.</summary>
		public class NearPoint
		{
			public CadPoint P { get; set; } = new();
			/// <summary>Index, in the point list returned with it, of the start of the segment or curve that holds P.</summary>
			public int Index { get; set; }
		}

		/// <summary>
		/// Calls the walker for each sub-path: OnStart, then OnLine / OnBezier per segment, then OnEnd.
		/// The points handed over are the elements' own objects, so a walker may keep and edit them.
		/// Segments before any start are skipped; a sub-path the list leaves open ends as not closed.
		/// </summary>
		public static void WalkPath(IReadOnlyList<IPathElement> path, IPathWalker w)
		{
			if (!w.OnInitialize()) return;
			CadPoint? start = null, current = null;
			foreach (var e in path)
			{
				switch (e)
				{
					case StartPathElement s:
						if (current != null && start != null && !w.OnEnd(current, start, false)) return;
						start = current = s.P;
						if (!w.OnStart(s.P)) return;
						break;
					case LinePathElement line when current != null:
						foreach (var p in line.Points)
						{
							if (!w.OnLine(current, p)) return;
							current = p;
						}
						break;
					case BezierPathElement bez when current != null:
						for (int i = 0; i + 2 < bez.Points.Count; i += 3)
						{
							if (!w.OnBezier(current, bez.Points[i], bez.Points[i + 1], bez.Points[i + 2])) return;
							current = bez.Points[i + 2];
						}
						break;
					case EndPathElement end when current != null && start != null:
						if (!w.OnEnd(current, start, end.IsClosed)) return;
						start = current = null;
						break;
				}
			}
			if (current != null && start != null) w.OnEnd(current, start, false);
		}

		/// <summary>A deep copy of the path.</summary>
		public static List<IPathElement> CreateCopy(IReadOnlyList<IPathElement> path) => path.Select(e => e.Copy()).ToList();

		/// <summary>
		/// Chains the pieces whose ends meet within eps into groups, each in walking order: a piece is
		/// reversed (as a new element) where it fits the other way round, so that each element's
		/// ElementEnd meets the next one's ElementStart. A group stops growing once it closes; a piece
		/// whose own ends meet is a group of its own. Empty for no pieces.
		/// </summary>
		public static List<List<OpenShapeElement>> GetConnectedElementsList(List<OpenShapeElement> path, double eps)
		{
			bool Meet(CadPoint a, CadPoint b) => CadPoint.PointEQ(a, b, eps);
			bool SelfClosed(OpenShapeElement e) => Meet(e.ElementStart, e.ElementEnd);
			var pool = new List<OpenShapeElement>(path);
			var groups = new List<List<OpenShapeElement>>();
			while (pool.Count > 0)
			{
				var group = new List<OpenShapeElement> { pool[0] };
				pool.RemoveAt(0);
				groups.Add(group);
				if (SelfClosed(group[0])) continue;
				while (!Meet(group[0].ElementStart, group[^1].ElementEnd))
				{
					var tail = group[^1].ElementEnd;
					int k = pool.FindIndex(e => !SelfClosed(e) && (Meet(tail, e.ElementStart) || Meet(tail, e.ElementEnd)));
					if (k >= 0)
					{
						group.Add(Meet(tail, pool[k].ElementStart) ? pool[k] : pool[k].Reversed());
					}
					else
					{
						var head = group[0].ElementStart;
						k = pool.FindIndex(e => !SelfClosed(e) && (Meet(head, e.ElementStart) || Meet(head, e.ElementEnd)));
						if (k < 0) break;
						group.Insert(0, Meet(head, pool[k].ElementEnd) ? pool[k] : pool[k].Reversed());
					}
					pool.RemoveAt(k);
				}
			}
			return groups;
		}

		/// <summary>
		/// The point of the path nearest to p (Item1), with the points of the element that holds it
		/// (Item2: the current point followed by the element's points; for the closing edge of a closed
		/// sub-path, its last point and its start). Item1.Index indexes Item2. Item1 is null, and Item2
		/// empty, when the path has no segment of length.
		/// </summary>
		public static (NearPoint?, IReadOnlyList<CadPoint>) GetNearPoint(IReadOnlyList<IPathElement> path, CadPoint p)
		{
			NearPoint? best = null;
			IReadOnlyList<CadPoint> bestPts = Array.Empty<CadPoint>();
			double bestD = double.MaxValue;
			void Try(IReadOnlyList<CadPoint> pts, bool isBezier)
			{
				var np = isBezier
					? BezierHelper.GetNearBezier3PointOnSegment(pts, p) is { } b ? new NearPoint { P = b.P, Index = b.Index } : null
					: PolylineHelper.GetNearPointOnSegment(pts, false, p) is { } l ? new NearPoint { P = l.P, Index = l.Index } : null;
				if (np == null) return;
				double d = (np.P - p).Hypot();
				if (d < bestD) { bestD = d; best = np; bestPts = pts; }
			}
			CadPoint? start = null, current = null;
			foreach (var e in path)
			{
				switch (e)
				{
					case StartPathElement s:
						start = current = s.P;
						break;
					case LinePathElement line when current != null && line.Points.Count > 0:
						Try(line.Points.Prepend(current).ToList(), false);
						current = line.Points[^1];
						break;
					case BezierPathElement bez when current != null && bez.Points.Count >= 3:
						Try(bez.Points.Prepend(current).ToList(), true);
						current = bez.Points[bez.Points.Count / 3 * 3 - 1];
						break;
					case EndPathElement end when current != null && start != null:
						if (end.IsClosed) Try(new[] { current, start }, false);
						start = current = null;
						break;
				}
			}
			return (best, bestPts);
		}
	}
}
