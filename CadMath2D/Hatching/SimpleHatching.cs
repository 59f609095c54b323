using CadMath2D.Parameters;
using CadMath2D.Path;
using Clipper2Lib;

namespace CadMath2D.Hatching
{
	/// <summary>
	/// Parallel hatch lines clipped to a region: the even-odd fill of closed loops, so loops inside
	/// the outline are holes.
	/// </summary>
	public class SimpleHatching
	{
		private readonly PathsD mLoops;
		private readonly CadRect mBounds;
		private readonly CadPoint mP0;
		private readonly double mAngleDeg;

		/// <summary>lines are the loops (each closed implicitly); the hatch lines run through p0 at angleDeg degrees.</summary>
		public SimpleHatching(IReadOnlyList<IReadOnlyList<CadPoint>> lines, CadPoint p0, double angleDeg)
		{
			mLoops = ClipperBridge.ToPaths(lines);
			mBounds = CadRect.GetBounds(lines.SelectMany(l => l));
			mP0 = p0.Copy();
			mAngleDeg = angleDeg;
		}

		/// <summary>
		/// The pieces inside the region of the lines at angleDeg spaced pitch apart, one of them lying
		/// start away from p0 towards the left of the direction; each piece runs along the direction.
		/// Ordered line by line from the right. Empty when pitch is not positive or the region is empty.
		/// </summary>
		public List<LineParameter> CreateHatching(double pitch, double start)
		{
			var result = new List<LineParameter>();
			if (pitch.FloatLE(0) || mLoops.Count == 0) return result;
			var u = CadPoint.Pole(mAngleDeg.DegToRad());
			var n = u.Rotate90Point();
			var corners = mBounds.GetVertices().Select(c => c - mP0).ToList();
			double smin = corners.Min(c => CadPoint.Dot(c, u)) - 1, smax = corners.Max(c => CadPoint.Dot(c, u)) + 1;
			double dmin = corners.Min(c => CadPoint.Dot(c, n)), dmax = corners.Max(c => CadPoint.Dot(c, n));
			var segments = new List<(CadPoint, CadPoint)>();
			for (double k = Math.Ceiling((dmin - start) / pitch); start + k * pitch <= dmax; k++)
			{
				var o = mP0 + n * (start + k * pitch);
				segments.Add((o + u * smin, o + u * smax));
			}
			foreach (var l in ClipperBridge.ClipSegments(mLoops, segments))
			{
				if (CadPoint.Dot(l.P1 - l.P0, u) < 0) (l.P0, l.P1) = (l.P1, l.P0);
				result.Add(l);
			}
			return result.OrderBy(l => CadPoint.Dot(l.P0 - mP0, n)).ThenBy(l => CadPoint.Dot(l.P0 - mP0, u)).ToList();
		}
	}
}
