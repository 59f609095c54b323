/*
 * Plain holders that pair a point or a rectangle with a HandleType. Their fields are public and
 * mutable.
 */
using CadMath2D;

namespace PreCad.Tool
{
	public class HandlePoint
	{
		public CadPoint P;
		public HandleType HandleType;
		public HandlePoint(CadPoint p, HandleType handleType)
		{
			P = p;
			HandleType = handleType;
		}
	}

	public class HandleRect
	{
		public CadRect Rect;
		public HandleType HandleType;
		public HandleRect(CadRect r, HandleType handleType)
		{
			Rect = r;
			HandleType = handleType;
		}
	}
}
