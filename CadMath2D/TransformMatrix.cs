namespace CadMath2D
{
	/// <summary>
	/// A 2-D affine transform: x' = A·x + C·y + Tx, y' = B·x + D·y + Ty.
	/// Scale and Rotate apply their transform after the one the matrix already holds.
	/// </summary>
	public class TransformMatrix
	{
		public enum ShearType
		{
			/// <summary>X moves by y·tan(angle); Y is kept.</summary>
			HorzontalPreserveHeight,
		}

		public double A { get; set; } = 1;
		public double B { get; set; }
		public double C { get; set; }
		public double D { get; set; } = 1;
		public double Tx { get; set; }
		public double Ty { get; set; }

		/// <summary>The identity.</summary>
		public TransformMatrix() { }
		public TransformMatrix(double a, double b, double c, double d, double tx, double ty)
		{
			A = a; B = b; C = c; D = d; Tx = tx; Ty = ty;
		}

		public TransformMatrix Copy() => new TransformMatrix(A, B, C, D, Tx, Ty);
		public Matrix2D ToMatrix2D() => new Matrix2D(A, B, C, D);

		/// <summary>Applies this first, then n.</summary>
		private void Append(TransformMatrix n)
		{
			double a = n.A * A + n.C * B, b = n.B * A + n.D * B;
			double c = n.A * C + n.C * D, d = n.B * C + n.D * D;
			double tx = n.A * Tx + n.C * Ty + n.Tx, ty = n.B * Tx + n.D * Ty + n.Ty;
			A = a; B = b; C = c; D = d; Tx = tx; Ty = ty;
		}

		public void Scale(double sx, double sy) => Append(CreateScaleMatrix(sx, sy));
		public void Rotate(double rad) => Append(CreateRotateMatrix(new CadPoint(), rad));

		public static TransformMatrix CreateOffsetMatrix(double dx, double dy) => new TransformMatrix(1, 0, 0, 1, dx, dy);
		public static TransformMatrix CreateScaleMatrix(double sx, double sy) => new TransformMatrix(sx, 0, 0, sy, 0, 0);
		public static TransformMatrix CreateScaleMatrix(CadPoint p0, double sx, double sy)
			=> new TransformMatrix(sx, 0, 0, sy, p0.X - sx * p0.X, p0.Y - sy * p0.Y);
		/// <summary>Rotation by rad, counter-clockwise, about p0.</summary>
		public static TransformMatrix CreateRotateMatrix(CadPoint p0, double rad)
		{
			double c = Math.Cos(rad), s = Math.Sin(rad);
			return new TransformMatrix(c, s, -s, c, p0.X - (c * p0.X - s * p0.Y), p0.Y - (s * p0.X + c * p0.Y));
		}
		/// <summary>
		/// Shear about the origin by rad. With keepBasisLength the sheared Y axis keeps its length
		/// (y' = y·cos, x' = x + y·sin); otherwise the height is kept (x' = x + y·tan).
		/// </summary>
		public static TransformMatrix CreateShearMatrix(double rad, ShearType t, bool keepBasisLength)
		{
			return keepBasisLength
				? new TransformMatrix(1, 0, Math.Sin(rad), Math.Cos(rad), 0, 0)
				: new TransformMatrix(1, 0, Math.Tan(rad), 1, 0, 0);
		}

		public static CadPoint operator *(TransformMatrix m, CadPoint p)
			=> new CadPoint(m.A * p.X + m.C * p.Y + m.Tx, m.B * p.X + m.D * p.Y + m.Ty);
	}

	/// <summary>The linear 2×2 part of a transform, in the same element order as TransformMatrix.</summary>
	public class Matrix2D
	{
		public class DecompositionResult
		{
			/// <summary>Rotation in radians, counter-clockwise.</summary>
			public double AngleRad { get; set; }
			/// <summary>Scale along X; negative when the X axis is flipped.</summary>
			public double Mx { get; set; }
			/// <summary>Scale along Y; negative when the Y axis is flipped.</summary>
			public double My { get; set; }
		}

		public double A { get; }
		public double B { get; }
		public double C { get; }
		public double D { get; }

		public Matrix2D(double a, double b, double c, double d) { A = a; B = b; C = c; D = d; }

		/// <summary>
		/// Splits the matrix into a rotation and axis scales (rotation after scaling); a mirror is
		/// given as a negative My. Null when the matrix is singular.
		/// </summary>
		public DecompositionResult? Decomposition()
		{
			double det = A * D - B * C;
			double mx = CadMath.Hypot(A, B);
			if (det.FloatEQ(0) || mx.FloatEQ(0)) return null;
			return new DecompositionResult { AngleRad = Math.Atan2(B, A), Mx = mx, My = det / mx };
		}

		public static CadPoint operator *(Matrix2D m, CadPoint p) => new CadPoint(m.A * p.X + m.C * p.Y, m.B * p.X + m.D * p.Y);
	}
}
