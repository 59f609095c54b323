/*
 * Checks the CadMath2D path code with tests that build paths through PathMaker.CreatePathList or
 * polygons through the local helpers, run one operation and compare counts, points or signed
 * areas. SamplePath feeds the walking and flattening tests. RecordingWalker logs every callback as
 * text and keeps each point it is handed. It also returns false once its log reaches StopAfter
 * entries, which the walk test uses to stop a walk. Area turns each result polygon into a signed
 * number, so hole orientation and boolean results are checked in one step.
 */
using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Hatching;
using CadMath2D.Parameters;
using CadMath2D.Path;
using Xunit;
using static PreCad.Tests.CadMath2DTests.Geo;

namespace PreCad.Tests.CadMath2DTests
{
	/// <summary>Paths: walking, flattening, building, searching, chaining, boolean operations and hatching.</summary>
	public class PathTests
	{
		/// <summary>
		/// Pairs up a flat coordinate list: Pts(0,0, 2,0) gives (0,0) and (2,0); an odd trailing
		/// value is dropped by the integer division.
		/// </summary>
		private static List<CadPoint> Pts(params double[] xy)
			=> Enumerable.Range(0, xy.Length / 2).Select(i => new CadPoint(xy[2 * i], xy[2 * i + 1])).ToList();

		/// <summary>
		/// Corners run counter-clockwise when x1 &gt; x0 and y1 &gt; y0, so Area(Square(0,0,10,10))
		/// is +100, and the reversed list gives -100.
		/// </summary>
		private static List<CadPoint> Square(double x0, double y0, double x1, double y1) => Pts(x0, y0, x1, y0, x1, y1, x0, y1);

		/// <summary>Signed shoelace area (counter-clockwise positive) of a polygon closed implicitly.</summary>
		private static double Area(IReadOnlyList<CadPoint> p)
			=> Enumerable.Range(0, p.Count).Sum(i => CadPoint.Cross(p[i], p[(i + 1) % p.Count])) / 2;

		private class RecordingWalker : PathHelper.IPathWalker
		{
			public readonly List<string> Log = new();
			public readonly List<CadPoint> Seen = new();
			/// <summary>
			/// int.MaxValue lets the walk run to its end; a smaller value makes the callback that
			/// adds entry number StopAfter return false.
			/// </summary>
			public int StopAfter = int.MaxValue;
			private bool Note(string s, params CadPoint[] pts)
			{
				// The colon is written even when no point is passed, which is why the expected log
				// holds "init:".
				Log.Add(s + ":" + string.Join(" ", pts.Select(p => p.ToString())));
				// Stores the point references it is handed, so the walk test can compare them by
				// identity with ReferenceEquals.
				Seen.AddRange(pts);
				// Checked after adding, so with StopAfter = 3 the third callback returns false and
				// the log holds exactly three entries.
				return Log.Count < StopAfter;
			}
			public bool OnInitialize() => Note("init");
			public bool OnStart(CadPoint p) => Note("start", p);
			public bool OnLine(CadPoint current, CadPoint next) => Note("line", current, next);
			public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3) => Note("bez", current, p1, p2, p3);
			/// <summary>
			/// The tag is endC or endO from isClosed, followed by the current point and the subpath
			/// start, for example "endC:2,2 0,0".
			/// </summary>
			public bool OnEnd(CadPoint current, CadPoint start, bool isClosed) => Note("end" + (isClosed ? "C" : "O"), current, start);
		}

		/// <summary>
		/// Subpath one runs from (0,0) to (2,0), then a curve with handles (3,0) and (3,1) to
		/// (2,2), closed back to (0,0); subpath two runs from (5,5) to (6,5).
		/// </summary>
		private static List<IPathElement> SamplePath() => PathMaker.CreatePathList(pm =>
		{
			pm.BeginPath(new CadPoint(0, 0));
			pm.AddLine(new CadPoint(2, 0));
			pm.AddBezier(new CadPoint(3, 0), new CadPoint(3, 1), new CadPoint(2, 2));
			pm.EndPath(true);
			pm.BeginPath(new CadPoint(5, 5));
			pm.AddLine(new CadPoint(6, 5));
			// Left open: CreatePathList ends it, not closed.
		});

		[Fact]
		public void WalkPathVisitsSegmentsInOrderWithTheElementsOwnPointsAndStopsOnFalse()
		{
			var path = SamplePath();
			var w = new RecordingWalker();
			// The expected log has one init, then for each subpath a start, one entry per element
			// with the current point first, and an end that carries the current point and the
			// subpath start.
			PathHelper.WalkPath(path, w);
			Assert.Equal(new[]
			{
				"init:", "start:0,0", "line:0,0 2,0", "bez:2,0 3,0 3,1 2,2", "endC:2,2 0,0",
				"start:5,5", "line:5,5 6,5", "endO:6,5 5,5",
			}, w.Log);
			// Editing a handed-over point edits the path (PathShape's edit handles rely on it).
			var bez = path.OfType<BezierPathElement>().Single();
			Assert.Contains(w.Seen, p => ReferenceEquals(p, bez.Points[1]));

			// The third callback is the first line; exactly three entries show that no callback
			// ran after it returned false.
			var stop = new RecordingWalker { StopAfter = 3 };
			PathHelper.WalkPath(path, stop);
			Assert.Equal(3, stop.Log.Count);
		}

		[Fact]
		public void FlatteningDividesCurvesAndEndsClosedSubpathsAtTheirStart()
		{
			// The expected counts read the 4 as four steps per curve, which puts the curve's t =
			// 0.5 point at index 3.
			var lists = PathConverter.PathToPolylineList(SamplePath(), 4);
			Assert.Equal(2, lists.Count);
			// start, line end, 4 curve steps, the start again.
			Assert.Equal(7, lists[0].Count);
			Assert.True(CadPoint.PointEQ(lists[0][^1], new CadPoint(0, 0)));
			Assert.True(CadPoint.PointEQ(lists[0][3], Beziers.GetBezier3Point(new CadPoint(2, 0), new CadPoint(3, 0), new CadPoint(3, 1), new CadPoint(2, 2), 0.5)));
			// The open subpath flattens to its two ends only, with no closing point added.
			Assert.Equal(2, lists[1].Count);

			var beziers = PathConverter.PathToBezierList(SamplePath());
			// Line, curve and closing edge: three curves, lines with their handles on their ends.
			Assert.Equal(10, beziers[0].Count);
			// Index trace: [0] is the start (0,0); the line is [1] (0,0), [2] (2,0), [3] (2,0);
			// the curve is [4] to [6]; the closing edge is [7] (2,2), [8] (0,0), [9] (0,0).
			Assert.True(CadPoint.PointEQ(beziers[0][1], new CadPoint(0, 0)) && CadPoint.PointEQ(beziers[0][2], new CadPoint(2, 0)));
			Assert.True(CadPoint.PointEQ(beziers[0][9], new CadPoint(0, 0)));

			// One polygon through bridges walked there and back: its area is that of the outline less the
			// clockwise hole.
			var single = PathConverter.PathToSinglePolygon(PathMaker.CreatePathList(pm =>
			{
				pm.AddPolyline(Square(0, 0, 10, 10), true);
				// The reversed square runs clockwise with Area -4, so the single polygon's signed
				// area is 100 - 4 = 96; the bridges are walked both ways and add nothing.
				pm.AddPolyline(Enumerable.Reverse(Square(2, 2, 4, 4)).ToList(), true);
			}), 4);
			Assert.Equal(96, Area(single), 9);
		}

		/// <summary>Flattened points of an arc drawn with PathMaker.AddArc from start to end.</summary>
		private static List<CadPoint> Arc(CadPoint start, CadPoint end, CurveConverter.ArcDirection d, double r = 1, double flatness = 1, double angle = 0)
		{
			// The subpath is left open, so Single() expects exactly one flattened polyline.
			var path = PathMaker.CreatePathList(pm =>
			{
				pm.BeginPath(start);
				pm.AddArc(r, end, d, flatness, angle);
			});
			return PathConverter.PathToPolylineList(path, 16).Single();
		}

		[Fact]
		public void AddArcPicksTheArcBySvgFlags()
		{
			var s = new CadPoint(1, 0);
			var e = new CadPoint(0, 1);
			bool Passes(List<CadPoint> pts, double x, double y) => pts.Any(p => CadPoint.PointEQ(p, new CadPoint(x, y), 1e-3));
			// Two unit circles pass through (1,0) and (0,1), centred at (0,0) and (1,1). LowerLeft
			// takes the short way round the origin through (h,h). UpperLeft goes the long way
			// round (1,1) through (2,1). LowerRight takes the short way round (1,1) through
			// (1-h,1-h). UpperRight goes the long way round the origin through (0,-1).
			double h = Math.Sqrt(0.5);
			// Lower = at most 180°, Left = counter-clockwise.
			Assert.True(Passes(Arc(s, e, CurveConverter.ArcDirection.LowerLeft), h, h));
			Assert.True(Passes(Arc(s, e, CurveConverter.ArcDirection.UpperLeft), 2, 1));
			Assert.True(Passes(Arc(s, e, CurveConverter.ArcDirection.LowerRight), 1 - h, 1 - h));
			Assert.True(Passes(Arc(s, e, CurveConverter.ArcDirection.UpperRight), 0, -1));
			var lr = Arc(s, e, CurveConverter.ArcDirection.LowerRight);
			// The last flattened point must be the given end itself.
			Assert.True(CadPoint.PointEQ(lr[^1], e));

			// On an ellipse (radius 2, flatness 0.5, turned 90°) the arc stays on the ellipse.
			var ell = Arc(new CadPoint(0, 2), new CadPoint(-1, 0), CurveConverter.ArcDirection.LowerLeft, 2, 0.5, 90);
			// Both ends lie on x² + y²/4 = 1, and every flattened point must stay on it and within
			// the quadrant x ≤ 0, y ≥ 0.
			Assert.All(ell, p => Assert.Equal(1, p.Y * p.Y / 4 + p.X * p.X, 2));
			Assert.True(ell.All(p => p.X <= 1e-9 && p.Y >= -1e-9));
		}

		[Fact]
		public void GetNearPointIndexesTheStartOfTheHitSegmentInTheHitElement()
		{
			var path = PathMaker.CreatePathList(pm =>
			{
				pm.BeginPath(new CadPoint(0, 0));
				pm.AddLine(new CadPoint(10, 0));
				pm.AddLine(new CadPoint(10, 10));
				pm.EndPath(true);
			});
			// (12,4) is 2 from the edge (10,0)-(10,10), so the nearest point is (10,4), and Index
			// names that edge's start in the returned points.
			var (np, pts) = PathHelper.GetNearPoint(path, new CadPoint(12, 4));
			Assert.NotNull(np);
			Assert.True(CadPoint.PointEQ(np!.P, new CadPoint(10, 4)));
			Assert.True(CadPoint.PointEQ(pts[np.Index], new CadPoint(10, 0)));
			// The closing edge counts too.
			var (nc, cpts) = PathHelper.GetNearPoint(path, new CadPoint(3, 6));
			// (3,6) is about 2.12 from the closing edge (10,10)-(0,0) and projects onto it at
			// (4.5,4.5); every other edge is at least 6 away.
			Assert.True(CadPoint.PointEQ(nc!.P, new CadPoint(4.5, 4.5)));
			Assert.True(CadPoint.PointEQ(cpts[nc.Index], new CadPoint(10, 10)));

			// A path with only a start has no segment, so the point part of the result is null.
			var startOnly = PathMaker.CreatePathList(pm => pm.BeginPath(new CadPoint(1, 1)));
			Assert.Null(PathHelper.GetNearPoint(startOnly, new CadPoint(0, 0)).Item1);
		}

		[Fact]
		public void ConnectedElementsChainWithReversedPiecesAndLoopsStayApart()
		{
			var a = new PathHelper.OpenShapeElement(new CadPoint(0, 0), new CadPoint(1, 0), "a");
			var b = new PathHelper.OpenShapeElement(new CadPoint(2, 0), new CadPoint(1, 0.01), "b");
			var c = new PathHelper.OpenShapeElement(new CadPoint(-1, 0), new CadPoint(0, 0), "c");
			var loop = new PathHelper.OpenShapeElement(new CadPoint(2, 0), new CadPoint(2, 0), "loop");
			var far = new PathHelper.OpenShapeElement(new CadPoint(9, 9), new CadPoint(8, 8), "far");
			// With tolerance 0.05, c ends at a's start, and b's end (1,0.01) is 0.01 from a's end.
			// The chain is therefore c, a and b reversed, running from (-1,0) to (2,0). loop also
			// touches (2,0), but it starts and ends there and is expected in a group of its own,
			// as is far.
			var groups = PathHelper.GetConnectedElementsList(new() { a, loop, b, far, c }, 0.05);

			Assert.Equal(3, groups.Count);
			var chain = groups.Single(g => g.Count == 3);
			for (int i = 0; i + 1 < chain.Count; i++)
			{
				Assert.True(CadPoint.PointEQ(chain[i].ElementEnd, chain[i + 1].ElementStart, 0.05));
			}
			Assert.True(CadPoint.PointEQ(chain[0].ElementStart, new CadPoint(-1, 0)));
			Assert.True(CadPoint.PointEQ(chain[^1].ElementEnd, new CadPoint(2, 0)));
			Assert.Contains(groups, g => g.Count == 1 && g[0] == loop);
			// An empty input gives no groups.
			Assert.Empty(PathHelper.GetConnectedElementsList(new(), 0.1));
		}

		[Fact]
		public void BooleanOperationsGiveTheExpectedAreas()
		{
			var a = Square(0, 0, 10, 10);
			var b = Square(5, 5, 15, 15);
			// The squares overlap on 5..10, area 25; the union is 100 + 100 - 25 = 175, a minus b
			// is 75, and the XOR is 150 in two counter-clockwise pieces.
			double Total(BooleanOperation.Operation op) => BooleanOperation.DoBooleanOperation(a, b, op).Sum(Area);
			Assert.Equal(25, Total(BooleanOperation.Operation.AND), 6);
			Assert.Equal(175, Total(BooleanOperation.Operation.OR), 6);
			Assert.Equal(75, Total(BooleanOperation.Operation.SUB), 6);
			Assert.Equal(150, Total(BooleanOperation.Operation.XOR), 6);
			Assert.All(BooleanOperation.DoBooleanOperation(a, b, BooleanOperation.Operation.XOR), p => Assert.True(Area(p) > 0));
			// Disjoint squares: AND returns no polygon at all.
			Assert.Empty(BooleanOperation.DoBooleanOperation(a, Square(20, 20, 30, 30), BooleanOperation.Operation.AND));

			// Paths: a square minus a square inside it leaves an outline and a hole (clockwise).
			var outer = PathMaker.CreatePathList(pm => pm.AddPolyline(a, true));
			var inner = PathMaker.CreatePathList(pm => pm.AddCircle(new CadPoint(5, 5), 2, 1, 0));
			var res = BooleanOperation3.DoBooleanOperation(outer, inner, BooleanOperation3.Operation.SUB);
			var loops = PathConverter.PathToPolylineList(res, 8);
			Assert.Equal(2, loops.Count);
			Assert.Equal(2, res.OfType<EndPathElement>().Count(e => e.IsClosed));
			// The circle comes back flattened, so 100 - 4π ≈ 87.43 is matched to one decimal place
			// only.
			Assert.Equal(100 - Math.PI * 4, loops.Sum(Area), 1);
			Assert.Contains(loops, l => Area(l) < 0);
		}

		private static readonly List<List<CadPoint>> SquareWithHole = new() { Square(0, 0, 10, 10), Square(3.2, 3.2, 6.8, 6.8) };

		[Fact]
		public void SimpleHatchingClipsParallelLinesToTheRegionLeavingTheHoleOut()
		{
			var lines = new SimpleHatching(SquareWithHole, new CadPoint(0, 0.5), 0).CreateHatching(1, 0);
			// y = 0.5 .. 9.5; the rows 3.5 .. 6.5 are cut in two by the hole.
			Assert.Equal(14, lines.Count);
			// Ten full rows of length 10, less 3.6 cut from each of the four rows through the
			// hole, give 100 - 14.4.
			Assert.Equal(100 - 4 * 3.6, lines.Sum(l => (l.P1 - l.P0).Hypot()), 6);
			// At 0° every line runs left to right, with both ends at the same y.
			Assert.All(lines, l => Assert.True(l.P1.X > l.P0.X && l.P0.Y.FloatEQ(l.P1.Y)));
			Assert.DoesNotContain(lines, l => l.P0.Y > 3.2 && l.P0.Y < 6.8 && (l.P0.X + l.P1.X) / 2 > 3.2 && (l.P0.X + l.P1.X) / 2 < 6.8);

			// start shifts the lines to the left of their direction; at 90° that is towards -X.
			var vertical = new SimpleHatching(SquareWithHole, new CadPoint(5, 0), 90).CreateHatching(3, 0.5);
			// Lines through x = 5 + 3k would sit at 2, 5 and 8; the 0.5 shift towards -X gives
			// 1.5, 4.5 and 7.5.
			Assert.Equal(new[] { 1.5, 4.5, 7.5 }, vertical.Select(l => Math.Round(l.P0.X, 6)).Distinct().OrderBy(x => x));
			// With 0 as the first argument, the one that sets the row spacing above, no lines come
			// back.
			Assert.Empty(new SimpleHatching(SquareWithHole, new CadPoint(), 0).CreateHatching(0, 0));
		}

		[Fact]
		public void PatternHatchingRepeatsTheTileAndClipsIt()
		{
			var tile = new List<LineParameter> { new LineParameter(0, 0, 1, 0) };
			var lines = new PatternHatching(SquareWithHole, tile).CreateHatching(new CadPoint(-0.5, 1), new CadPoint(2, 0), new CadPoint(0, 2));
			// Rows y = 1, 3, 5, 7, 9 with 5 units each, cut at the outline; the hole takes 2 units of row 5.
			Assert.Equal(23, lines.Sum(l => (l.P1 - l.P0).Hypot()), 6);
			Assert.All(lines, l => Assert.True(l.P0.X >= -1e-9 && l.P1.X <= 10 + 1e-9));
			// The two step vectors (1,1) and (2,2) lie on one line, and the expected result is no
			// lines.
			Assert.Empty(new PatternHatching(SquareWithHole, tile).CreateHatching(new CadPoint(), new CadPoint(1, 1), new CadPoint(2, 2)));
		}
	}
}
