/*
 * Writes every sheet and layer of the export host as HPGL text. ConvertItem breaks each layer's
 * shapes into lines, polylines, arcs and circles. These are drawn in a greedy order: each time,
 * GetNearPoint picks the unwritten item with an end closest to the pen's last position, and
 * drawing starts from that end. Consecutive line and polyline points are buffered in mLinePoints
 * so that touching segments become one PD or PA command. UpdateLines must flush that buffer before
 * any arc or circle command and at the end of each layer. mCurrent and mIsPenDown carry the pen
 * position and state between the writers, so Write resets them first.
 */
using CadMath2D;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using System.Collections.Generic;

/// <summary>
/// HPGL のフォーマット変数、詳しくはhttp://en.wikipedia.org/wiki/HPGLを参照してください。
/// </summary>
namespace ExchangeHpgl
{
	class HpglWriter2
	{
		/// <summary>
		/// Source of the paper size, sheets, layers, draw contexts and shapes; it is set once in
		/// the constructor.
		/// </summary>
		readonly IExportPluginHost mHost;
		/// <summary>
		/// Whether the last emitted command left the pen down; UpdateLines uses it to choose
		/// between the PU/PD form and the PA form.
		/// </summary>
		bool mIsPenDown;
		/// <summary>
		/// Offset subtracted from every point before scaling; it keeps its initial value unless
		/// Write is called with originBottomLeft.
		/// </summary>
		CadPoint mOrigin = new CadPoint();
		/// <summary>
		/// Divisor for all coordinates and radii, at 0.025 per plotter unit, so 10 becomes 400.
		/// </summary>
		readonly double mmPerUnit = 0.025;
		/// <summary>
		/// Last pen position in converted units; it is compared with each shape's converted start
		/// to decide whether a pen-up move is needed.
		/// </summary>
		CadPoint mCurrent = new CadPoint(0, 0);
		/// <summary>
		/// Points of the current connected run, already converted, waiting for UpdateLines to write
		/// them.
		/// </summary>
		List<CadPoint> mLinePoints = new List<CadPoint>();

		public HpglWriter2(IExportPluginHost host)
		{
			mHost = host;
		}

		public void Write(System.IO.TextWriter tw,  bool originBottomLeft , bool circleToLines, bool arcToLines)
		{
			// Setting the origin to minus half the paper puts drawing point (0,0) at the paper
			// centre: with a 200 x 100 paper the origin is (-100,-50), so (0,0) converts to
			// (4000,2000).
			if (originBottomLeft)
			{
				var s = mHost.PaperSize.GetSize();
				mOrigin.Set(-s.Width/2 , -s.Height / 2);
			}

			// Initialise the plotter, lift the pen and select pen 1; the move to 0,0 that follows
			// makes the device state match mCurrent and mIsPenDown.
			tw.WriteLine("IN;PU;SP1;");
			tw.WriteLine($"PU0,0;");
			mCurrent.Set(0, 0);
			mIsPenDown = false;

			foreach( var s in mHost.Sheets)
			{
				foreach( var l in mHost.Layers)
				{
					// Each sheet and layer pair is written separately with its own draw context,
					// and WriteShapes flushes its run, so no line run crosses layers.
					var c = mHost.GetDrawContext(s, l);
					var shapes = mHost.GetShapes(s, l);
					WriteShapes(tw, shapes, c, circleToLines, arcToLines);
				}
			}
			// Ends with the pen raised back at 0,0.
			tw.WriteLine($"PU0,0;");
		}

		private List<Item> GetSortedItems( List<Item> src )
		{
			var dst = new List<Item>();

			for( int i=0; i < src.Count; i++)
			{
				var items = GetSortedItems(src , i);
				dst.AddRange(items);
			}
			return dst;
		}

		private List<Item> GetSortedItems( List<Item> src , int start)
		{
			var dst = new List<Item>();
			var item = src[start];
			if (item == null)
				return dst;
			dst.Add(item);
			src[start] = null!;
			if ( item.IsClosed)
				return dst;

			var terminal = new CadPoint[] {item.Terminal[0] , item.Terminal[1]};

			for (; ; )
			{
				int n0 = 0;
				int n1 = 0;
				int i0 = -1;
				int i1 = -1;

				for( int i=0; i<src.Count; i++)
				{
					var item0 = src[i];
					if (item0 == null)
						continue;

					if ( CadPoint.PointEQ(terminal[0], item0.Terminal[0]))
					{
						n0 ++;
						i0 = i;
					}
					if (CadPoint.PointEQ(terminal[0], item0.Terminal[1]))
					{
						n0++;
						i0 = i;
					}
					if (CadPoint.PointEQ(terminal[1], item0.Terminal[0]))
					{
						n1++;
						i1 = i;
					}
					if (CadPoint.PointEQ(terminal[1], item0.Terminal[1]))
					{
						n1++;
						i1 = i;
					}
				}
				if ( i0 >= 0 &&  n0 == 1)
				{
					if (CadPoint.PointEQ(terminal[0], src[i0].Terminal[0]))
						terminal[0].Set(src[i0].Terminal[1]);
					else
						terminal[0].Set(src[i0].Terminal[0]);

					dst.Insert(0, src[i0]);
					src[i0] = null!;
				}
				if ( i1 >= 0 &&  n1 == 1)
				{
					if (CadPoint.PointEQ(terminal[1], src[i1].Terminal[0]))
						terminal[1].Set(src[i1].Terminal[1]);
					else
						terminal[1].Set(src[i1].Terminal[0]);

					dst.Add(src[i1]);
					src[i1] = null!;
				}
				if (n0 != 1 && n1 != 1)
					break;
				if (CadPoint.PointEQ(terminal[0], terminal[1]))
					break;
			}
			return dst;
		}
		/// <summary>
		/// An exportable piece with its two end points in drawing coordinates; a circle or a closed
		/// polyline has both ends at the same point.
		/// </summary>
		class Item
		{
			public CadShape Shape;
			public CadPoint[] Terminal = new CadPoint[2];
			
			public Item( CadShape shape , CadPoint p0, CadPoint p1)
			{
				Shape = shape;
				Terminal[0] = p0;
				Terminal[1] = p1;
			}

			public bool IsClosed
			{
				get {return CadPoint.PointEQ(Terminal[0], Terminal[1]);}
			}
		}

		private void WriteShapes(System.IO.TextWriter tw, IList<CadShape> sa, DrawContext d, bool circleToLines, bool arcToLines)
		{
			var items = new List<Item>();
			foreach (var s in sa)
			{
				ConvertItem(s, items, d , circleToLines, arcToLines);
			}

			// Each pass takes the item with an end nearest mCurrent, draws it from that end and
			// nulls its slot; the loop stops when GetNearPoint finds no item left.
			for (; ; )
			{
				var r = GetNearPoint(mCurrent, items);
				int n = r.Item1;
				int i = r.Item2;
				if (n == -1)
					break;
				WriteShape(tw, items[n], i);
				items[n] = null!;
			}

			// Flush any line run still buffered after the last item.
			UpdateLines(tw);
		}
		private void WriteShape(System.IO.TextWriter tw, Item item , int i)
		{
			// Lines and polylines only add to the buffered run; arcs and circles flush it first so
			// that their own commands come after the buffered points.
			if (item.Shape is LineShape s)
				WriteLine(tw, s , i);
			else if (item.Shape is PolylineShape p)
				WritePolyline(tw, p , i);
			else if (item.Shape is ArcShape k)
			{
				UpdateLines(tw);
				WriteArc(tw, k , i);
			}
			else if (item.Shape is CircleShape c)
			{
				UpdateLines(tw);
				WriteCircle(tw, c);
			}
		}
		/// <summary>
		/// Returns (item index, terminal index 0 or 1) for the non-null item whose end lies closest
		/// to p, or (-1,-1) when every slot is null. Example: p at (0,0) and one item with ends
		/// (5,0) and (1,0) gives (0,1), so that item is drawn from its second end.
		/// </summary>
		private ( int , int) GetNearPoint( CadPoint p , List<Item> items )
		{
			int n = - 1;
			int n0 = -1;
			double dMin = double.MaxValue;

			for( int i=0; i < items.Count; i++)
			{
				var item = items[i];

				if (item == null)
					continue;

				for( int j=0; j<2 ; j++)
				{
					if (dMin > (item.Terminal[j] - p).Hypot())
					{
						dMin = (item.Terminal[j] - p).Hypot();
						n0 = i;
						n = j;
						// A zero distance ends the scan of this item's ends only; later items are
						// still checked but cannot win, because the comparison is strict.
						if (CadMath.FloatEQ(dMin , 0))
							break;
					}
				}
			}
			return (n0 , n);
		}
		/// <summary>
		/// 円弧 と 直線だけ に変換して　リストに保存。
		/// 円は 始点 プラス 円弧にする。
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="items"></param>
		/// <param name="d"></param>
		private void ConvertItem(CadShape shape, List<Item> items , DrawContext d , bool circleToLines, bool arcToLines)
		{
			var shapes = new List<CadShape>();

			var option = ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE;

			// Circles and arcs of circles come whole unless the flags ask for them as lines.
			if (!circleToLines)
				option |= ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE;

			if (!arcToLines)
				option |= ShapeSegment.SHAPESEGMENT_ALLOWCIRCLEARC;

			shape.GetShapeSegment(d, shapes, option);

			// Only lines, arcs, circles and polylines become items; pieces of any other type are
			// passed over.
			foreach (var s in shapes)
			{
				if (s is LineShape l)
					items.Add(new Item(l, l.P0, l.P1));
				else if (s is ArcShape a)
					items.Add(new Item(a, a.GetStartPoint(), a.GetEndPoint()));
				else if (s is CircleShape c)
					items.Add(new Item(c, c.P0, c.P0));
				else if (s is PolylineShape p)
				{
					if (p.Points.Count < 2)
						return;

					// A closed polyline gets the same point for both ends, so it is entered and
					// left at its first point.
					if (p.IsClosed)
						items.Add(new Item( p , p.Points[0], p.Points[0]));
					else
						items.Add(new Item( p ,p.Points[0], p.Points[^1]));
				}
			}
		}

		/// <summary>
		/// Scales a length such as a radius; no origin shift applies to lengths.
		/// </summary>
		private double Convert(double r)
		{
			return (r / mmPerUnit);
		}

		/// <summary>
		/// Shifts by mOrigin, then scales; for example, (1,2) with origin (0,0) becomes (40,80).
		/// </summary>
		private CadPoint Convert(CadPoint p)
		{
			return (p - mOrigin )/ mmPerUnit; 
		}

		/// <summary>
		/// 直線シェイプを書く
		/// </summary>
		/// <param name="tw">テキストライター</param>
		/// <param name="s">直線シェイプ</param>
		private void WriteLine(System.IO.TextWriter tw, LineShape s , int iTerminal)
		{
			// iTerminal 1 means the nearest end was P1, so the line is emitted reversed, from P1
			// to P0.
			var p0 = iTerminal == 0 ? Convert(s.P0) : Convert(s.P1);
			var p1 = iTerminal == 1 ?Convert(s.P0) : Convert(s.P1);

			// A pen-up move is needed only when the line does not start where the pen already is,
			// or the pen is up there with no run buffered. Otherwise the point extends the current run.
			if (!CadPoint.PointEQ(mCurrent, p0) || (!mIsPenDown && mLinePoints.Count == 0))
			{
				UpdateLines(tw);
				mLinePoints.Add(p0);
				mIsPenDown = false;
			}
			// The end point is appended in every case and becomes mCurrent, so a next line
			// starting there continues the same run.
			mLinePoints.Add(p1);
			mCurrent = p1;
		}

		/// <summary>
		/// Writes the buffered run as one command and empties the buffer; it does nothing when the
		/// buffer is empty.
		/// </summary>
		private void UpdateLines(System.IO.TextWriter tw)
		{
			if (mLinePoints.Count == 0)
				return;

			// With the pen up, the first point is a PU move and the rest follow PD; for example,
			// [(0,0),(40,0),(40,40)] gives PU0,0;PD40,0,40,40;.
			if (!mIsPenDown)
			{
				tw.Write($"PU{mLinePoints[0].X:#######0.########},{mLinePoints[0].Y:#######0.########};");
				tw.Write($"PD");
				for (int i = 1; i < mLinePoints.Count; i++)
				{
					tw.Write($"{mLinePoints[i].X:#######0.########},{mLinePoints[i].Y:#######0.########}");
					if (i == mLinePoints.Count - 1)
						tw.Write($";");
					else
						tw.Write($",");
				}
				tw.WriteLine();
			}
			else
			{
				// With the pen already down, every point, the first included, is drawn with PA.
				tw.Write($"PA");
				for (int i = 0; i < mLinePoints.Count; i++)
				{
					tw.Write($"{mLinePoints[i].X:#######0.########},{mLinePoints[i].Y:#######0.########}");
					if (i == mLinePoints.Count - 1)
						tw.Write($";");
					else
						tw.Write($",");
				}
				tw.WriteLine();

			}
			// After either form the pen is down at the last point.
			mIsPenDown = true;
			mLinePoints.Clear();
		}

		/// <summary>
		/// ポリラインシェイプを書く
		/// </summary>
		/// <param name="tw">テキストライター</param>
		/// <param name="s">ポリラインシェイプ</param>
		private void WritePolyline(System.IO.TextWriter tw, PolylineShape s , int iTerminal)
		{
			if (s.Points.Count < 2)
				return;
		
			// Working on a copy keeps the closing point and the reversal out of the shape's own
			// list.
			var points = new List<CadPoint>(s.Points);

			// A closed polyline repeats its first point so the outline is drawn back to the start.
			if (s.IsClosed)
				points.Add(points[0]);

			// Any nonzero terminal index draws the points in reverse, starting from the last one.
			if (iTerminal != 0)
				points.Reverse();

			var p0 = Convert(points[0]);

			if (!CadPoint.PointEQ(mCurrent, p0) || (!mIsPenDown && mLinePoints.Count == 0))
			{
				UpdateLines(tw);
				mLinePoints.Add(p0);
				mIsPenDown = false;
			}

			for (int i = 1; i < points.Count; i++)
			{
				mLinePoints.Add(Convert(points[i]));
			}
			// mCurrent becomes the last drawn point, so a following line or polyline that starts
			// there joins the run.
			var pN = Convert(points[^1]);
			mCurrent = pN;
		}

		/// <summary>
		/// 円シェイプを書く
		/// </summary>
		/// <param name="tw">テキストライター</param>
		/// <param name="s">円シェイプ</param>
		private void WriteCircle(System.IO.TextWriter tw, CircleShape s)
		{
			// CI draws around the current pen position, so the pen is moved to P0 first; the
			// radius is given in plotter units.
			var p0 = Convert(s.P0);

			double r = Convert(s.Radius);

			if (!CadPoint.PointEQ(mCurrent, p0))
			{
				tw.WriteLine($"PU{p0.X:#######0.########},{p0.Y:#######0.########};");
				mIsPenDown = false;
			}

			tw.WriteLine($"CI{r:#######0.########};");
			mCurrent = p0;
		}

		/// <summary>
		/// 円弧を書く
		/// </summary>
		/// <param name="tw">テキストライター</param>
		/// <param name="s">円弧シェイプ</param>
		private void WriteArc(System.IO.TextWriter tw, ArcShape s , int iTerminal )
		{
			var p0 = iTerminal == 0 ? Convert(s.GetStartPoint()) : Convert(s.GetEndPoint());
			var p1 = iTerminal == 1 ? Convert(s.GetStartPoint()) : Convert(s.GetEndPoint());
			// Drawing from the end point reverses the direction, so the sweep sign flips: a sweep
			// of 90 becomes -90.
			double sa = iTerminal == 0? s.SweepAngle : -s.SweepAngle;

			var c = Convert(s.P0);

			if (!CadPoint.PointEQ(mCurrent, p0))
			{
				tw.WriteLine($"PU{p0.X:#######0.########},{p0.Y:#######0.########};");
				mIsPenDown = false;
			}
			if ( !mIsPenDown)
			{
				tw.Write($"PD;");
				mIsPenDown = true;
			}
			// AA draws from the pen position around the centre c by the sweep angle, leaving the
			// pen at the far end p1.
			tw.WriteLine($"PD;AA{c.X:#######0.########},{c.Y:#######0.########},{sa};");
			mCurrent = p1;
		}
	}


}
