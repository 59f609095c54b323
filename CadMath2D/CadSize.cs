namespace CadMath2D
{
	/// <summary>A width and height, for example a paper size in millimetres.</summary>
	public class CadSize
	{
		public double Width { get; set; }
		public double Height { get; set; }

		public CadSize() { }
		public CadSize(double w, double h) { Width = w; Height = h; }
	}
}
