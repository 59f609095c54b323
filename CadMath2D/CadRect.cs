namespace CadMath2D
{
	/// <summary>
	/// An axis-aligned rectangle, Y axis up: Bottom is the minimum Y and Top the maximum once sorted.
	/// Spread, Set, Sort, Inflate, Offset and Magnify change this rectangle.
	/// </summary>
	public class CadRect
	{
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }

		public CadRect() { }
		/// <summary>The rectangle with these edges, as given (not sorted).</summary>
		public CadRect(double left, double bottom, double right, double top) => Set(left, bottom, right, top);
		/// <summary>The rectangle with opposite corners p0 and p1, in either order (sorted).</summary>
		public CadRect(CadPoint p0, CadPoint p1) : this(Math.Min(p0.X, p1.X), Math.Min(p0.Y, p1.Y), Math.Max(p0.X, p1.X), Math.Max(p0.Y, p1.Y)) { }
		/// <summary>The square of half-size radius around center.</summary>
		public CadRect(CadPoint center, double radius) : this(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius) { }
		/// <summary>The rectangle whose bottom-left corner is p, with the given size.</summary>
		public CadRect(CadPoint p, CadSize size) : this(p.X, p.Y, p.X + size.Width, p.Y + size.Height) { }

		public double Width() => Right - Left;
		public double Height() => Top - Bottom;
		public CadPoint Center() => new CadPoint((Left + Right) / 2, (Bottom + Top) / 2);
		public CadPoint GetCenter() => Center();
		public CadRect Copy() => new CadRect(Left, Bottom, Right, Top);

		public CadPoint TopLeft() => new CadPoint(Left, Top);
		public CadPoint TopRight() => new CadPoint(Right, Top);
		public CadPoint BottomLeft() => new CadPoint(Left, Bottom);
		public CadPoint BottomRight() => new CadPoint(Right, Bottom);

		public void Set(CadRect r) => Set(r.Left, r.Bottom, r.Right, r.Top);
		public void Set(double left, double bottom, double right, double top)
		{
			Left = left;
			Bottom = bottom;
			Right = right;
			Top = top;
		}

		/// <summary>Grows this rectangle to hold r as well.</summary>
		public void Spread(CadRect r)
		{
			Left = Math.Min(Left, r.Left);
			Bottom = Math.Min(Bottom, r.Bottom);
			Right = Math.Max(Right, r.Right);
			Top = Math.Max(Top, r.Top);
		}
		/// <summary>Grows this rectangle to hold p as well.</summary>
		public void Spread(CadPoint p)
		{
			Left = Math.Min(Left, p.X);
			Bottom = Math.Min(Bottom, p.Y);
			Right = Math.Max(Right, p.X);
			Top = Math.Max(Top, p.Y);
		}

		public bool Contains(CadPoint p)
			=> Left.FloatLE(p.X) && p.X.FloatLE(Right) && Bottom.FloatLE(p.Y) && p.Y.FloatLE(Top);
		/// <summary>True when r lies wholly inside this rectangle.</summary>
		public bool Contains(CadRect r)
			=> Left.FloatLE(r.Left) && r.Right.FloatLE(Right) && Bottom.FloatLE(r.Bottom) && r.Top.FloatLE(Top);

		public bool IsIntersect(CadRect r)
			=> Left.FloatLE(r.Right) && r.Left.FloatLE(Right) && Bottom.FloatLE(r.Top) && r.Bottom.FloatLE(Top);
		/// <summary>True when the square of half-size radius around p touches this rectangle.</summary>
		public bool IsIntersect(CadPoint p, double radius) => IsIntersect(new CadRect(p, radius));

		/// <summary>True while all four edges are still zero, as a new rectangle has them.</summary>
		public bool IsNull() => Left == 0 && Bottom == 0 && Right == 0 && Top == 0;
		/// <summary>True when the rectangle has no area.</summary>
		public bool IsEmpty() => Width().FloatEQ(0) || Height().FloatEQ(0);

		public CadRect GetInflatedRect(double dx, double dy)
		{
			var r = Copy();
			r.Inflate(dx, dy);
			return r;
		}
		public void Inflate(double dx, double dy) => Set(Left - dx, Bottom - dy, Right + dx, Top + dy);

		/// <summary>The corners counter-clockwise from the bottom-left one.</summary>
		public List<CadPoint> GetVertices() => new() { BottomLeft(), BottomRight(), TopRight(), TopLeft() };

		/// <summary>Orders the edges so that Left ≤ Right and Bottom ≤ Top.</summary>
		public void Sort()
		{
			if (Left > Right) (Left, Right) = (Right, Left);
			if (Bottom > Top) (Bottom, Top) = (Top, Bottom);
		}

		/// <summary>
		/// Grows this rectangle to the bounds of itself rotated by rad about p, and returns it.
		/// </summary>
		public CadRect SpreadRectByRotate(CadPoint p, double rad)
		{
			var r = GetBounds(GetVertices().Select(v => v.RotatePoint(p, rad)));
			Spread(r);
			return this;
		}

		public void Offset(CadPoint d) => Offset(d.X, d.Y);
		public void Offset(double dx, double dy) => Set(Left + dx, Bottom + dy, Right + dx, Top + dy);
		public CadRect OffsetRect(CadPoint d)
		{
			var r = Copy();
			r.Offset(d);
			return r;
		}

		/// <summary>Scales the rectangle about c; a negative factor leaves it unsorted.</summary>
		public void Magnify(CadPoint c, double mx, double my)
			=> Set(c.X + (Left - c.X) * mx, c.Y + (Bottom - c.Y) * my, c.X + (Right - c.X) * mx, c.Y + (Top - c.Y) * my);

		/// <summary>The point at fractions (rx, ry) of the width and height from the bottom-left corner.</summary>
		public CadPoint GetInternalPoint(double rx, double ry) => new CadPoint(Left + Width() * rx, Bottom + Height() * ry);

		public static CadRect GetBounds(IEnumerable<CadPoint> pts)
		{
			CadRect? r = null;
			foreach (var p in pts)
			{
				if (r == null) r = new CadRect(p.X, p.Y, p.X, p.Y);
				else r.Spread(p);
			}
			return r ?? new CadRect();
		}
	}
}
