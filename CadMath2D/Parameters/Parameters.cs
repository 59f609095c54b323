namespace CadMath2D.Parameters
{
	/// <summary>A figure described by its defining values. Angles are in degrees.</summary>
	public interface IFigureParameter
	{
	}

	public class LineParameter : IFigureParameter
	{
		public CadPoint P0 { get; set; }
		public CadPoint P1 { get; set; }

		public LineParameter(CadPoint p0, CadPoint p1) { P0 = p0; P1 = p1; }
		public LineParameter(double x0, double y0, double x1, double y1) : this(new CadPoint(x0, y0), new CadPoint(x1, y1)) { }
	}

	public class CircleParameter : IFigureParameter
	{
		public CadPoint P0 { get; set; }
		public double Radius { get; set; }

		public CircleParameter(CadPoint p0, double r) { P0 = p0; Radius = r; }
	}

	/// <summary>A circular arc; a negative sweep turns clockwise.</summary>
	public class ArcParameter : IFigureParameter
	{
		public CadPoint P0 { get; set; }
		public double Radius { get; set; }
		public double StartAngle { get; set; }
		public double SweepAngle { get; set; }

		public ArcParameter(CadPoint p0, double r, double startAngle, double sweepAngle)
		{
			P0 = p0; Radius = r; StartAngle = startAngle; SweepAngle = sweepAngle;
		}
	}

	/// <summary>
	/// An ellipse: point(θ) = P0 + Rot(Angle)·(Radius·cos θ, Radius·Flatness·sin θ).
	/// </summary>
	public class OvalParameter : IFigureParameter
	{
		public CadPoint P0 { get; set; }
		public double Radius { get; set; }
		public double Flatness { get; set; }
		public double Angle { get; set; }

		public OvalParameter(CadPoint p0, double r, double flatness, double angle)
		{
			P0 = p0; Radius = r; Flatness = flatness; Angle = angle;
		}

		public void Transform(TransformMatrix m)
		{
			var (c, r, f, a, _) = OvalTransform.Apply(m, P0, Radius, Flatness, Angle);
			P0 = c; Radius = r; Flatness = f; Angle = a;
		}
	}

	/// <summary>An arc of an ellipse; StartAngle and SweepAngle are parameter angles of the ellipse, a negative sweep turns clockwise.</summary>
	public class OvalArcParameter : IFigureParameter
	{
		public CadPoint P0 { get; set; }
		public double Radius { get; set; }
		public double Flatness { get; set; }
		public double Angle { get; set; }
		public double StartAngle { get; set; }
		public double SweepAngle { get; set; }

		public OvalArcParameter(CadPoint p0, double r, double flatness, double angle, double startAngle, double sweepAngle)
		{
			P0 = p0; Radius = r; Flatness = flatness; Angle = angle; StartAngle = startAngle; SweepAngle = sweepAngle;
		}

		public CadPoint GetStartPoint() => CircleHelper.PointAt(P0, Radius, Flatness, Angle, StartAngle.DegToRad());
		public CadPoint GetEndPoint() => CircleHelper.PointAt(P0, Radius, Flatness, Angle, (StartAngle + SweepAngle).DegToRad());

		/// <summary>
		/// Turns a clockwise arc into the same arc counter-clockwise and wraps StartAngle into [0, 360).
		/// True when the direction was flipped, so that the arc's ends swapped.
		/// </summary>
		public bool Normalize()
		{
			bool flip = SweepAngle < 0;
			if (flip)
			{
				StartAngle += SweepAngle;
				SweepAngle = -SweepAngle;
			}
			StartAngle = StartAngle.NormalizeAngle360();
			return flip;
		}

		public void Transform(TransformMatrix m)
		{
			var (c, r, f, a, map) = OvalTransform.Apply(m, P0, Radius, Flatness, Angle);
			double s = map(CadPoint.Pole(StartAngle.DegToRad()));
			double e = map(CadPoint.Pole((StartAngle + SweepAngle).DegToRad()));
			// A mirror turns the arc the other way round.
			bool ccw = (SweepAngle >= 0) == (m.A * m.D - m.B * m.C >= 0);
			double sweep;
			if (Math.Abs(SweepAngle).FloatEQ(360)) sweep = ccw ? 360 : -360;
			else sweep = ccw ? CadMath.SubtractAngleDeg(e, s) : CadMath.SubtractAngleDeg(e, s) - 360;
			P0 = c; Radius = r; Flatness = f; Angle = a; StartAngle = s; SweepAngle = sweep;
		}
	}

	/// <summary>A chain of cubic Bézier curves: 3n+1 points, each curve after the first point taking two handles and an end.</summary>
	public class BezierParameter : IFigureParameter
	{
		public List<CadPoint> Points { get; }

		public BezierParameter(IEnumerable<CadPoint> pts) { Points = pts.ToList(); }
	}

	public class PolylineParameter : IFigureParameter
	{
		public List<CadPoint> Points { get; }
		public bool IsClosed { get; set; }

		public PolylineParameter(IEnumerable<CadPoint> pts, bool isClosed) { Points = pts.ToList(); IsClosed = isClosed; }
	}

	/// <summary>A rectangle's width, its height across the width, and the direction of its width edge in degrees.</summary>
	public class RectParameter : IFigureParameter
	{
		public double Width { get; set; }
		public double Height { get; set; }
		public double AngleDeg { get; set; }
	}

	/// <summary>The ellipse that an affine transform makes of an ellipse.</summary>
	internal static class OvalTransform
	{
		/// <summary>
		/// Returns the new centre, radius, flatness (at most 1) and angle in degrees, and a map from the
		/// unit direction of an old parameter angle to the new parameter angle in degrees.
		/// </summary>
		public static (CadPoint c, double r, double f, double a, Func<CadPoint, double> map) Apply(
			TransformMatrix m, CadPoint c0, double r0, double f0, double a0)
		{
			// Columns u and v: where the unit circle's X and Y axes go, M · Rot(a0) · diag(r0, r0·f0).
			var lm = m.ToMatrix2D();
			var u = lm * CadPoint.Pole(r0, a0.DegToRad());
			var v = lm * CadPoint.Pole(r0 * f0, (a0 + 90).DegToRad());
			// Singular values of [u v] = Rot(phi) · diag(s1, s2) · Rot(theta).
			double e = (u.X + v.Y) / 2, f = (u.X - v.Y) / 2, g = (u.Y + v.X) / 2, h = (u.Y - v.X) / 2;
			double q = CadMath.Hypot(e, h), rr = CadMath.Hypot(f, g);
			double s1 = q + rr, s2 = Math.Abs(q - rr);
			// A circle stays at its old angle; otherwise the angle follows the major axis.
			double phi = (rr.FloatEQ(0) || q.FloatEQ(0)) ? a0.DegToRad() : (Math.Atan2(h, e) + Math.Atan2(g, f)) / 2;
			double flat = s1 > 0 ? s2 / s1 : 1;
			double cosT = Math.Cos(phi), sinT = Math.Sin(phi);
			Func<CadPoint, double> map = dir =>
			{
				var p = u * dir.X + v * dir.Y;
				double lx = p.X * cosT + p.Y * sinT;
				double ly = -p.X * sinT + p.Y * cosT;
				return Math.Atan2(flat > 0 ? ly / flat : 0, lx).RadToDeg360();
			};
			return (m * c0, s1, flat, phi.RadToDeg360(), map);
		}
	}
}
