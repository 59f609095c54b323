namespace CadMath2D
{
	/// <summary>
	/// Operations on polylines given as point lists. A closed polyline has the implied edge from
	/// its last point back to its first, with index Count-1.
	/// </summary>
	public static class PolylineHelper
	{
		/// <summary>The point of a polyline nearest to a given point.</summary>
		public class NearPoint
		{
			public CadPoint P { get; set; } = new();
			/// <summary>Index of the start vertex of the edge that holds P (Count-1 for the closing edge).</summary>
			public int Index { get; set; }
			/// <summary>Distance from the given point to P, never negative.</summary>
			public double Distance { get; set; }
		}

		/// <summary>An edge of a polyline.</summary>
		public class Segment
		{
			public CadPoint P0 { get; set; } = new();
			public CadPoint P1 { get; set; } = new();
		}

		/// <summary>Index of the point of pts nearest to p; -1 when pts is empty.</summary>
		public static int GetNearIndex(IReadOnlyList<CadPoint> pts, CadPoint p)
		{
			int index = -1;
			double best = double.MaxValue;
			for (int i = 0; i < pts.Count; i++)
			{
				double d = (pts[i] - p).Hypot();
				if (d < best) { best = d; index = i; }
			}
			return index;
		}

		/// <summary>A new list of copies of the points.</summary>
		public static List<CadPoint> CopyPoints(IEnumerable<CadPoint> pts) => pts.Select(p => p.Copy()).ToList();

		/// <summary>
		/// Removes in place the entries that add nothing to the drawn polyline: a point equal to the one
		/// before it (and, when closed, last points equal to the first) and, unless duplicatesOnly, a
		/// vertex lying on the straight segment between its neighbours. The points themselves are not
		/// changed.
		/// </summary>
		public static void Degenerate(List<CadPoint> pts, bool isClosed, bool duplicatesOnly)
		{
			bool Straight(CadPoint a, CadPoint b, CadPoint c) => !duplicatesOnly && CadPointHelper.IsPointOnLine(a, c, b);
			var r = new List<CadPoint>(pts.Count);
			foreach (var q in pts)
			{
				if (r.Count > 0 && CadPoint.PointEQ(r[^1], q)) continue;
				while (r.Count >= 2 && Straight(r[^2], r[^1], q)) r.RemoveAt(r.Count - 1);
				r.Add(q);
			}
			if (isClosed)
			{
				bool changed = true;
				while (changed && r.Count > 2)
				{
					changed = false;
					if (CadPoint.PointEQ(r[^1], r[0]) || Straight(r[^2], r[^1], r[0])) { r.RemoveAt(r.Count - 1); changed = true; }
					else if (Straight(r[^1], r[0], r[1])) { r.RemoveAt(0); changed = true; }
				}
				if (r.Count == 2 && CadPoint.PointEQ(r[0], r[1])) r.RemoveAt(1);
			}
			pts.Clear();
			pts.AddRange(r);
		}

		/// <summary>
		/// The point of the polyline nearest to p, with its edge and distance; edges of no length are
		/// passed over. Null when the polyline has no edge of length.
		/// </summary>
		public static NearPoint? GetNearPointOnSegment(IReadOnlyList<CadPoint> pts, bool isClosed, CadPoint p)
		{
			NearPoint? best = null;
			EnumPoints(pts, isClosed, (a, b, i) =>
			{
				if (CadPoint.PointEQ(a, b)) return true;
				var q = LineHelper.GetNearPointOnLine(a, b, p);
				double d = (p - q).Hypot();
				if (best == null || d < best.Distance) best = new NearPoint { P = q, Index = i, Distance = d };
				return true;
			});
			return best;
		}

		/// <summary>
		/// Calls f with each edge (start, end, index of start), the closing edge last when isClosed;
		/// f returning false stops.
		/// </summary>
		public static void EnumPoints(IReadOnlyList<CadPoint> pts, bool isClosed, Func<CadPoint, CadPoint, int, bool> f)
		{
			int n = pts.Count;
			int edges = n < 2 ? 0 : isClosed ? n : n - 1;
			for (int i = 0; i < edges; i++)
			{
				if (!f(pts[i], pts[(i + 1) % n], i)) return;
			}
		}

		/// <summary>
		/// Cuts the polyline at its point nearest to p, into copies. An open polyline gives the
		/// pieces before and after the cut, leaving out a piece of no length (a cut at an end gives
		/// the whole); a closed one gives one open piece that starts and ends at the cut. Empty when
		/// the polyline has no edge of length.
		/// </summary>
		public static List<List<CadPoint>> SplitPolyline(IReadOnlyList<CadPoint> pts, bool isClosed, CadPoint p)
		{
			var result = new List<List<CadPoint>>();
			var near = GetNearPointOnSegment(pts, isClosed, p);
			if (near == null) return result;
			int n = pts.Count, i = near.Index, j = (i + 1) % n;
			var c = near.P;
			int vertex = CadPoint.PointEQ(c, pts[i]) ? i : CadPoint.PointEQ(c, pts[j]) ? j : -1;
			List<CadPoint> Run(int from, int count) => Enumerable.Range(from, count).Select(k => pts[k % n].Copy()).ToList();
			void AddPiece(List<CadPoint> piece)
			{
				if (piece.Skip(1).Any(q => !CadPoint.PointEQ(q, piece[0]))) result.Add(piece);
			}
			if (isClosed)
			{
				if (vertex >= 0) AddPiece(Run(vertex, n + 1));
				else AddPiece(Run(i + 1, n).Prepend(c.Copy()).Append(c.Copy()).ToList());
			}
			else if (vertex >= 0)
			{
				AddPiece(Run(0, vertex + 1));
				AddPiece(Run(vertex, n - vertex));
			}
			else
			{
				AddPiece(Run(0, i + 1).Append(c.Copy()).ToList());
				AddPiece(Run(i + 1, n - i - 1).Prepend(c.Copy()).ToList());
			}
			return result;
		}

		/// <summary>Sum of the edge lengths, the closing edge included when isClosed.</summary>
		public static double MeasureLengh(IReadOnlyList<CadPoint> pts, bool isClosed)
		{
			double len = 0;
			EnumPoints(pts, isClosed, (a, b, _) => { len += (b - a).Hypot(); return true; });
			return len;
		}

		/// <summary>The area enclosed by the polygon pts (closed implicitly), never negative.</summary>
		public static double MeasureArea(IReadOnlyList<CadPoint> pts) => Math.Abs(SignedArea(pts));

		/// <summary>Signed area, positive for a counter-clockwise polygon.</summary>
		private static double SignedArea(IReadOnlyList<CadPoint> pts)
		{
			double a = 0;
			EnumPoints(pts, true, (p0, p1, _) => { a += CadPoint.Cross(p0, p1); return true; });
			return a / 2;
		}

		/// <summary>
		/// Joins polygons (outlines and holes) into one closed outline whose even-odd fill is the
		/// even-odd fill of them all: each further polygon is spliced in through a bridge, walked
		/// there and back, between the nearest vertices. Polygons of fewer than three points are left
		/// out; null when none is left.
		/// </summary>
		public static List<CadPoint>? PolygonsToSinglePolygon(IEnumerable<IReadOnlyList<CadPoint>> polys)
		{
			List<CadPoint>? result = null;
			foreach (var poly in polys)
			{
				var ring = CopyPoints(poly);
				if (ring.Count > 1 && CadPoint.PointEQ(ring[0], ring[^1])) ring.RemoveAt(ring.Count - 1);
				if (ring.Count < 3) continue;
				if (result == null) { result = ring; continue; }
				int a = 0, b = 0;
				double best = double.MaxValue;
				for (int i = 0; i < result.Count; i++)
				{
					int k = GetNearIndex(ring, result[i]);
					double d = (ring[k] - result[i]).Hypot();
					if (d < best) { best = d; a = i; b = k; }
				}
				var splice = Enumerable.Range(b, ring.Count + 1).Select(k => ring[k % ring.Count].Copy()).ToList();
				splice.Add(result[a].Copy());
				result.InsertRange(a + 1, splice);
			}
			return result;
		}

		/// <summary>
		/// Triangulates a simple polygon by ear clipping: counter-clockwise triangles whose union is
		/// the polygon. Repeated and straight vertices are dropped; empty when nothing of area is left.
		/// </summary>
		public static List<CadPoint[]> ConvertPolygonToTriangle(IReadOnlyList<CadPoint> pts)
		{
			var v = CopyPoints(pts);
			Degenerate(v, true, false);
			var tris = new List<CadPoint[]>();
			if (v.Count < 3) return tris;
			if (SignedArea(v) < 0) v.Reverse();
			double Turn(int i) => CadPoint.Cross(v[i] - v[(i + v.Count - 1) % v.Count], v[(i + 1) % v.Count] - v[i]);
			bool IsEar(int i)
			{
				var a = v[(i + v.Count - 1) % v.Count];
				var b = v[i];
				var c = v[(i + 1) % v.Count];
				if (Turn(i) <= 0) return false;
				return !v.Any(q => !CadPoint.PointEQ(q, a) && !CadPoint.PointEQ(q, b) && !CadPoint.PointEQ(q, c)
					&& CadPoint.Cross(b - a, q - a) >= 0 && CadPoint.Cross(c - b, q - b) >= 0 && CadPoint.Cross(a - c, q - c) >= 0);
			}
			while (v.Count >= 3)
			{
				int ear = Enumerable.Range(0, v.Count).FirstOrDefault(IsEar, -1);
				// Without an ear (a self-crossing outline) any convex vertex is cut off; straight ones are dropped.
				if (ear < 0) ear = Enumerable.Range(0, v.Count).FirstOrDefault(i => Turn(i) > 0, -1);
				if (ear < 0) break;
				tris.Add(new[] { v[(ear + v.Count - 1) % v.Count], v[ear], v[(ear + 1) % v.Count] });
				v.RemoveAt(ear);
				Degenerate(v, true, false);
			}
			return tris;
		}

		/// <summary>
		/// Regroups triangles in pairs that share an edge into convex quadrilaterals (corners in
		/// counter-clockwise outline order); a triangle without such a partner stays a triangle.
		/// </summary>
		public static List<CadPoint[]> ConvertTriangleAndRectangle(List<CadPoint[]> triangles)
		{
			var tris = triangles.Select(t => SignedArea(t) < 0 ? Enumerable.Reverse(t).ToArray() : t).ToList();
			var used = new bool[tris.Count];
			var result = new List<CadPoint[]>();
			for (int i = 0; i < tris.Count; i++)
			{
				if (used[i]) continue;
				used[i] = true;
				CadPoint[]? quad = null;
				for (int j = i + 1; j < tris.Count && quad == null; j++)
				{
					if (used[j]) continue;
					quad = JoinTriangles(tris[i], tris[j]);
					if (quad != null) used[j] = true;
				}
				result.Add(quad ?? tris[i]);
			}
			return result;
		}

		/// <summary>The convex quadrilateral of two counter-clockwise triangles that share an edge; null otherwise.</summary>
		private static CadPoint[]? JoinTriangles(CadPoint[] s, CadPoint[] t)
		{
			for (int e = 0; e < 3; e++)
			{
				for (int f = 0; f < 3; f++)
				{
					// Edge e of s runs a->b; the same edge in t runs b->a.
					if (!CadPoint.PointEQ(s[e], t[(f + 1) % 3]) || !CadPoint.PointEQ(s[(e + 1) % 3], t[f])) continue;
					var q = new[] { s[e], t[(f + 2) % 3], s[(e + 1) % 3], s[(e + 2) % 3] };
					bool convex = Enumerable.Range(0, 4).All(k => CadPoint.Cross(q[(k + 1) % 4] - q[k], q[(k + 2) % 4] - q[(k + 1) % 4]) >= 0);
					return convex ? q : null;
				}
			}
			return null;
		}

		/// <summary>The first edge of length, running forward (the closing edge is not considered); null when none.</summary>
		public static Segment? GetFirstValidSegment(IReadOnlyList<CadPoint> pts)
		{
			for (int i = 0; i + 1 < pts.Count; i++)
			{
				if (!CadPoint.PointEQ(pts[i], pts[i + 1])) return new Segment { P0 = pts[i].Copy(), P1 = pts[i + 1].Copy() };
			}
			return null;
		}

		/// <summary>The last edge of length, running forward (the closing edge is not considered); null when none.</summary>
		public static Segment? GetLastValidSegment(IReadOnlyList<CadPoint> pts)
		{
			for (int i = pts.Count - 1; i > 0; i--)
			{
				if (!CadPoint.PointEQ(pts[i - 1], pts[i])) return new Segment { P0 = pts[i - 1].Copy(), P1 = pts[i].Copy() };
			}
			return null;
		}

		/// <summary>
		/// Joins lines whose ends meet within eps into chains (a piece may be reversed to fit), as
		/// copies. A chain that comes back to its start within eps is a closed outline and loses its
		/// repeated last point; the others are returned open.
		/// </summary>
		public static List<List<CadPoint>> GetConnectedLines(IEnumerable<IReadOnlyList<CadPoint>> lines, double eps)
		{
			var pool = lines.Where(l => l.Count > 0).Select(CopyPoints).ToList();
			var result = new List<List<CadPoint>>();
			bool Meet(CadPoint a, CadPoint b) => CadPoint.PointEQ(a, b, eps);
			bool IsLoop(List<CadPoint> c) => c.Count > 2 && Meet(c[0], c[^1]);
			while (pool.Count > 0)
			{
				var chain = pool[0];
				pool.RemoveAt(0);
				while (!IsLoop(chain))
				{
					int k = pool.FindIndex(l => Meet(chain[^1], l[0]) || Meet(chain[^1], l[^1]));
					if (k >= 0)
					{
						var l = pool[k];
						if (!Meet(chain[^1], l[0])) l.Reverse();
						chain.AddRange(l.Skip(1));
					}
					else
					{
						k = pool.FindIndex(l => Meet(chain[0], l[0]) || Meet(chain[0], l[^1]));
						if (k < 0) break;
						var l = pool[k];
						if (!Meet(chain[0], l[^1])) l.Reverse();
						chain.InsertRange(0, l.Take(l.Count - 1));
					}
					pool.RemoveAt(k);
				}
				if (IsLoop(chain)) chain.RemoveAt(chain.Count - 1);
				result.Add(chain);
			}
			return result;
		}

		/// <summary>
		/// The n vertices (n ≥ 3, else empty), counter-clockwise, of a regular polygon. mode "vertex":
		/// p0 is the centre, size the distance to a vertex and angle (radians) the direction of the
		/// first vertex; "side": p0 is the centre, size the distance to a side and angle the direction
		/// of the middle of the first side; "bottom": p0 is the first vertex, size the side length and
		/// angle the direction of the first side, the polygon lying on its left. Other modes act as "vertex".
		/// </summary>
		public static List<CadPoint> CreatePolygon(int n, CadPoint p0, double size, double angle, string mode)
		{
			var pts = new List<CadPoint>();
			if (n < 3) return pts;
			double step = 2 * Math.PI / n;
			if (mode == "bottom")
			{
				var p = p0.Copy();
				for (int k = 0; k < n; k++)
				{
					pts.Add(p);
					p = p + CadPoint.Pole(size, angle + step * k);
				}
				return pts;
			}
			double r = mode == "side" ? size / Math.Cos(step / 2) : size;
			double a0 = mode == "side" ? angle - step / 2 : angle;
			for (int k = 0; k < n; k++)
			{
				pts.Add(p0 + CadPoint.Pole(r, a0 + step * k));
			}
			return pts;
		}
	}
}
