using CadMath2D;
using PreCad;
using PreCad.Shape;
using System.Text;

namespace Scripting
{
	/// <summary>
	/// Reads plain "x y" coordinate text and turns each group of points into a polyline.
	/// </summary>
	internal static class CoordinateFileHelper
	{
		/// <summary>
		/// Reads lines from text already open for reading.
		/// </summary>
		/// <param name="r">An open TextReader object.</param>
		/// <exception cref="System.IO.FileFormatException">
		/// The file not formatted correctly.
		/// </exception>
		public static List<List<CadPoint>> ReadFile(System.IO.TextReader r)
		{
			// Blank lines separate polylines, and a group with fewer than two points is dropped.
			// Example: "0 0", "1 1", "", "5 5" yields one two-point list, and (5,5) is discarded.
			List<List<CadPoint>> pointsList = new List<List<CadPoint>>();
			List<CadPoint> pointList = new List<CadPoint>();
			int i = 0;
			string? line;
			while (true)
			{
				// One-based line number used in error messages.
				i++;
				line = r.ReadLine();
				if (line == null) break;

				List<string> items = Tokenize(line);
				if (items.Count == 0)
				{
					if (pointList.Count >= 2)
					{
						pointsList.Add(pointList);
					}
					pointList = new List<CadPoint>();
				}
				else if (items[0][0] != '#')
				{
					// Parsing uses the current culture's number format.
					if (!double.TryParse(items[0], out var x))
					{
						throw new System.IO.FileFormatException($"'{items[0]}' not a number. : line {i}");
					}
					if (items.Count >= 2 && items[1][0] != '#')
					{
						if (!double.TryParse(items[1], out var y))
						{
							throw new System.IO.FileFormatException($"'{items[1]}' not a number. : line {i}");
						}
						pointList.Add(new CadPoint(x, y));
						// A third item is allowed only when it is a comment.
						if (items.Count >= 3 && items[2][0] != '#')
						{
							throw new System.IO.FileFormatException($"'{items[2]}' unknown parameter. : line {i}");
						}
					}
					else
					{
						throw new System.IO.FileFormatException($"A line must have two values x and y. : line {i}");
					}
				}
			}
			if (pointList.Count >= 2)
			{
				pointsList.Add(pointList);
			}
			return pointsList;
		}

		// list of List of CadPoints
		public static List<PolylineShape> CreatePolylineShapes(IReadOnlyList<List<CadPoint>> pointsList)
		{
			List<PolylineShape> shapes = new List<PolylineShape>();
			foreach (var pointList in pointsList)
			{
				// Lists with fewer than two points are skipped, so callers can pass unfiltered
				// lists.
				if (pointList.Count >= 2)
				{
					var polylineShape = new PolylineShape();
					polylineShape.AddPoints(PolylineHelper.CopyPoints(pointList));
					shapes.Add(polylineShape);
				}
			}
			return shapes;
		}

		/// <summary>
		/// Tokenize the given line.<br/>
		/// A line is "Item1 Item2 ... ItemN".<br/>
		/// Any gap(s) are allowed between items.
		/// If the line has an item starting with a '#',
		/// the item and later items are ignored.<br/>
		/// </summary>
		private static List<string> Tokenize(string line)
		{
			List<string> items = new List<string>();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < line.Length; i++)
			{
				var ch = line[i];
				if (ch == '#')
				{
					if (sb.Length != 0)
					{
						items.Add(sb.ToString());
					}
					// The rest of the line after '#' stays one token, so callers can test its
					// first character. Example: "1 2#x" gives "1", "2", "#x".
					items.Add(line.Substring(i));
					sb.Clear();
					break;
				}
				else if (char.IsWhiteSpace(ch))
				{
					if (sb.Length != 0)
					{
						items.Add(sb.ToString());
						sb.Clear();
					}
				}
				else
				{
					sb.Append(ch);
				}
			}
			if (sb.Length != 0)
			{
				items.Add(sb.ToString());
			}
			return items;
		}
	}
}
