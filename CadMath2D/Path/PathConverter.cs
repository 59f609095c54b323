using CadMath2D.Curves;

namespace CadMath2D.Path
{
	/// <summary>Turns paths into point lists: polylines, one polygon, or Bézier chains.</summary>
	public static class PathConverter
	{
		/// <summary>
		/// One polyline (new points) per sub-path that has segments, each curve divided into div steps;
		/// a curve whose handles sit on its ends is straight and gives only its end. A closed sub-path
		/// ends with its start repeated (once). Empty when the path has no segment.
		/// </summary>
		public static List<List<CadPoint>> PathToPolylineList(IReadOnlyList<IPathElement> path, int div)
		{
			var w = new Flattener(div);
			PathHelper.WalkPath(path, w);
			return w.Lists;
		}

		/// <summary>
		/// All sub-paths flattened (see PathToPolylineList) and joined into one polygon whose even-odd
		/// fill is theirs, through bridges walked there and back. A path with no closed outline of
		/// three points gives its points as they come; empty when it has none.
		/// </summary>
		public static List<CadPoint> PathToSinglePolygon(IReadOnlyList<IPathElement> path, int div)
		{
			var lists = PathToPolylineList(path, div);
			return PolylineHelper.PolygonsToSinglePolygon(lists) ?? lists.SelectMany(l => l).ToList();
		}

		/// <summary>
		/// One Bézier chain (3n+1 new points) per sub-path: a straight segment becomes a curve with its
		/// handles on its ends, and a closed sub-path gets its closing edge so as well. A sub-path
		/// without segments gives its start alone.
		/// </summary>
		public static List<List<CadPoint>> PathToBezierList(IReadOnlyList<IPathElement> path)
		{
			var w = new Flattener(0);
			PathHelper.WalkPath(path, w);
			return w.Lists;
		}

		/// <summary>
		/// Collects each sub-path as points: flattened into div steps per curve, or, for div 0, as a
		/// Bézier chain with lines as straight curves.
		/// </summary>
		private class Flattener : PathHelper.IPathWalker
		{
			private readonly int mDiv;
			private List<CadPoint> mPts = new();
			public List<List<CadPoint>> Lists { get; } = new();

			public Flattener(int div) { mDiv = div; }

			private bool AsBezier => mDiv <= 0;

			public bool OnInitialize() => true;

			public bool OnStart(CadPoint p)
			{
				mPts = new List<CadPoint> { p.Copy() };
				return true;
			}

			public bool OnLine(CadPoint current, CadPoint next)
			{
				if (AsBezier) mPts.AddRange(new[] { current.Copy(), next.Copy(), next.Copy() });
				else mPts.Add(next.Copy());
				return true;
			}

			public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3)
			{
				if (AsBezier) mPts.AddRange(new[] { p1.Copy(), p2.Copy(), p3.Copy() });
				else if (CadPoint.PointEQ(current, p1) && CadPoint.PointEQ(p2, p3)) mPts.Add(p3.Copy());
				else mPts.AddRange(Beziers.CreateBezier3(current, p1, p2, p3, mDiv, false));
				return true;
			}

			public bool OnEnd(CadPoint current, CadPoint start, bool isClosed)
			{
				if (isClosed && !CadPoint.PointEQ(current, start)) OnLine(current, start);
				if (AsBezier || mPts.Count > 1) Lists.Add(mPts);
				mPts = new();
				return true;
			}
		}
	}
}
