/*
 * Models drawing scales and paper sheet sizes. PaperScale pairs a display label with a ratio.
 * PaperScaleManager keeps a fixed table ordered from largest to smallest ratio and maps any ratio
 * to a table entry or a newly built one. PaperSize is a read-only named width and height compared
 * by value.
 */
using CadMath2D;

using System;
using System.Linq;

namespace PreCad.Document
{
	public class PaperScale
	{
		public string Name
		{
			get;
			set;
		} = "1:1";
		public double Scale
		{
			get;
			set;
		} = 1;

		public PaperScale() {}
		public PaperScale(string name, double scale)
		{
			Name	= name;
			Scale	= scale;
		}
		public override string ToString()
		{
			return Name;
		}

	}
	internal static class PaperScaleManager
	{
		public static PaperScale[] PaperScales
		{
			get { return scales; }
		}

		#region プライベート
		public static readonly PaperScale[] scales = new PaperScale[]{
				new PaperScale("5:1", 5),
				new PaperScale("2:1", 2),
				new PaperScale("1:1", 1),
				new PaperScale("1:2", 0.5),
				new PaperScale("1:5", 0.2),
				new PaperScale("1:10", 0.1),
				new PaperScale("1:20", 0.05),
				new PaperScale("1:50", 0.02),
				new PaperScale("1:100", 0.01),
				new PaperScale("1:200", 0.005),
				new PaperScale("1:500", 0.002),
				new PaperScale("1:1000", 0.001),
			};

		/// <summary>
		/// Matches with CadMath.FloatEQ rather than ==, so a ratio off by rounding still finds its
		/// entry; an unmatched 0.25 gets the label ".25", since "#.####" drops the leading zero.
		/// </summary>
		public static PaperScale GetScale(double scale)
		{
			var s = scales.FirstOrDefault(it => CadMath.FloatEQ(it.Scale, scale));

			if (s == null)
				return new PaperScale($"{scale:#.####}", scale);

			return s;
		}
		/// <summary>
		/// Because the table is descending, the first entry at or below the input is the largest
		/// standard scale not exceeding it, e.g. 0.3 gives "1:5"; inputs under 0.001 match nothing.
		/// </summary>
		public static PaperScale GetNearScale(double scale)
		{
			var s = scales.FirstOrDefault(it => CadMath.FloatLE(it.Scale, scale));

			if (s == null)
				return new PaperScale($"{scale:#.####}", scale);

			return s;
		}
		#endregion
	}

	public class PaperSize
	{
		public string Name { get; }
		public readonly double Width;
		public readonly double Height;
		internal PaperSize(string name, double width, double height)
		{
			Name	= name;
			Width	= width;
			Height	= height;
		}
		public CadSize GetSize()
		{
			return new CadSize(Width, Height);
		}
		public override string ToString()
		{
			return $"{Name} {Width} x {Height}";
		}

		#region インターフェースの実装
		/// <summary>
		/// Widths and heights are compared exactly, and GetHashCode combines the same three fields.
		/// </summary>
		public override bool Equals(object obj)
		{
			var p = obj as PaperSize;

			return
				(p != null) &&
				(Name == p.Name)&&
				(Width == p.Width)&&
				(Height == p.Height);
		}
		public override int GetHashCode()
		{
			return HashCode.Combine(Name, Width, Height);
		}
		#endregion
	}
}
