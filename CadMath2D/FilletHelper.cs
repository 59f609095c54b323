using CadMath2D.Parameters;

namespace CadMath2D
{
	/// <summary>
	/// Fillets: the arc of a circle touching two figures, with the figures cut back (or carried on) in
	/// place to the touching points. The returned arc turns counter-clockwise (positive sweep, degrees).
	/// A radius of 0 or less takes the circle through p instead.
	/// </summary>
	public static class FilletHelper
	{
		/// <summary>
		/// The fillet in the corner of the two lines that holds p; the lines keep their arms of that
		/// corner. An arc of radius 0 when the lines are parallel or p lies on one of them.
		/// </summary>
		public static ArcParameter CreateFillet(LineParameter a, LineParameter b, CadPoint p, double r)
		{
			if (!GetCorner(a, b, p, out var x, out var da, out var db, out _, out _)) return new ArcParameter(p.Copy(), 0, 0, 0);
			double sinH = Math.Sin(Math.Acos(Math.Clamp(CadPoint.Dot(da, db), -1, 1)) / 2);
			var w = (da + db).UnitPoint();
			if (r <= 0)
			{
				// Centres lie on the bisector at r / sinH; of the two circles through p the larger has
				// p on the arc that faces the corner.
				var q = p - x;
				double k = 1 / sinH, qw = CadPoint.Dot(q, w), k2 = k * k - 1;
				r = (k * qw + Math.Sqrt(Math.Max(0, k * k * qw * qw - k2 * CadPoint.Dot(q, q)))) / k2;
			}
			if (!(r > 0) || !double.IsFinite(r)) return new ArcParameter(x, 0, 0, 0);
			var c = x + w * (r / sinH);
			double far = (c - x).Hypot() + 1;
			var fillet = new Fillet(new LineSide(a, x + da * far), new LineSide(b, x + db * far), c, r);
			return fillet.Apply();
		}

		/// <summary>
		/// The fillet between a line and a circular arc: of the circles touching both (of radius r, or
		/// through p), the one that joins the part of the line around pa to the part of the arc around
		/// pb and passes nearest p. Throws InvalidOperationException when there is none.
		/// </summary>
		public static ArcParameter CreateFillet(LineParameter a, CadPoint pa, ArcParameter b, CadPoint pb, CadPoint p, double r)
		{
			var circles = r > 0 ? CircleHelper.GetTangentialCircles(a.P0, a.P1, b.P0, b.Radius, r)
				: CircleHelper.GetTangentialCircles(a.P0, a.P1, b.P0, b.Radius, p);
			return Choose(new LineSide(a, pa), new ArcSide(b, pb), circles, p);
		}

		/// <summary>
		/// The fillet between two circular arcs, chosen as for a line and an arc. Throws
		/// InvalidOperationException when there is none.
		/// </summary>
		public static ArcParameter CreateFillet(ArcParameter a, CadPoint pa, ArcParameter b, CadPoint pb, CadPoint p, double r)
		{
			var circles = r > 0 ? CircleHelper.GetTangentialCircles(a.P0, a.Radius, b.P0, b.Radius, r)
				: CircleHelper.GetTangentialCircles(a.P0, a.Radius, b.P0, b.Radius, p);
			return Choose(new ArcSide(a, pa), new ArcSide(b, pb), circles, p);
		}

		/// <summary>
		/// The crossing x of two lines and the unit directions da, db from x along each line into the
		/// corner that holds p, with p − x = la·da + lb·db (la, lb ≥ 0). False when the lines do not cross.
		/// </summary>
		internal static bool GetCorner(LineParameter a, LineParameter b, CadPoint p,
			out CadPoint x, out CadPoint da, out CadPoint db, out double la, out double lb)
		{
			var cp = CrossPointHelper.GetCrossPoint(a.P0, a.P1, b.P0, b.P1);
			x = cp.P;
			da = (a.P1 - a.P0).UnitPoint();
			db = (b.P1 - b.P0).UnitPoint();
			la = lb = 0;
			if (cp.Flag != CrossPointHelper.CrossPointFlag.Cross) return false;
			var q = p - x;
			double den = CadPoint.Cross(da, db);
			la = CadPoint.Cross(q, db) / den;
			lb = CadPoint.Cross(da, q) / den;
			if (la < 0) { da = -da; la = -la; }
			if (lb < 0) { db = -db; lb = -lb; }
			return true;
		}

		/// <summary>Moves the end of the line behind t (seen along keep) to t, so that the line runs on from t in the direction keep.</summary>
		internal static void TrimLine(LineParameter l, CadPoint t, CadPoint keep)
		{
			if (CadPoint.Dot(keep, l.P1 - l.P0) >= 0) l.P0 = t.Copy();
			else l.P1 = t.Copy();
		}

		private static ArcParameter Choose(Side s1, Side s2, IEnumerable<CircleParameter> circles, CadPoint p)
		{
			// A fillet that runs on into the kept parts of both figures comes first, then the one
			// nearest p, then the smallest.
			var best = circles.Select(c => new Fillet(s1, s2, c.P0, c.Radius))
				.OrderBy(f => !f.Smooth)
				.ThenBy(f => Math.Max(f.Distance(p), 1e-6))
				.ThenBy(f => f.Arc.Radius)
				.FirstOrDefault();
			if (best == null) throw new InvalidOperationException("No fillet touches both figures.");
			return best.Apply();
		}

		/// <summary>One candidate fillet circle between two figures.</summary>
		private class Fillet
		{
			private readonly Side mS1, mS2;
			private readonly CadPoint mT1, mT2;
			public ArcParameter Arc { get; }
			/// <summary>True when the arc, leaving the first figure's kept part, arrives along the second's.</summary>
			public bool Smooth { get; }

			public Fillet(Side s1, Side s2, CadPoint c, double r)
			{
				mS1 = s1; mS2 = s2;
				mT1 = s1.Touch(c, r);
				mT2 = s2.Touch(c, r);
				// The arc leaves T1 against the kept direction of the first figure.
				bool ccw = CadPoint.Cross(mT1 - c, -s1.Kept(mT1)) > 0;
				double a1 = (mT1 - c).GetAngle360(), a2 = (mT2 - c).GetAngle360();
				Arc = ccw ? new ArcParameter(c.Copy(), r, a1, CadMath.SubtractAngleDeg(a2, a1))
					: new ArcParameter(c.Copy(), r, a2, CadMath.SubtractAngleDeg(a1, a2));
				var arrive = (mT2 - c).Rotate90Point() * (ccw ? 1 : -1);
				Smooth = CadPoint.Dot(arrive, s2.Kept(mT2)) > 0;
			}

			/// <summary>Distance from p to the arc.</summary>
			public double Distance(CadPoint p)
			{
				var v = p - Arc.P0;
				if (CadMath.SubtractAngleDeg(v.GetAngle360(), Arc.StartAngle) <= Arc.SweepAngle) return Math.Abs(v.Hypot() - Arc.Radius);
				return Math.Min((p - mT1).Hypot(), (p - mT2).Hypot());
			}

			/// <summary>Trims both figures to the touching points and returns the arc.</summary>
			public ArcParameter Apply()
			{
				mS1.Trim(mT1);
				mS2.Trim(mT2);
				return Arc;
			}
		}

		/// <summary>A figure that a fillet touches, with a hint point on the part of it to keep.</summary>
		private abstract class Side
		{
			/// <summary>Where the circle (c, r) touches the figure.</summary>
			public abstract CadPoint Touch(CadPoint c, double r);
			/// <summary>The unit direction from t along the figure into the part that is kept.</summary>
			public abstract CadPoint Kept(CadPoint t);
			/// <summary>Cuts the figure back (or carries it on) to t, keeping that part.</summary>
			public abstract void Trim(CadPoint t);
		}

		private class LineSide : Side
		{
			private readonly LineParameter mL;
			private readonly CadPoint mHint;

			public LineSide(LineParameter l, CadPoint hint) { mL = l; mHint = hint; }

			public override CadPoint Touch(CadPoint c, double r) => CrossPointHelper.GetPerpPoint(mL.P0, mL.P1, c).P;

			public override CadPoint Kept(CadPoint t)
			{
				var d = (mL.P1 - mL.P0).UnitPoint();
				return CadPoint.Dot(mHint - t, d) >= 0 ? d : -d;
			}

			public override void Trim(CadPoint t) => TrimLine(mL, t, Kept(t));
		}

		private class ArcSide : Side
		{
			private readonly ArcParameter mA;
			private readonly CadPoint mHint;

			public ArcSide(ArcParameter a, CadPoint hint) { mA = a; mHint = hint; }

			private double Dir => mA.SweepAngle < 0 ? -1 : 1;

			/// <summary>Degrees from the start along the sweep, [0, 360).</summary>
			private double Param(CadPoint q) => CadMath.NormalizeAngle360(((q - mA.P0).GetAngle360() - mA.StartAngle) * Dir);

			public override CadPoint Touch(CadPoint c, double r)
			{
				var u = (c - mA.P0).UnitPoint();
				if (u.IsZero()) u = new CadPoint(1, 0);
				var near = mA.P0 + u * mA.Radius;
				var far = mA.P0 - u * mA.Radius;
				return Math.Abs((near - c).Hypot() - r) <= Math.Abs((far - c).Hypot() - r) ? near : far;
			}

			/// <summary>
			/// The new range (from, to) of the arc, in Param units, cut at t on the side of the hint; when
			/// t is off the arc, the end nearer to t is carried on to it. Forward tells whether the kept
			/// part runs from t along the sweep.
			/// </summary>
			private (double From, double To, bool Forward) Range(CadPoint t)
			{
				double sw = Math.Abs(mA.SweepAngle), st = Param(t), sh = Param(mHint);
				if (sh > sw) sh = 360 - sh < sh - sw ? 0 : sw;
				if (st <= sw) return sh >= st ? (st, sw, true) : (0, st, false);
				return st - sw <= 360 - st ? (0, st, false) : (st - 360, sw, true);
			}

			public override CadPoint Kept(CadPoint t)
			{
				var tangent = (t - mA.P0).UnitPoint().Rotate90Point();
				return tangent * (Range(t).Forward ? Dir : -Dir);
			}

			public override void Trim(CadPoint t)
			{
				var (from, to, _) = Range(t);
				mA.StartAngle = CadMath.NormalizeAngle360(mA.StartAngle + Dir * from);
				mA.SweepAngle = Dir * (to - from);
			}
		}
	}
}
