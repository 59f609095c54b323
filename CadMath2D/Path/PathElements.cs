namespace CadMath2D.Path
{
	/// <summary>
	/// One element of a path. A path is a list of sub-paths, each a StartPathElement, then
	/// LinePathElement and BezierPathElement segments, then an EndPathElement.
	/// </summary>
	public interface IPathElement
	{
		IPathElement Copy();
		bool IsValid();
		void Transform(TransformMatrix m);
	}

	/// <summary>Starts a sub-path at P.</summary>
	public class StartPathElement : IPathElement
	{
		public CadPoint P { get; set; }

		public StartPathElement(CadPoint p) { P = p; }

		public IPathElement Copy() => new StartPathElement(P.Copy());
		public bool IsValid() => P.IsFinite();
		public void Transform(TransformMatrix m) => P.Set(m * P);
	}

	/// <summary>Straight segments from the current point through each of Points.</summary>
	public class LinePathElement : IPathElement
	{
		public List<CadPoint> Points { get; } = new();

		public LinePathElement() { }

		public IPathElement Copy()
		{
			var e = new LinePathElement();
			e.Points.AddRange(Points.Select(p => p.Copy()));
			return e;
		}
		public bool IsValid() => Points.Count > 0 && Points.All(p => p.IsFinite());
		public void Transform(TransformMatrix m) => Points.ForEach(p => p.Set(m * p));
	}

	/// <summary>Cubic Bézier curves from the current point: Points holds two handles and an end for each curve.</summary>
	public class BezierPathElement : IPathElement
	{
		public List<CadPoint> Points { get; } = new();

		public BezierPathElement() { }

		public IPathElement Copy()
		{
			var e = new BezierPathElement();
			e.Points.AddRange(Points.Select(p => p.Copy()));
			return e;
		}
		public bool IsValid() => Points.Count > 0 && Points.Count % 3 == 0 && Points.All(p => p.IsFinite());
		public void Transform(TransformMatrix m) => Points.ForEach(p => p.Set(m * p));
	}

	/// <summary>Ends a sub-path; a closed one returns to its start.</summary>
	public class EndPathElement : IPathElement
	{
		public bool IsClosed { get; set; }

		public EndPathElement(bool isClosed) { IsClosed = isClosed; }

		public IPathElement Copy() => new EndPathElement(IsClosed);
		public bool IsValid() => true;
		public void Transform(TransformMatrix m) { }
	}
}
