using CadMath2D.Parameters;
using Clipper2Lib;

namespace CadMath2D.Path
{
	/// <summary>Boolean operations on two polygons.</summary>
	public static class BooleanOperation
	{
		public enum Operation
		{
			AND,
			OR,
			/// <summary>The first polygon minus the second.</summary>
			SUB,
			XOR,
		}

		/// <summary>
		/// a op b, each polygon closed implicitly and filled even-odd. Returns the outlines of the
		/// result (new points, the start not repeated): outer ones counter-clockwise, holes clockwise,
		/// so that they fill even-odd. Empty when nothing is left.
		/// </summary>
		public static List<List<CadPoint>> DoBooleanOperation(IReadOnlyList<CadPoint> a, IReadOnlyList<CadPoint> b, Operation op)
			=> Run(new[] { a }, new[] { b }, op);

		/// <summary>DoBooleanOperation for regions given as several outlines each, filled even-odd.</summary>
		internal static List<List<CadPoint>> Run(IEnumerable<IReadOnlyList<CadPoint>> a, IEnumerable<IReadOnlyList<CadPoint>> b, Operation op)
		{
			var ct = op switch
			{
				Operation.AND => ClipType.Intersection,
				Operation.OR => ClipType.Union,
				Operation.SUB => ClipType.Difference,
				_ => ClipType.Xor,
			};
			return Clipper.BooleanOp(ct, ClipperBridge.ToPaths(a), ClipperBridge.ToPaths(b), FillRule.EvenOdd, ClipperBridge.Precision)
				.Select(p => p.Select(q => new CadPoint(q.x, q.y)).ToList())
				.ToList();
		}
	}

	/// <summary>Boolean operations on two paths.</summary>
	public static class BooleanOperation3
	{
		/// <summary>The same members, in the same order, as BooleanOperation.Operation.</summary>
		public enum Operation
		{
			AND,
			OR,
			/// <summary>The first path minus the second.</summary>
			SUB,
			XOR,
		}

		/// <summary>Steps per Bézier curve when the paths are flattened.</summary>
		private const int FlattenDiv = 32;

		/// <summary>
		/// a op b, each path being the even-odd fill of its sub-paths taken as closed outlines, curves
		/// flattened into FlattenDiv steps. Returns a new path of closed polygonal sub-paths (outer
		/// outlines counter-clockwise, holes clockwise); empty when nothing is left.
		/// </summary>
		public static List<IPathElement> DoBooleanOperation(IReadOnlyList<IPathElement> a, IReadOnlyList<IPathElement> b, Operation op)
		{
			var loops = BooleanOperation.Run(
				PathConverter.PathToPolylineList(a, FlattenDiv),
				PathConverter.PathToPolylineList(b, FlattenDiv),
				(BooleanOperation.Operation)op);
			return PathMaker.CreatePathList(pm => loops.ForEach(l => pm.AddPolyline(l, true)));
		}
	}

	/// <summary>Hands point lists to Clipper2's double API and back.</summary>
	internal static class ClipperBridge
	{
		/// <summary>Decimal places Clipper keeps: finer than COMPARE_EPSILON would be noise.</summary>
		internal const int Precision = 6;

		internal static PathsD ToPaths(IEnumerable<IReadOnlyList<CadPoint>> polys)
			=> new(polys.Select(p => new PathD(p.Select(q => new PointD(q.X, q.Y)))));

		/// <summary>
		/// The pieces of the segments that lie inside the even-odd fill of the closed loops, as new
		/// lines; pieces of no length are left out.
		/// </summary>
		internal static List<LineParameter> ClipSegments(PathsD loops, IEnumerable<(CadPoint P0, CadPoint P1)> segments)
		{
			var c = new ClipperD(Precision);
			c.AddClip(loops);
			c.AddOpenSubject(ToPaths(segments.Select(s => new[] { s.P0, s.P1 })));
			var closed = new PathsD();
			var open = new PathsD();
			c.Execute(ClipType.Intersection, FillRule.EvenOdd, closed, open);
			return open
				.Where(o => o.Count >= 2)
				.Select(o => new LineParameter(o[0].x, o[0].y, o[^1].x, o[^1].y))
				.Where(l => !CadPoint.PointEQ(l.P0, l.P1))
				.ToList();
		}
	}
}
