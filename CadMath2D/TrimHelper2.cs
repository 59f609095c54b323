using CadMath2D.Curves;
using CadMath2D.Parameters;

namespace CadMath2D
{
	/// <summary>
	/// Trimming by crossings: a figure is cut at the points where it crosses other shapes, and the
	/// piece that holds the hit point is told apart from the rest. The callback receives the figure
	/// (a segment, a curve, the arc or the ellipse) and returns its crossing points.
	/// </summary>
	public static class TrimHelper2
	{
		/// <summary>The piece that holds the hit point and the pieces left around it.</summary>
		public class SplitResult
		{
			/// <summary>The piece between the crossings on both sides of the hit point; null when the hit point is not on the figure.</summary>
			public IFigureParameter? Select { get; set; }
			/// <summary>The rest of the figure, each continuous stretch as one piece; empty when Select is the whole figure.</summary>
			public List<IFigureParameter> RemainList { get; } = new();
		}

		/// <summary>
		/// How far (paper units) a hit point may lie from the figure and still count as on it when
		/// exactly is set, and how far a crossing point may lie from it.
		/// </summary>
		private const double OnCurveTolerance = 1e-2;

		/// <summary>
		/// Splits a line at its crossings (f gets the line's ends). Select is the stretch around the hit
		/// point (its nearest point on the line; with exactly, null unless the hit point lies on the line).
		/// </summary>
		public static SplitResult SplitLine(LineParameter l, CadPoint hit, bool exactly, Func<CadPoint, CadPoint, List<CadPoint>> f)
		{
			var curve = new PolyCurve(new[] { l.P0, l.P1 }, false, true);
			return Split(curve, CutsOf(curve, 0, f(l.P0, l.P1)), hit, exactly, new LineParameter(l.P0.Copy(), l.P1.Copy()));
		}

		/// <summary>
		/// Splits an elliptic arc at its crossings (f gets the arc). Pieces are OvalArcParameter running
		/// the same way as the arc.
		/// </summary>
		public static SplitResult SplitArc(OvalArcParameter a, CadPoint hit, bool exactly, Func<OvalArcParameter, List<CadPoint>> f)
		{
			var curve = new EllipseCurve(a.P0, a.Radius, a.Flatness, a.Angle, a.StartAngle, a.SweepAngle, false);
			var whole = new OvalArcParameter(a.P0.Copy(), a.Radius, a.Flatness, a.Angle, a.StartAngle, a.SweepAngle);
			return Split(curve, CutsOf(curve, 0, f(a)), hit, exactly, whole);
		}

		/// <summary>
		/// Splits an ellipse at its crossings (f gets the ellipse). With no crossing Select is the whole
		/// ellipse (an OvalParameter); otherwise the pieces are counter-clockwise OvalArcParameter, the
		/// rest being one arc.
		/// </summary>
		public static SplitResult SplitCircle(OvalParameter a, CadPoint hit, bool exactly, Func<OvalParameter, List<CadPoint>> f)
		{
			var curve = new EllipseCurve(a.P0, a.Radius, a.Flatness, a.Angle, 0, 360, true);
			return Split(curve, CutsOf(curve, 0, f(a)), hit, exactly, new OvalParameter(a.P0.Copy(), a.Radius, a.Flatness, a.Angle));
		}

		/// <summary>
		/// Splits a polyline at the crossings of its edges (f gets each edge, the closing one too). The
		/// pieces are open PolylineParameter that keep the vertices between their ends; a closed
		/// polyline without crossings is selected whole.
		/// </summary>
		public static SplitResult SplitPolyline(PolylineParameter a, CadPoint hit, bool exactly, Func<CadPoint, CadPoint, List<CadPoint>> f)
		{
			var curve = new PolyCurve(a.Points, a.IsClosed, false);
			var cuts = Enumerable.Range(0, curve.Count).SelectMany(k => CutsOf(curve, k, f(curve.Vertex(k), curve.Vertex(k + 1))));
			return Split(curve, cuts, hit, exactly, new PolylineParameter(PolylineHelper.CopyPoints(a.Points), a.IsClosed));
		}

		/// <summary>Splits a Bézier chain at the crossings of its curves (f gets each curve); the pieces are Bézier chains.</summary>
		public static SplitResult SplitBezier(BezierParameter a, CadPoint hit, bool exactly, Func<CadPoint, CadPoint, CadPoint, CadPoint, List<CadPoint>> f)
		{
			var curve = new BezierCurve(a.Points);
			var cuts = Enumerable.Range(0, curve.Count).SelectMany(k =>
			{
				var c = curve.Segment(k);
				return CutsOf(curve, k, f(c[0], c[1], c[2], c[3]));
			});
			return Split(curve, cuts, hit, exactly, new BezierParameter(PolylineHelper.CopyPoints(a.Points)));
		}

		/// <summary>The parameters of the crossing points that lie on segment k of the curve.</summary>
		private static IEnumerable<double> CutsOf(CutCurve curve, int k, IEnumerable<CadPoint> crossings)
			=> crossings.Select(q => (q, s: curve.Locate(q, k)))
				.Where(x => (curve.PointAt(x.s) - x.q).Hypot() <= OnCurveTolerance)
				.Select(x => x.s)
				.ToList();

		private static SplitResult Split(CutCurve curve, IEnumerable<double> cuts, CadPoint hit, bool exactly, IFigureParameter whole)
		{
			var result = new SplitResult();
			if (curve.Length <= 0)
			{
				result.Select = whole;
				return result;
			}
			double s = curve.Nearest(hit);
			if (exactly && (curve.PointAt(s) - hit).Hypot() > OnCurveTolerance)
			{
				result.RemainList.Add(whole);
				return result;
			}
			var cs = curve.SortCuts(cuts);
			if (curve.IsLoop && cs.Count == 0)
			{
				result.Select = whole;
				return result;
			}
			var iv = curve.Intervals(cs);
			if (curve.IsLoop && s < iv[0].A) s += curve.Length;
			int i = iv.FindIndex(x => s < x.B);
			if (i < 0) i = iv.Count - 1;
			var (a, b) = iv[i];
			result.Select = curve.Piece(a, b);
			if (curve.IsLoop)
			{
				if (iv.Count > 1) result.RemainList.Add(curve.Piece(b, a + curve.Length));
			}
			else
			{
				if (i > 0) result.RemainList.Add(curve.Piece(0, a));
				if (i < iv.Count - 1) result.RemainList.Add(curve.Piece(b, curve.Length));
			}
			return result;
		}
	}

	/// <summary>
	/// A curve walked by a parameter s from 0 to Length, to be cut into pieces: a line or polyline
	/// (s = edge index + t), a Bézier chain (curve index + t) or an elliptic arc (degrees from the start
	/// along the sweep). On a loop (closed polyline, whole ellipse) s runs on past Length round again.
	/// </summary>
	internal abstract class CutCurve
	{
		public abstract double Length { get; }
		public abstract bool IsLoop { get; }
		/// <summary>Number of segments (edges or curves; 1 for an arc).</summary>
		public abstract int Count { get; }
		public abstract CadPoint PointAt(double s);
		/// <summary>The parameter of the point of segment k nearest to p.</summary>
		public abstract double Locate(CadPoint p, int k);
		/// <summary>The parameters where the curve crosses the segment q0-q1.</summary>
		public abstract IEnumerable<double> CrossSegment(CadPoint q0, CadPoint q1);
		/// <summary>The piece from s0 to s1 (s1 > s0), as a parameter object of the curve's kind.</summary>
		public abstract IFigureParameter Piece(double s0, double s1);

		/// <summary>The parameter of the point of the curve nearest to p.</summary>
		public virtual double Nearest(CadPoint p)
			=> Enumerable.Range(0, Count).Select(k => Locate(p, k)).MinBy(s => (PointAt(s) - p).Hypot());

		/// <summary>True when the curve between a and b is no more than a point.</summary>
		private bool Negligible(double a, double b)
			=> CadPoint.PointEQ(PointAt(a), PointAt(b)) && CadPoint.PointEQ(PointAt((a + b) / 2), PointAt(a));

		/// <summary>
		/// The cuts sorted, without repeats, and, on an open curve, without those at its ends; on a loop
		/// wrapped into [0, Length).
		/// </summary>
		public List<double> SortCuts(IEnumerable<double> cuts)
		{
			var list = new List<double>();
			foreach (double c0 in cuts.OrderBy(c => c))
			{
				double c = c0;
				if (IsLoop)
				{
					c = ((c % Length) + Length) % Length;
					if (Negligible(c, Length)) c = 0;
				}
				else if (c <= 0 || c >= Length || Negligible(0, c) || Negligible(c, Length)) continue;
				list.Add(c);
			}
			list.Sort();
			var r = new List<double>();
			foreach (double c in list)
			{
				if (r.Count == 0 || !Negligible(r[^1], c)) r.Add(c);
			}
			if (IsLoop && r.Count > 1 && Negligible(r[^1], r[0] + Length)) r.RemoveAt(r.Count - 1);
			return r;
		}

		/// <summary>
		/// The stretches between sorted cuts: from 0 to Length on an open curve; on a loop from each cut
		/// to the next, the last one running past Length to the first cut (the whole loop without cuts).
		/// </summary>
		public List<(double A, double B)> Intervals(List<double> cuts)
		{
			var iv = new List<(double, double)>();
			if (IsLoop)
			{
				if (cuts.Count == 0) return new() { (0, Length) };
				for (int i = 0; i < cuts.Count; i++) iv.Add((cuts[i], i + 1 < cuts.Count ? cuts[i + 1] : cuts[0] + Length));
				return iv;
			}
			double a = 0;
			foreach (double c in cuts.Append(Length))
			{
				iv.Add((a, c));
				a = c;
			}
			return iv;
		}
	}

	/// <summary>A polyline (or a line) as a CutCurve; pieces are PolylineParameter, or LineParameter for a line.</summary>
	internal class PolyCurve : CutCurve
	{
		private readonly IReadOnlyList<CadPoint> mPts;
		private readonly bool mClosed;
		private readonly bool mLine;

		public PolyCurve(IReadOnlyList<CadPoint> pts, bool closed, bool line)
		{
			mPts = pts;
			mClosed = closed && pts.Count > 2;
			mLine = line;
		}

		public override int Count => mPts.Count < 2 ? 0 : mClosed ? mPts.Count : mPts.Count - 1;
		public override double Length => Count;
		public override bool IsLoop => mClosed;
		public CadPoint Vertex(int i) => mPts[i % mPts.Count];

		public override CadPoint PointAt(double s)
		{
			if (mClosed) s = ((s % Length) + Length) % Length;
			int k = Math.Clamp((int)Math.Floor(s), 0, Count - 1);
			var a = Vertex(k);
			return a + (Vertex(k + 1) - a) * (s - k);
		}

		public override double Locate(CadPoint p, int k)
		{
			var a = Vertex(k);
			var d = Vertex(k + 1) - a;
			double len2 = CadPoint.Dot(d, d);
			return k + (len2 > 0 ? Math.Clamp(CadPoint.Dot(p - a, d) / len2, 0, 1) : 0);
		}

		public override IEnumerable<double> CrossSegment(CadPoint q0, CadPoint q1)
		{
			for (int k = 0; k < Count; k++)
			{
				var a = Vertex(k);
				var d = Vertex(k + 1) - a;
				var e = q1 - q0;
				double den = CadPoint.Cross(d, e);
				if (Math.Abs(den) <= 1e-12 * d.Hypot() * e.Hypot()) continue;
				double t = CadPoint.Cross(q0 - a, e) / den, u = CadPoint.Cross(q0 - a, d) / den;
				if (t >= 0 && t <= 1 && u >= 0 && u <= 1) yield return k + t;
			}
		}

		public override IFigureParameter Piece(double s0, double s1)
		{
			var pts = new List<CadPoint> { PointAt(s0) };
			for (int i = (int)Math.Floor(s0) + 1; i < s1; i++) pts.Add(Vertex(i).Copy());
			pts.Add(PointAt(s1));
			if (mLine) return new LineParameter(pts[0], pts[^1]);
			PolylineHelper.Degenerate(pts, false, true);
			return new PolylineParameter(pts, false);
		}
	}

	/// <summary>A Bézier chain (3n+1 points) as a CutCurve; pieces are BezierParameter.</summary>
	internal class BezierCurve : CutCurve
	{
		private readonly IReadOnlyList<CadPoint> mPts;

		public BezierCurve(IReadOnlyList<CadPoint> pts) { mPts = pts; }

		public override int Count => Math.Max(0, (mPts.Count - 1) / 3);
		public override double Length => Count;
		public override bool IsLoop => false;
		public CadPoint[] Segment(int k) => new[] { mPts[k * 3], mPts[k * 3 + 1], mPts[k * 3 + 2], mPts[k * 3 + 3] };

		private (CadPoint[] c, double t) Split(double s)
		{
			int k = Math.Clamp((int)Math.Floor(s), 0, Count - 1);
			return (Segment(k), s - k);
		}

		public override CadPoint PointAt(double s)
		{
			var (c, t) = Split(s);
			return Beziers.GetBezier3Point(c[0], c[1], c[2], c[3], t);
		}

		public override double Locate(CadPoint p, int k)
		{
			var c = Segment(k);
			return k + BezierHelper.GetNearBezier3ParametricValue(c[0], c[1], c[2], c[3], p);
		}

		public override IEnumerable<double> CrossSegment(CadPoint q0, CadPoint q1)
		{
			var e = q1 - q0;
			double len2 = CadPoint.Dot(e, e);
			if (len2 == 0) yield break;
			var n = e.Rotate90Point();
			for (int k = 0; k < Count; k++)
			{
				var c = Segment(k);
				// The signed distances of the control points from the line make a cubic in t.
				var v = c.Select(p => CadPoint.Dot(p - q0, n)).ToArray();
				foreach (double t in CubicRoots(v[0], v[1], v[2], v[3]))
				{
					double u = CadPoint.Dot(Beziers.GetBezier3Point(c[0], c[1], c[2], c[3], t) - q0, e) / len2;
					if (u >= -1e-9 && u <= 1 + 1e-9) yield return k + t;
				}
			}
		}

		/// <summary>The roots in [0, 1] of the cubic Bézier function with values v0..v3, found on its monotone stretches.</summary>
		private static IEnumerable<double> CubicRoots(double v0, double v1, double v2, double v3)
		{
			double F(double t)
			{
				double s = 1 - t;
				return s * s * s * v0 + 3 * s * s * t * v1 + 3 * s * t * t * v2 + t * t * t * v3;
			}
			// The derivative over 3 is a·t² + b·t + c; its roots bound the monotone stretches.
			double a = -v0 + 3 * v1 - 3 * v2 + v3, b = 2 * (v0 - 2 * v1 + v2), cc = v1 - v0;
			var ends = new List<double> { 0, 1 };
			if (Math.Abs(a) > 1e-12)
			{
				double disc = b * b - 4 * a * cc;
				if (disc > 0) ends.AddRange(new[] { (-b + Math.Sqrt(disc)) / (2 * a), (-b - Math.Sqrt(disc)) / (2 * a) });
			}
			else if (Math.Abs(b) > 1e-12) ends.Add(-cc / b);
			var ts = ends.Where(t => t >= 0 && t <= 1).OrderBy(t => t).ToList();
			var roots = new List<double>();
			for (int i = 0; i + 1 < ts.Count; i++)
			{
				double lo = ts[i], hi = ts[i + 1], flo = F(lo), fhi = F(hi);
				if (flo == 0) { roots.Add(lo); continue; }
				if (i + 2 == ts.Count && fhi == 0) { roots.Add(hi); continue; }
				if (Math.Sign(flo) == Math.Sign(fhi)) continue;
				for (int j = 0; j < 60; j++)
				{
					double m = (lo + hi) / 2;
					if (Math.Sign(F(m)) == Math.Sign(flo)) lo = m; else hi = m;
				}
				roots.Add((lo + hi) / 2);
			}
			return roots;
		}

		public override IFigureParameter Piece(double s0, double s1)
		{
			var pts = new List<CadPoint>();
			for (int k = Math.Clamp((int)Math.Floor(s0), 0, Count - 1); k < s1 && k < Count; k++)
			{
				double t0 = Math.Max(s0 - k, 0), t1 = Math.Min(s1 - k, 1);
				if (t1 <= t0) continue;
				var c = Segment(k);
				if (t1 < 1) c = BezierHelper.SplitBezier3(c[0], c[1], c[2], c[3], t1)[..4];
				if (t0 > 0) c = BezierHelper.SplitBezier3(c[0], c[1], c[2], c[3], t0 / t1)[3..];
				pts.AddRange((pts.Count == 0 ? c : c[1..]).Select(p => p.Copy()));
			}
			return new BezierParameter(pts);
		}
	}

	/// <summary>
	/// An arc of the ellipse (c, r, flatness, angle) as a CutCurve, s being degrees from the start
	/// along the sweep; pieces are OvalArcParameter running the same way. A loop is the whole ellipse.
	/// </summary>
	internal class EllipseCurve : CutCurve
	{
		private readonly CadPoint mC;
		private readonly double mR, mFlat, mAngle, mStart, mSweep;
		private readonly bool mLoop;

		public EllipseCurve(CadPoint c, double r, double flatness, double angle, double start, double sweep, bool loop)
		{
			mC = c; mR = r; mFlat = flatness; mAngle = angle; mStart = start; mLoop = loop;
			mSweep = loop ? 360 : Math.Clamp(sweep, -360, 360);
		}

		private double Dir => mSweep < 0 ? -1 : 1;
		public override double Length => Math.Abs(mSweep);
		public override bool IsLoop => mLoop;
		public override int Count => 1;

		public override CadPoint PointAt(double s)
			=> CircleHelper.TranslatePoint(mC, mFlat, mAngle, CadPoint.Pole(mR, (mStart + Dir * s).DegToRad()), true);

		/// <summary>The parameter of the ellipse point at the same parameter angle as the frame point q, in [0, 360).</summary>
		private double ParamOfFrame(CadPoint q) => CadMath.NormalizeAngle360((q.GetAngle360() - mStart) * Dir);

		public override double Locate(CadPoint p, int k)
		{
			double s = ParamOfFrame(CircleHelper.TranslatePoint(mC, mFlat, mAngle, p, false));
			if (mLoop || s <= Length) return s;
			return (PointAt(0) - p).Hypot() <= (PointAt(Length) - p).Hypot() ? 0 : Length;
		}

		public override IEnumerable<double> CrossSegment(CadPoint q0, CadPoint q1)
		{
			// In the ellipse's own frame the ellipse is a circle of radius r about the origin.
			var a = CircleHelper.TranslatePoint(mC, mFlat, mAngle, q0, false);
			var d = CircleHelper.TranslatePoint(mC, mFlat, mAngle, q1, false) - a;
			double qa = CadPoint.Dot(d, d), qb = 2 * CadPoint.Dot(a, d), qc = CadPoint.Dot(a, a) - mR * mR;
			double disc = qb * qb - 4 * qa * qc;
			if (qa == 0 || disc < 0) yield break;
			foreach (double u in new[] { (-qb - Math.Sqrt(disc)) / (2 * qa), (-qb + Math.Sqrt(disc)) / (2 * qa) }.Distinct())
			{
				if (u < 0 || u > 1) continue;
				double s = ParamOfFrame(a + d * u);
				if (mLoop || s <= Length) yield return s;
			}
		}

		public override IFigureParameter Piece(double s0, double s1)
			=> new OvalArcParameter(mC.Copy(), mR, mFlat, mAngle, CadMath.NormalizeAngle360(mStart + Dir * s0), Dir * (s1 - s0));
	}
}
