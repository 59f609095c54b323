using CadMath2D.Parameters;

namespace CadMath2D
{
	/// <summary>
	/// Circles and ellipses. An ellipse is (c, r, flatness, angle): point(θ) = c + Rot(angle)·(r·cos θ, r·flatness·sin θ),
	/// with angle in degrees. Arcs add startAngle and sweepAngle, parameter angles in degrees; a negative sweep turns clockwise.
	/// </summary>
	public static class CircleHelper
	{
		#region Tangent circles

		/// <summary>Circles of radius r tangent to the lines a and b (up to 4); empty when the lines are parallel.</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a0, CadPoint a1, CadPoint b0, CadPoint b1, double r)
			=> SolveTangent(a0, Line(a0, a1, a0), Line(b0, b1, a0), Radius(r));

		/// <summary>Circles through p tangent to the lines a and b (up to 2, in the angle holding p).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a0, CadPoint a1, CadPoint b0, CadPoint b1, CadPoint p)
			=> SolveTangent(a0, Line(a0, a1, a0), Line(b0, b1, a0), Round(p, 0, a0));

		/// <summary>Circles of radius r tangent to the line a and the circle (c, cr) (up to 8).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a0, CadPoint a1, CadPoint c, double cr, double r)
			=> SolveTangent(a0, Line(a0, a1, a0), Round(c, cr, a0), Radius(r));

		/// <summary>Circles through p tangent to the line a and the circle (c, cr).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a0, CadPoint a1, CadPoint c, double cr, CadPoint p)
			=> SolveTangent(a0, Line(a0, a1, a0), Round(c, cr, a0), Round(p, 0, a0));

		/// <summary>Circles of radius r tangent to the circles (c1, r1) and (c2, r2) (up to 8).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint c1, double r1, CadPoint c2, double r2, double r)
			=> SolveTangent(c1, Round(c1, r1, c1), Round(c2, r2, c1), Radius(r));

		/// <summary>Circles through p tangent to the circles (c1, r1) and (c2, r2).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint c1, double r1, CadPoint c2, double r2, CadPoint p)
			=> SolveTangent(c1, Round(c1, r1, c1), Round(c2, r2, c1), Round(p, 0, c1));

		/// <summary>Circles tangent to the three lines a, b and c (up to 4).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a0, CadPoint a1, CadPoint b0, CadPoint b1, CadPoint c0, CadPoint c1)
			=> SolveTangent(a0, Line(a0, a1, a0), Line(b0, b1, a0), Line(c0, c1, a0));

		/// <summary>Circles tangent to the lines a and b and the circle (c, cr).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a0, CadPoint a1, CadPoint b0, CadPoint b1, CadPoint c, double cr)
			=> SolveTangent(a0, Line(a0, a1, a0), Line(b0, b1, a0), Round(c, cr, a0));

		/// <summary>Circles tangent to the line a and the circles (b, br) and (c, cr).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a0, CadPoint a1, CadPoint b, double br, CadPoint c, double cr)
			=> SolveTangent(a0, Line(a0, a1, a0), Round(b, br, a0), Round(c, cr, a0));

		/// <summary>Circles tangent to the three circles (Apollonius' problem, up to 8).</summary>
		public static CircleParameter[] GetTangentialCircles(CadPoint a, double ar, CadPoint b, double br, CadPoint c, double cr)
			=> SolveTangent(a, Round(a, ar, a), Round(b, br, a), Round(c, cr, a));

		/// <summary>
		/// One condition on a tangent circle (x, y, R), relative to an origin:
		/// Q·(x² + y² − R²) + A·x + B·y + C·R + K = 0.
		/// </summary>
		private readonly record struct Cond(double Q, double A, double B, double C, double K);

		/// <summary>Touching the line on either side: n·X − d = ±R. None for a degenerate line.</summary>
		private static Cond[] Line(CadPoint p0, CadPoint p1, CadPoint o)
		{
			var n = (p1 - p0).UnitPoint().Rotate90Point();
			if (n.IsZero()) return Array.Empty<Cond>();
			double d = CadPoint.Dot(n, p0 - o);
			return new[] { new Cond(0, n.X, n.Y, -1, -d), new Cond(0, n.X, n.Y, 1, -d) };
		}

		/// <summary>Touching the circle from outside or inside: |X − c|² = (r ± R)²; a point (r = 0) is passed through.</summary>
		private static Cond[] Round(CadPoint c, double r, CadPoint o)
		{
			var q = c - o;
			r = Math.Abs(r);
			var outer = new Cond(1, -2 * q.X, -2 * q.Y, -2 * r, q.X * q.X + q.Y * q.Y - r * r);
			return r.FloatEQ(0) ? new[] { outer } : new[] { outer, outer with { C = 2 * r } };
		}

		private static Cond[] Radius(double r) => r > 0 ? new[] { new Cond(0, 0, 0, 1, -r) } : Array.Empty<Cond>();

		/// <summary>
		/// Every circle meeting one condition of each list, moved back from the origin o; duplicates and the given
		/// circles themselves (which trivially touch themselves from inside) removed.
		/// </summary>
		private static CircleParameter[] SolveTangent(CadPoint o, Cond[] a, Cond[] b, Cond[] c)
		{
			var list = a.Concat(b).Concat(c).Where(k => k.Q != 0 && k.C != 0)
				.Select(k => new CircleParameter(new CadPoint(o.X - k.A / 2, o.Y - k.B / 2), Math.Abs(k.C) / 2)).ToList();
			int given = list.Count;
			foreach (var ca in a)
				foreach (var cb in b)
					foreach (var cc in c)
						foreach (var (x, y, r) in SolveSystem(ca, cb, cc))
						{
							var p = new CadPoint(x + o.X, y + o.Y);
							if (r > CadMath.COMPARE_EPSILON && p.IsFinite() && double.IsFinite(r)
								&& !list.Any(e => CadPoint.PointEQ(e.P0, p) && e.Radius.FloatEQ(r)))
							{
								list.Add(new CircleParameter(p, r));
							}
						}
			return list.Skip(given).ToArray();
		}

		private static IEnumerable<(double x, double y, double r)> SolveSystem(Cond c0, Cond c1, Cond c2)
		{
			var all = new[] { c0, c1, c2 };
			int qi = Array.FindIndex(all, x => x.Q != 0);
			if (qi < 0)
			{
				// Three planes in (x, y, R).
				double det = Det(c0, c1, c2);
				if (Math.Abs(det) <= 1e-12 * Norm(c0) * Norm(c1) * Norm(c2)) yield break;
				yield return (Det(c0 with { A = -c0.K }, c1 with { A = -c1.K }, c2 with { A = -c2.K }) / det,
					Det(c0 with { B = -c0.K }, c1 with { B = -c1.K }, c2 with { B = -c2.K }) / det,
					Det(c0 with { C = -c0.K }, c1 with { C = -c1.K }, c2 with { C = -c2.K }) / det);
				yield break;
			}
			// The other two conditions, made linear by subtracting the quadric one, meet in a line X = P + t·D.
			var q = all[qi];
			var lin = all.Where((_, i) => i != qi)
				.Select(x => x.Q != 0 ? new Cond(0, x.A - q.A, x.B - q.B, x.C - q.C, x.K - q.K) : x).ToArray();
			var (n1, n2) = (lin[0], lin[1]);
			double dx = n1.B * n2.C - n1.C * n2.B, dy = n1.C * n2.A - n1.A * n2.C, dr = n1.A * n2.B - n1.B * n2.A;
			double dd = dx * dx + dy * dy + dr * dr;
			if (Math.Sqrt(dd) <= 1e-12 * Norm(n1) * Norm(n2)) yield break;
			double g11 = Dot(n1, n1), g12 = Dot(n1, n2), g22 = Dot(n2, n2);
			double al = (-n1.K * g22 + n2.K * g12) / dd, be = (-n2.K * g11 + n1.K * g12) / dd;
			double px = al * n1.A + be * n2.A, py = al * n1.B + be * n2.B, pr = al * n1.C + be * n2.C;
			double len = Math.Sqrt(dd);
			dx /= len; dy /= len; dr /= len;
			double qa = dx * dx + dy * dy - dr * dr;
			double qb = 2 * (px * dx + py * dy - pr * dr) + q.A * dx + q.B * dy + q.C * dr;
			double qc = px * px + py * py - pr * pr + q.A * px + q.B * py + q.C * pr + q.K;
			foreach (double t in SolveQuadratic(qa, qb, qc))
			{
				yield return (px + t * dx, py + t * dy, pr + t * dr);
			}
		}

		private static double Det(Cond a, Cond b, Cond c)
			=> a.A * (b.B * c.C - b.C * c.B) - a.B * (b.A * c.C - b.C * c.A) + a.C * (b.A * c.B - b.B * c.A);
		private static double Dot(Cond a, Cond b) => a.A * b.A + a.B * b.B + a.C * b.C;
		private static double Norm(Cond a) => Math.Sqrt(Dot(a, a));

		/// <summary>Real roots of a·t² + b·t + c; a discriminant that is negative by rounding only counts as a double root.</summary>
		private static IEnumerable<double> SolveQuadratic(double a, double b, double c)
		{
			double disc = b * b - 4 * a * c;
			if (disc < 0)
			{
				bool rounding = -disc <= 1e-9 * (b * b + Math.Abs(4 * a * c)) || Math.Sqrt(-disc) <= 2 * Math.Abs(a) * CadMath.COMPARE_EPSILON;
				if (!rounding) yield break;
				disc = 0;
			}
			double h = -(b + (b < 0 ? -1 : 1) * Math.Sqrt(disc)) / 2;
			if (Math.Abs(a) > 1e-14) yield return h / a;
			if (h != 0) yield return c / h;
		}

		#endregion

		#region Ellipse frame, normals and tangents

		/// <summary>
		/// With inverse false, p relative to the centre, turned back by angle (degrees) and stretched in Y by
		/// 1/flatness: the frame in which the ellipse is a circle of its radius about the origin. With inverse
		/// true, the way back from that frame to the drawing.
		/// </summary>
		public static CadPoint TranslatePoint(CadPoint c, double flatness, double angle, CadPoint p, bool inverse)
		{
			double rad = angle.DegToRad();
			if (inverse)
			{
				var w = new CadPoint(p.X, p.Y * flatness);
				w.Rotate(rad);
				w.Offset(c);
				return w;
			}
			var l = (p - c).RotatePoint(-rad);
			l.Y /= flatness;
			return l;
		}

		/// <summary>The point at parameter angle rad (radians) on the ellipse.</summary>
		internal static CadPoint PointAt(CadPoint c, double r, double flatness, double angle, double rad)
			=> TranslatePoint(c, flatness, angle, CadPoint.Pole(r, rad), true);

		/// <summary>The parameter angle of p on the ellipse, in degrees [0, 360).</summary>
		private static double ParamAngle(CadPoint c, double flatness, double angle, CadPoint p)
			=> TranslatePoint(c, flatness, angle, p, false).GetAngle360();

		/// <summary>
		/// The feet of the normals from p on the ellipse (2 on a circle, 2 to 4 on an ellipse; p itself when it
		/// lies on the curve). Empty when p is the centre of a circle or the radius is not positive.
		/// </summary>
		public static List<CadPoint> GetCircleOrthogonalPoint(CadPoint c, double r, double flatness, double angle, CadPoint p)
		{
			if (!(r > 0)) return new List<CadPoint>();
			double a = r, b = r * flatness;
			var q = (p - c).RotatePoint(-angle.DegToRad());
			IEnumerable<double> thetas;
			if (Math.Abs(a - b) <= 1e-12 * a)
			{
				if (q.IsZero()) return new List<CadPoint>();
				double t = q.GetAngle();
				thetas = new[] { t, t + Math.PI };
			}
			else
			{
				// (p − e(θ))·e'(θ) = 0 in the ellipse's own axes.
				thetas = PeriodicRoots(t => (a * a - b * b) * Math.Sin(t) * Math.Cos(t) - q.X * a * Math.Sin(t) + q.Y * b * Math.Cos(t), 0);
			}
			return thetas.Select(t => PointAt(c, r, flatness, angle, t)).ToList();
		}

		/// <summary>
		/// The touch points of the tangents from p: two when p is outside, p itself when it is on the curve,
		/// empty when it is inside.
		/// </summary>
		public static CadPoint[] GetCircleTangentPoint(CadPoint c, double r, double flatness, double angle, CadPoint p)
		{
			var q = TranslatePoint(c, flatness, angle, p, false);
			double d = q.Hypot();
			if (d.FloatLT(r)) return Array.Empty<CadPoint>();
			if (d.FloatEQ(r)) return new[] { p.Copy() };
			double t = q.GetAngle(), dt = Math.Acos(r / d);
			return new[] { PointAt(c, r, flatness, angle, t + dt), PointAt(c, r, flatness, angle, t - dt) };
		}

		/// <summary>The two touch points of the tangents running in the direction toAngle (degrees).</summary>
		public static CadPoint[] GetCircleTangentPoint(CadPoint c, double r, double flatness, double angle, double toAngle)
		{
			var v = TranslatePoint(new CadPoint(), flatness, angle, CadPoint.Pole(toAngle.DegToRad()), false);
			var n = v.UnitPoint().Rotate90Point() * r;
			return new[] { TranslatePoint(c, flatness, angle, n, true), TranslatePoint(c, flatness, angle, -n, true) };
		}

		/// <summary>
		/// The common tangent lines of two ellipses (up to 4), each from its touch point on the first (P0) to its
		/// touch point on the second (P1). Empty when there is none or the ellipses are the same.
		/// </summary>
		public static List<LineParameter> GetTangentialLine(CadPoint c1, double r1, double f1, double a1, CadPoint c2, double r2, double f2, double a2)
		{
			var list = new List<LineParameter>();
			foreach (int s in new[] { 1, -1 })
			{
				// The line n·x = n·c1 + h1(n) that holds ellipse 1 on its inner side also touches ellipse 2,
				// on the same side (s = 1) or the other side (s = -1).
				double F(double psi)
				{
					var n = CadPoint.Pole(psi);
					return CadPoint.Dot(n, c1 - c2) + Support(c1, r1, f1, a1, n).h - s * Support(c2, r2, f2, a2, n).h;
				}
				foreach (double psi in PeriodicRoots(F, CadMath.COMPARE_EPSILON))
				{
					var n = CadPoint.Pole(psi);
					list.Add(new LineParameter(Support(c1, r1, f1, a1, n).p, Support(c2, r2, f2, a2, n * s).p));
				}
			}
			return list;
		}

		/// <summary>How far the ellipse reaches from its centre along the unit normal n, and the point where it does.</summary>
		private static (double h, CadPoint p) Support(CadPoint c, double r, double flatness, double angle, CadPoint n)
		{
			double rad = angle.DegToRad(), b = r * flatness;
			var nl = n.RotatePoint(-rad);
			double h = CadMath.Hypot(r * nl.X, b * nl.Y);
			if (h == 0) return (0, c.Copy());
			var p = new CadPoint(r * r * nl.X / h, b * b * nl.Y / h);
			p.Rotate(rad);
			p.Offset(c);
			return (h, p);
		}

		/// <summary>
		/// The roots of a 2π-periodic function in [0, 2π): sign changes between samples, refined by bisection.
		/// Empty when the function stays within zeroTol of zero everywhere.
		/// </summary>
		private static List<double> PeriodicRoots(Func<double, double> g, double zeroTol)
		{
			const int n = 1024;
			double step = 2 * Math.PI / n;
			var v = Enumerable.Range(0, n).Select(i => g(i * step)).ToArray();
			var roots = new List<double>();
			if (v.All(x => Math.Abs(x) <= zeroTol)) return roots;
			for (int i = 0; i < n; i++)
			{
				double v1 = v[(i + 1) % n];
				if (v[i] == 0)
				{
					roots.Add(i * step);
				}
				else if (v[i] * v1 < 0)
				{
					double lo = i * step, hi = lo + step, vlo = v[i];
					for (int k = 0; k < 60; k++)
					{
						double mid = (lo + hi) / 2, vm = g(mid);
						if (vm == 0) { lo = hi = mid; break; }
						if ((vm < 0) == (vlo < 0)) { lo = mid; vlo = vm; } else hi = mid;
					}
					roots.Add((lo + hi) / 2);
				}
			}
			return roots;
		}

		#endregion

		#region Nearest points, containment, arcs

		/// <summary>Index of the circle whose outline is nearest p; -1 when the list is empty.</summary>
		public static int GetNearCircle(IReadOnlyList<CircleParameter> cs, CadPoint p)
			=> NearIndex(cs.Select(x => Math.Abs((p - x.P0).Hypot() - x.Radius)));

		/// <summary>Index of the circular arc nearest p (ends included); -1 when the list is empty.</summary>
		public static int GetNearArc(IReadOnlyList<ArcParameter> a, CadPoint p)
			=> NearIndex(a.Select(x => GetNearPointOnArc(x.P0, x.Radius, 1, 0, x.StartAngle, x.SweepAngle, p)?.Item2 ?? double.PositiveInfinity));

		private static int NearIndex(IEnumerable<double> distances)
		{
			int index = -1;
			double best = double.PositiveInfinity;
			int i = 0;
			foreach (double d in distances)
			{
				if (index < 0 || d < best) { index = i; best = d; }
				i++;
			}
			return index;
		}

		/// <summary>
		/// The point of the ellipse nearest p (Item1) and its distance (Item2); null when p is the centre of a
		/// circle (every point is as near) or the radius is not positive.
		/// </summary>
		public static Tuple<CadPoint, double>? GetNearPointOnCircle(CadPoint c, double r, double flatness, double angle, CadPoint p)
			=> Nearest(GetCircleOrthogonalPoint(c, r, flatness, angle, p), p);

		/// <summary>
		/// The point of the elliptic arc nearest p, an end when no normal foot lies on the arc (Item1), and its
		/// distance (Item2); null when the radius is not positive.
		/// </summary>
		public static Tuple<CadPoint, double>? GetNearPointOnArc(CadPoint c, double r, double flatness, double angle, double sa, double sw, CadPoint p)
		{
			if (!(r > 0)) return null;
			double tol = AngleTol(r);
			var feet = GetCircleOrthogonalPoint(c, r, flatness, angle, p)
				.Where(q => InSweep(sa, sw, ParamAngle(c, flatness, angle, q), tol));
			var ends = new[] { PointAt(c, r, flatness, angle, sa.DegToRad()), PointAt(c, r, flatness, angle, (sa + sw).DegToRad()) };
			return Nearest(double.IsNaN(sw) ? feet : feet.Concat(ends), p);
		}

		private static Tuple<CadPoint, double>? Nearest(IEnumerable<CadPoint> pts, CadPoint p)
			=> pts.Select(q => Tuple.Create(q, (q - p).Hypot())).MinBy(t => t.Item2);

		/// <summary>True when p lies inside the ellipse; a point on the outline is not inside.</summary>
		public static bool IsPointContained(CadPoint c, double r, double flatness, double angle, CadPoint p)
			=> TranslatePoint(c, flatness, angle, p, false).Hypot().FloatLT(Math.Abs(r));

		/// <summary>True when p lies on the ellipse (within COMPARE_EPSILON) and within the arc's sweep.</summary>
		public static bool IsPointOnArc(CadPoint c, double r, double flatness, double angle, double sa, double sw, CadPoint p)
		{
			double t = TranslatePoint(c, flatness, angle, p, false).GetAngle();
			return CadPoint.PointEQ(PointAt(c, r, flatness, angle, t), p) && InSweep(sa, sw, t.RadToDeg360(), AngleTol(r));
		}

		/// <summary>
		/// Lines per quarter of a circle of radius r so that no chord strays more than err from the arc,
		/// between 1 and max.
		/// </summary>
		public static int GetQuadrantDivision(double r, double err, int max)
		{
			max = Math.Max(1, max);
			if (!(err > 0) || !(r > 0)) return max;
			if (err >= r) return 1;
			double n = Math.Ceiling(Math.PI / (4 * Math.Acos(1 - err / r)) - 1e-9);
			return n >= max ? max : Math.Max(1, (int)n);
		}

		/// <summary>
		/// Cuts the elliptic arc at the parameter angle of p (a point outside the sweep cuts at the nearer end):
		/// [0] from the start to p, [1] from p to the end, keeping the sweep's direction. A piece without
		/// length is null.
		/// </summary>
		public static OvalArcParameter?[] SplitArc(CadPoint c, double r, double flatness, double angle, double sa, double sw, CadPoint p)
		{
			double w = Math.Abs(sw), dir = Math.Sign(sw), tol = AngleTol(r);
			double d = Progress(sa, sw, ParamAngle(c, flatness, angle, p), tol);
			if (d > w) d = d - w < 360 - d ? w : 0;
			OvalArcParameter? Piece(double s, double len) => len > tol ? new OvalArcParameter(c.Copy(), r, flatness, angle, s, dir * len) : null;
			return new[] { Piece(sa, d), Piece(CadMath.NormalizeAngle360(sa + dir * d), w - d) };
		}

		/// <summary>
		/// The ellipse in the corner c that touches the line c-p0 at p0 and the line c-p1 at p1: the image of
		/// the circle inscribed in a square, centre c + (p0 − c) + (p1 − c). Null when the lines are parallel
		/// or a point is the corner.
		/// </summary>
		public static OvalParameter? GetTangentialEllipse(CadPoint c, CadPoint p0, CadPoint p1)
		{
			var u = p0 - c;
			var v = p1 - c;
			if (u.IsZero() || v.IsZero() || CadPoint.Cross(u.UnitPoint(), v.UnitPoint()).FloatEQ(0)) return null;
			var m = new TransformMatrix(u.X, u.Y, v.X, v.Y, c.X + u.X + v.X, c.Y + u.Y + v.Y);
			var (center, radius, flatness, a, _) = OvalTransform.Apply(m, new CadPoint(), 1, 1, 0);
			return new OvalParameter(center, radius, flatness, a);
		}

		/// <summary>
		/// Merges the arcs that lie on the same circle and overlap (or, unless excludeEnd, touch at an end).
		/// Each entry of the result is -1 for an arc left alone (or a null entry), its own index for the arc
		/// that survives a merge (the lowest index of its group, whose list entry is replaced by the merged arc),
		/// and the survivor's index for an arc merged into it. A full circle is (start 0, sweep NaN), in the
		/// input as in the merged result.
		/// </summary>
		public static int[] CombineOverlapArcs(List<ArcParameter?> arcs, bool excludeEnd)
		{
			int count = arcs.Count;
			var iv = arcs.Select(a => a == null ? ((double s, double w)?)null : Interval(a)).ToArray();
			var root = Enumerable.Range(0, count).ToArray();
			int Find(int i) { while (root[i] != i) i = root[i]; return i; }
			for (int i = 0; i < count; i++)
			{
				for (int j = i + 1; j < count; j++)
				{
					if (arcs[i] is not { } ai || arcs[j] is not { } aj) continue;
					if (!CadPoint.PointEQ(ai.P0, aj.P0) || !ai.Radius.FloatEQ(aj.Radius)) continue;
					if (!Overlap(iv[i]!.Value, iv[j]!.Value, AngleTol(ai.Radius), excludeEnd)) continue;
					int ri = Find(i), rj = Find(j);
					root[Math.Max(ri, rj)] = Math.Min(ri, rj);
				}
			}
			var result = Enumerable.Repeat(-1, count).ToArray();
			foreach (var g in Enumerable.Range(0, count).GroupBy(Find).Where(g => g.Count() > 1))
			{
				foreach (int i in g) result[i] = g.Key;
				var keep = arcs[g.Key]!;
				arcs[g.Key] = Merge(keep.P0, keep.Radius, g.Select(i => iv[i]!.Value).ToList());
			}
			return result;
		}

		/// <summary>An arc as a counter-clockwise start in [0, 360) and a width; a full circle is (0, 360).</summary>
		private static (double s, double w) Interval(ArcParameter a)
		{
			if (double.IsNaN(a.SweepAngle) || Math.Abs(a.SweepAngle) >= 360 - AngleTol(a.Radius)) return (0, 360);
			return a.SweepAngle < 0
				? (CadMath.NormalizeAngle360(a.StartAngle + a.SweepAngle), -a.SweepAngle)
				: (CadMath.NormalizeAngle360(a.StartAngle), a.SweepAngle);
		}

		private static bool Overlap((double s, double w) a, (double s, double w) b, double tol, bool excludeEnd)
		{
			double d1 = Ccw(b.s, a.s, tol), d2 = Ccw(a.s, b.s, tol);
			return excludeEnd
				? d1 < a.w - tol || d2 < b.w - tol
				: d1 <= a.w + tol || d2 <= b.w + tol;
		}

		/// <summary>The union of a connected group of intervals on the circle (c, r): an arc, or (0, NaN) for the full circle.</summary>
		private static ArcParameter Merge(CadPoint c, double r, List<(double s, double w)> iv)
		{
			double tol = AngleTol(r);
			var full = new ArcParameter(c.Copy(), r, 0, double.NaN);
			if (iv.Any(x => x.w >= 360 - tol)) return full;
			// The union starts at the one start that no other interval covers (equal starts: the first one).
			bool Covered(int j) => Enumerable.Range(0, iv.Count)
				.Any(k => k != j && Ccw(iv[j].s, iv[k].s, tol) is var d && (d > tol ? d <= iv[k].w + tol : k < j));
			int first = Enumerable.Range(0, iv.Count).FirstOrDefault(j => !Covered(j), -1);
			if (first < 0) return full;
			double s = iv[first].s;
			double sweep = iv.Max(x => Ccw(x.s, s, tol) + x.w);
			return sweep >= 360 - tol ? full : new ArcParameter(c.Copy(), r, s, sweep);
		}

		/// <summary>The counter-clockwise turn from b to a in degrees, [0, 360); a turn within tol of a full turn is 0.</summary>
		private static double Ccw(double a, double b, double tol)
		{
			double d = CadMath.SubtractAngleDeg(a, b);
			return d >= 360 - tol ? 0 : d;
		}

		/// <summary>How far the parameter angle t (degrees) lies from sa in the sweep's direction, [0, 360).</summary>
		private static double Progress(double sa, double sw, double t, double tol)
			=> sw >= 0 ? Ccw(t, sa, tol) : Ccw(sa, t, tol);

		private static bool InSweep(double sa, double sw, double t, double tol)
			=> double.IsNaN(sw) || Math.Abs(sw) >= 360 || Progress(sa, sw, t, tol) <= Math.Abs(sw) + tol;

		/// <summary>COMPARE_EPSILON of arc length on radius r, in degrees.</summary>
		private static double AngleTol(double r) => r > 0 ? (CadMath.COMPARE_EPSILON / r).RadToDeg() : 0;

		#endregion
	}
}
