using System.Globalization;

namespace CadMath2D
{
	/// <summary>
	/// A point or vector on the paper, Y axis up. The instance methods named as verbs
	/// (Set, Rotate, Unit, Magnify, Offset, Negative) change this point; Copy, the *Point
	/// methods, Pole and the operators return new points.
	/// </summary>
	public class CadPoint
	{
		public double X { get; set; }
		public double Y { get; set; }

		public CadPoint() { }
		public CadPoint(double x, double y) { X = x; Y = y; }

		public void Set(CadPoint p) { X = p.X; Y = p.Y; }
		public void Set(double x, double y) { X = x; Y = y; }
		public CadPoint Copy() => new CadPoint(X, Y);

		public static bool PointEQ(CadPoint a, CadPoint b) => PointEQ(a, b, CadMath.COMPARE_EPSILON);
		public static bool PointEQ(CadPoint a, CadPoint b, double eps) => Math.Abs(a.X - b.X) <= eps && Math.Abs(a.Y - b.Y) <= eps;

		public static double Dot(CadPoint a, CadPoint b) => a.X * b.X + a.Y * b.Y;
		/// <summary>Positive when b lies counter-clockwise (left) of a.</summary>
		public static double Cross(CadPoint a, CadPoint b) => a.X * b.Y - a.Y * b.X;

		public static CadPoint Pole(double rad) => new CadPoint(Math.Cos(rad), Math.Sin(rad));
		public static CadPoint Pole(double r, double rad) => new CadPoint(r * Math.Cos(rad), r * Math.Sin(rad));
		/// <summary>Point at parameter angle rad on the axis-aligned ellipse of radius r (X) and r * flatness (Y) about p0.</summary>
		public static CadPoint Pole(CadPoint p0, double r, double flatness, double rad)
			=> new CadPoint(p0.X + r * Math.Cos(rad), p0.Y + r * flatness * Math.Sin(rad));

		public void Rotate(double rad)
		{
			double c = Math.Cos(rad), s = Math.Sin(rad);
			Set(X * c - Y * s, X * s + Y * c);
		}
		public void Rotate(CadPoint center, double rad)
		{
			double cx = center.X, cy = center.Y;
			Offset(-cx, -cy);
			Rotate(rad);
			Offset(cx, cy);
		}
		public CadPoint RotatePoint(double rad) { var p = Copy(); p.Rotate(rad); return p; }
		public CadPoint RotatePoint(CadPoint center, double rad) { var p = Copy(); p.Rotate(center, rad); return p; }
		public void Rotate90() => Set(-Y, X);
		public void RotateM90() => Set(Y, -X);
		public CadPoint Rotate90Point() => new CadPoint(-Y, X);

		public double Hypot() => Math.Sqrt(X * X + Y * Y);

		public void Magnify(double m) => Magnify(m, m);
		public void Magnify(double mx, double my) { X *= mx; Y *= my; }
		public void Magnify(CadPoint center, double mx, double my)
			=> Set(center.X + (X - center.X) * mx, center.Y + (Y - center.Y) * my);

		/// <summary>Makes this a unit vector; a zero vector stays zero.</summary>
		public void Unit()
		{
			double h = Hypot();
			if (h > 0) Set(X / h, Y / h);
		}
		public CadPoint UnitPoint() { var p = Copy(); p.Unit(); return p; }

		public void Offset(CadPoint d) { X += d.X; Y += d.Y; }
		public void Offset(double dx, double dy) { X += dx; Y += dy; }
		public void Negative() => Set(-X, -Y);

		/// <summary>Direction in radians, (-π, π].</summary>
		public double GetAngle() => Math.Atan2(Y, X);
		/// <summary>Direction in degrees, [0, 360).</summary>
		public double GetAngle360() => CadMath.RadToDeg360(GetAngle());

		public bool IsZero() => X.FloatEQ(0) && Y.FloatEQ(0);
		public bool IsFinite() => double.IsFinite(X) && double.IsFinite(Y);

		public static CadPoint operator +(CadPoint a, CadPoint b) => new CadPoint(a.X + b.X, a.Y + b.Y);
		public static CadPoint operator -(CadPoint a, CadPoint b) => new CadPoint(a.X - b.X, a.Y - b.Y);
		public static CadPoint operator -(CadPoint a) => new CadPoint(-a.X, -a.Y);
		public static CadPoint operator *(CadPoint a, double k) => new CadPoint(a.X * k, a.Y * k);
		public static CadPoint operator /(CadPoint a, double k) => new CadPoint(a.X / k, a.Y / k);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
	}
}
