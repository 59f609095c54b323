namespace CadMath2D
{
	/// <summary>
	/// Scalar helpers: tolerance comparisons and angle conversions.
	/// Angles in radians unless the name says Deg; degrees are normalized to [0, 360).
	/// </summary>
	public static class CadMath
	{
		/// <summary>Default tolerance of every geometric comparison (paper millimetres).</summary>
		public const double COMPARE_EPSILON = 1e-6;

		public static bool FloatEQ(this double a, double b) => Math.Abs(a - b) <= COMPARE_EPSILON;
		public static bool FloatNE(this double a, double b) => !FloatEQ(a, b);
		public static bool FloatLT(this double a, double b) => a < b - COMPARE_EPSILON;
		public static bool FloatLE(this double a, double b) => a <= b + COMPARE_EPSILON;
		public static bool FloatGT(this double a, double b) => a > b + COMPARE_EPSILON;

		public static double DegToRad(this double deg) => deg * Math.PI / 180.0;
		public static double RadToDeg(this double rad) => rad * 180.0 / Math.PI;
		public static double RadToDeg360(this double rad) => NormalizeAngle360(RadToDeg(rad));

		/// <summary>Wraps an angle in degrees into [0, 360).</summary>
		public static double NormalizeAngle360(this double deg)
		{
			double a = deg % 360.0;
			if (a < 0) a += 360.0;
			if (a >= 360.0 || FloatEQ(a, 360.0)) a = 0;
			return a;
		}

		/// <summary>a - b in degrees, wrapped into [0, 360): the counter-clockwise sweep from b to a.</summary>
		public static double SubtractAngleDeg(double a, double b) => NormalizeAngle360(a - b);

		public static double Hypot(double x, double y) => Math.Sqrt(x * x + y * y);
	}
}
