using CadMath2D.Curves;
using CadMath2D.Parameters;
using CadMath2D.Path;

namespace CadMath2D
{
	/// <summary>
	/// Offsets (parallel copies) at a signed distance d in paper units: a positive d moves to the
	/// right of the drawing direction, a negative one to the left. Straight edges meet at the crossing
	/// of their offsets (mitred corners); where a curve is involved, an outer corner is rounded with
	/// an arc of radius |d| about the corner and an inner one is bridged straight. Curves stay cubic
	/// Béziers.
	/// </summary>
	public static class OffsetHelper
	{
		/// <summary>How many times OffsetBezier3 may halve a curve to meet its tolerance.</summary>
		private const int MaxSplitDepth = 8;

		/// <summary>The line p0-p1 moved by d across itself.</summary>
		public static LineParameter OffsetLine(CadPoint p0, CadPoint p1, double d)
		{
			var n = RightNormal(p1 - p0) * d;
			return new LineParameter(p0 + n, p1 + n);
		}

		/// <summary>
		/// The offset polyline, one point per vertex (repeated points dropped; two where the polyline
		/// turns straight back). With reduceEndPoint, edges that the offset turns round (edges too short
		/// for the distance) are removed and their neighbours meet instead, an end edge taking its end
		/// vertex with it.
		/// </summary>
		public static List<CadPoint> OffsetPolyline(IReadOnlyList<CadPoint> pts, bool isClosed, double d, bool reduceEndPoint)
		{
			var src = PolylineHelper.CopyPoints(pts);
			PolylineHelper.Degenerate(src, isClosed, true);
			if (src.Count < 2) return src;
			bool closed = isClosed && src.Count > 2;
			var edges = Enumerable.Range(0, closed ? src.Count : src.Count - 1)
				.Select(i => new[] { src[i], src[(i + 1) % src.Count] }).ToList();
			while (true)
			{
				var offs = edges.Select(e => { var l = OffsetLine(e[0], e[1], d); return new[] { l.P0, l.P1 }; }).ToList();
				// joints[i] holds the points where edge i starts (the corner with edge i − 1).
				var joints = Enumerable.Range(0, edges.Count)
					.Select(i => i > 0 || closed ? Miter(offs[(i + edges.Count - 1) % edges.Count], offs[i]) : new List<CadPoint> { offs[0][0] })
					.ToList();
				var endPoint = closed ? joints[0] : new List<CadPoint> { offs[^1][1] };
				int reversed = -1;
				for (int i = 0; reduceEndPoint && reversed < 0 && edges.Count > (closed ? 3 : 1) && i < edges.Count; i++)
				{
					var to = i + 1 < edges.Count ? joints[i + 1][0] : endPoint[0];
					if (CadPoint.Dot(to - joints[i][^1], edges[i][1] - edges[i][0]) < 0) reversed = i;
				}
				if (reversed < 0) return joints.SelectMany(j => j).Concat(closed ? Enumerable.Empty<CadPoint>() : endPoint).ToList();
				edges.RemoveAt(reversed);
			}
		}

		/// <summary>
		/// The offset of a Bézier chain (3n+1 points) as a Bézier chain, each curve halved until its
		/// offset lies within tolerance (paper units) of the true offset. A chain that ends where it
		/// starts is taken as closed.
		/// </summary>
		public static List<CadPoint> OffsetBezier3(IReadOnlyList<CadPoint> pts, double d, double tolerance)
			=> OffsetBezierChain(pts, d, Math.Max(tolerance, 0));

		/// <summary>The offset of a Bézier chain with one offset curve per curve (handles scaled by the curvature at the ends).</summary>
		public static List<CadPoint> OffsetBezier3Simple(IReadOnlyList<CadPoint> pts, double d)
			=> OffsetBezierChain(pts, d, double.PositiveInfinity);

		/// <summary>
		/// The offset of each sub-path of a path, element by element: lines stay lines, curves are offset as
		/// in OffsetBezier3 with the tolerance. Empty when the path has nothing to offset.
		/// </summary>
		public static List<IPathElement> OffsetPath(IReadOnlyList<IPathElement> path, double d, double tolerance)
		{
			var walker = new PathOffsetter(d, Math.Max(tolerance, 0));
			PathHelper.WalkPath(path, walker);
			return walker.Result;
		}

		/// <summary>Gathers the pieces of each sub-path and appends its offset when the sub-path ends.</summary>
		private class PathOffsetter : PathHelper.IPathWalker
		{
			private readonly double mD, mTolerance;
			private readonly List<CadPoint[]> mPieces = new();
			public List<IPathElement> Result { get; } = new();

			public PathOffsetter(double d, double tolerance) { mD = d; mTolerance = tolerance; }

			private bool Add(params CadPoint[] piece)
			{
				if (!piece.All(q => CadPoint.PointEQ(q, piece[0]))) mPieces.Add(piece);
				return true;
			}

			public bool OnInitialize() => true;
			public bool OnStart(CadPoint p) => true;
			public bool OnLine(CadPoint current, CadPoint next) => Add(current, next);
			public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3) => Add(current, p1, p2, p3);

			public bool OnEnd(CadPoint current, CadPoint start, bool isClosed)
			{
				if (isClosed) Add(current, start);
				if (mPieces.Count > 0) EmitPath(Result, OffsetPieces(mPieces, isClosed, mD, mTolerance), isClosed);
				mPieces.Clear();
				return true;
			}
		}

		private static List<CadPoint> OffsetBezierChain(IReadOnlyList<CadPoint> pts, double d, double tolerance)
		{
			var pieces = new List<CadPoint[]>();
			Beziers.EnumBezier3Points(pts, (p0, p1, p2, p3, _) =>
			{
				if (!(CadPoint.PointEQ(p0, p1) && CadPoint.PointEQ(p0, p2) && CadPoint.PointEQ(p0, p3))) pieces.Add(new[] { p0, p1, p2, p3 });
				return true;
			});
			var result = new List<CadPoint>();
			if (pieces.Count == 0) return result;
			bool closed = CadPoint.PointEQ(pieces[0][0], pieces[^1][3]);
			var offs = OffsetPieces(pieces, closed, d, tolerance);
			result.Add(offs[0][0]);
			foreach (var c in offs)
			{
				// A straight bridge becomes a curve with its handles a third of the way along.
				result.AddRange(c.Length == 2 ? new[] { c[0] + (c[1] - c[0]) / 3, c[0] + (c[1] - c[0]) * (2.0 / 3), c[1] } : c[1..]);
			}
			return result;
		}

		/// <summary>Appends the offset pieces of one sub-path as path elements; a closed one leaves its closing line to the EndPathElement.</summary>
		private static void EmitPath(List<IPathElement> result, List<CadPoint[]> offs, bool closed)
		{
			if (closed && offs.Count > 1 && offs[^1].Length == 2 && CadPoint.PointEQ(offs[^1][1], offs[0][0])) offs.RemoveAt(offs.Count - 1);
			result.Add(new StartPathElement(offs[0][0].Copy()));
			foreach (var c in offs)
			{
				if (c.Length == 2)
				{
					if (result[^1] is not LinePathElement line) result.Add(line = new LinePathElement());
					line.Points.Add(c[1].Copy());
				}
				else
				{
					if (result[^1] is not BezierPathElement bezier) result.Add(bezier = new BezierPathElement());
					bezier.Points.AddRange(c[1..].Select(q => q.Copy()));
				}
			}
			result.Add(new EndPathElement(closed));
		}

		/// <summary>
		/// Offsets a run of pieces, each a straight edge (2 points) or a cubic curve (4 points), joining
		/// the offset pieces at the corners (and at the start when closed).
		/// </summary>
		private static List<CadPoint[]> OffsetPieces(List<CadPoint[]> pieces, bool closed, double d, double tolerance)
		{
			var outs = pieces.Select(c =>
			{
				if (c.Length == 2) { var l = OffsetLine(c[0], c[1], d); return new List<CadPoint[]> { new[] { l.P0, l.P1 } }; }
				var list = new List<CadPoint[]>();
				OffsetCubic(c, d, tolerance, 0, list);
				return list;
			}).ToList();
			var result = new List<CadPoint[]>(outs[0]);
			for (int i = 1; i < pieces.Count; i++)
			{
				result.AddRange(Join(pieces[i - 1], result[^1], pieces[i], outs[i][0], d));
				result.AddRange(outs[i]);
			}
			if (closed) result.AddRange(Join(pieces[^1], result[^1], pieces[0], result[0], d));
			return result;
		}

		/// <summary>
		/// Joins the offset piece a (of the source piece pa) to b (of pb) at their common corner: shared
		/// end, crossing of two straight offsets (a and b are moved onto it), or returned bridging pieces.
		/// </summary>
		private static List<CadPoint[]> Join(CadPoint[] pa, CadPoint[] a, CadPoint[] pb, CadPoint[] b, double d)
		{
			var none = new List<CadPoint[]>();
			CadPoint ea = a[^1], sb = b[0];
			if (CadPoint.PointEQ(ea, sb)) { sb.Set(ea); return none; }
			if (a.Length == 2 && b.Length == 2)
			{
				var m = Miter(a, b);
				if (m.Count == 1) { ea.Set(m[0]); sb.Set(m[0]); return none; }
				return new List<CadPoint[]> { new[] { ea.Copy(), sb.Copy() } };
			}
			var te = EndTangent(pa);
			var ts = StartTangent(pb);
			double turn = Math.Atan2(CadPoint.Cross(te, ts), CadPoint.Dot(te, ts));
			if (turn * d <= 0) return new List<CadPoint[]> { new[] { ea.Copy(), sb.Copy() } };
			var v = pa[^1];
			var arc = CurveConverter.ArcToBezier3(v, Math.Abs(d), 1, 0, (ea - v).GetAngle360(), turn.RadToDeg());
			if (arc.Length < 4) return new List<CadPoint[]> { new[] { ea.Copy(), sb.Copy() } };
			arc[0] = ea.Copy();
			arc[^1] = sb.Copy();
			return Enumerable.Range(0, arc.Length / 3).Select(i => arc[(i * 3)..(i * 3 + 4)]).ToList();
		}

		/// <summary>
		/// The corner of two straight offsets a and b: the crossing of their lines, or, when they are
		/// parallel, the shared point or both ends (a straight turn back).
		/// </summary>
		private static List<CadPoint> Miter(CadPoint[] a, CadPoint[] b)
		{
			var cp = CrossPointHelper.GetCrossPoint(a[0], a[1], b[0], b[1]);
			if (cp.Flag == CrossPointHelper.CrossPointFlag.Cross) return new List<CadPoint> { cp.P };
			if (CadPoint.PointEQ(a[1], b[0])) return new List<CadPoint> { a[1].Copy() };
			return new List<CadPoint> { a[1].Copy(), b[0].Copy() };
		}

		/// <summary>
		/// Offsets one cubic: the ends move along their normals and the handles are scaled by 1 + d·κ at
		/// their ends (κ the signed curvature), halving the curve while the offset strays further than
		/// tolerance from the true one.
		/// </summary>
		private static void OffsetCubic(CadPoint[] c, double d, double tolerance, int depth, List<CadPoint[]> result)
		{
			var t0 = StartTangent(c);
			var t3 = EndTangent(c);
			var q0 = c[0] + RightNormal(t0) * d;
			var q3 = c[3] + RightNormal(t3) * d;
			var o = new[] { q0, q0 + (c[1] - c[0]) * HandleScale(c[1] - c[0], c[2] - c[1], d), q3 + (c[2] - c[3]) * HandleScale(c[2] - c[3], c[1] - c[2], -d), q3 };
			if (depth < MaxSplitDepth && !double.IsPositiveInfinity(tolerance) && OffsetError(c, o, d) > tolerance)
			{
				var s = BezierHelper.SplitBezier3(c[0], c[1], c[2], c[3], 0.5);
				OffsetCubic(s[..4], d, tolerance, depth + 1, result);
				OffsetCubic(s[3..], d, tolerance, depth + 1, result);
				return;
			}
			result.Add(o);
		}

		/// <summary>
		/// 1 + d·κ (clamped at 0), κ being the signed curvature at the end of a cubic that leaves along
		/// the handle h and then the control leg m; 1 for a handle of no length. The far end of a curve is
		/// taken with the curve reversed, which also turns d round.
		/// </summary>
		private static double HandleScale(CadPoint h, CadPoint m, double d)
		{
			double len = h.Hypot();
			if (len.FloatEQ(0)) return 1;
			double k = 2.0 / 3.0 * CadPoint.Cross(h, m) / (len * len * len);
			return Math.Max(0, 1 + d * k);
		}

		/// <summary>The largest gap, at a few parameters, between the offset curve o and the true offset of c.</summary>
		private static double OffsetError(CadPoint[] c, CadPoint[] o, double d)
		{
			double err = 0;
			foreach (double t in new[] { 0.25, 0.5, 0.75 })
			{
				double s = 1 - t;
				var dv = (c[1] - c[0]) * (s * s) + (c[2] - c[1]) * (2 * s * t) + (c[3] - c[2]) * (t * t);
				if (dv.IsZero()) continue;
				var exact = Beziers.GetBezier3Point(c[0], c[1], c[2], c[3], t) + RightNormal(dv) * d;
				err = Math.Max(err, (Beziers.GetBezier3Point(o[0], o[1], o[2], o[3], t) - exact).Hypot());
			}
			return err;
		}

		/// <summary>The direction in which a piece leaves its first point (the first control point apart from it).</summary>
		private static CadPoint StartTangent(CadPoint[] c)
			=> Enumerable.Range(1, c.Length - 1).Select(i => c[i] - c[0]).FirstOrDefault(v => !v.IsZero()) ?? new CadPoint(1, 0);

		/// <summary>The direction in which a piece reaches its last point.</summary>
		private static CadPoint EndTangent(CadPoint[] c)
			=> Enumerable.Range(2, c.Length - 1).Select(i => c[^1] - c[^i]).FirstOrDefault(v => !v.IsZero()) ?? new CadPoint(1, 0);

		/// <summary>The unit normal on the right of v.</summary>
		private static CadPoint RightNormal(CadPoint v)
		{
			var n = v.UnitPoint();
			n.RotateM90();
			return n;
		}
	}
}
