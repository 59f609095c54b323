using CadMath2D.Parameters;
using CadMath2D.Path;
using Clipper2Lib;

namespace CadMath2D.Hatching
{
	/// <summary>
	/// A tile of line segments repeated over a region and clipped to it: the even-odd fill of closed
	/// loops, so loops inside the outline are holes.
	/// </summary>
	public class PatternHatching
	{
		private readonly PathsD mLoops;
		private readonly CadRect mBounds;
		private readonly List<LineParameter> mPattern;

		/// <summary>lines are the loops (each closed implicitly); pattern holds the tile's segments relative to its origin.</summary>
		public PatternHatching(IReadOnlyList<IReadOnlyList<CadPoint>> lines, List<LineParameter> pattern)
		{
			mLoops = ClipperBridge.ToPaths(lines);
			mBounds = CadRect.GetBounds(lines.SelectMany(l => l));
			mPattern = pattern;
		}

		/// <summary>
		/// The pattern placed at p + i·ax + j·ay for every whole i, j whose copy reaches the region,
		/// cut to the region: the pieces as new lines. Empty when ax and ay are parallel (or zero), or
		/// the region or the pattern is empty.
		/// </summary>
		public List<LineParameter> CreateHatching(CadPoint p, CadPoint ax, CadPoint ay)
		{
			double det = CadPoint.Cross(ax, ay);
			if (mLoops.Count == 0 || mPattern.Count == 0 || Math.Abs(det) <= CadMath.COMPARE_EPSILON * ax.Hypot() * ay.Hypot())
			{
				return new List<LineParameter>();
			}
			// Coordinates of v in the tile lattice: v = i·ax + j·ay.
			(double i, double j) Lattice(CadPoint v) => (CadPoint.Cross(v, ay) / det, CadPoint.Cross(ax, v) / det);
			var region = mBounds.GetVertices().Select(c => Lattice(c - p)).ToList();
			var tile = mPattern.SelectMany(l => new[] { Lattice(l.P0), Lattice(l.P1) }).ToList();
			int i0 = (int)Math.Floor(region.Min(c => c.i) - tile.Max(c => c.i)), i1 = (int)Math.Ceiling(region.Max(c => c.i) - tile.Min(c => c.i));
			int j0 = (int)Math.Floor(region.Min(c => c.j) - tile.Max(c => c.j)), j1 = (int)Math.Ceiling(region.Max(c => c.j) - tile.Min(c => c.j));
			var segments = new List<(CadPoint, CadPoint)>();
			for (int i = i0; i <= i1; i++)
			{
				for (int j = j0; j <= j1; j++)
				{
					var o = p + ax * i + ay * j;
					segments.AddRange(mPattern.Select(l => (o + l.P0, o + l.P1)));
				}
			}
			return ClipperBridge.ClipSegments(mLoops, segments);
		}
	}
}
