/*
 * Holds the drawing state used to paint CAD shapes with System.Drawing: the mode, pens and
 * brushes, client area, sheet scale and a small hit-test bitmap. Static factories build contexts
 * for screen, hit-test, file, print, bitmap and preview drawing. A hit test runs in three steps:
 * PrepareHitTest maps the area around a paper point onto the bitmap, DrawHitTestAndCheck paints
 * and looks for opaque pixels, and EndHitTest restores the saved transform. Paper coordinates have
 * Y pointing up and canvas coordinates have Y pointing down, so the conversions negate Y and
 * angles.
 */
namespace PreCad
{
	using Document;
	using Document.Variable;
	using Shape;
	using Shape.Style;
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using Utility;
	using Point = CadMath2D.CadPoint;
	using Rect = CadMath2D.CadRect;
	using Brush = System.Drawing.Brush;
	using Pen = System.Drawing.Pen;

	#region partial DrawContext
	public class DrawContext
	{
		private DrawContext()
		{
			// With HITTEST_RADIUS 6 this is a 12x12 pixel square at the origin, the same size as
			// the hit-test bitmap.
			HitTestRect = new Rectangle(0, 0, HITTEST_RADIUS * 2, HITTEST_RADIUS * 2);
		}
		public static DrawContext CreateDrawDC()
		{
			return new DrawContext();
		}

		public static DrawContext CreateHitTestDC()
		{
			return new DrawContext() { Mode = DrawMode.HitTest };
		}
		public static DrawContext CreateFileDC()
		{
			return new DrawContext() { Mode = DrawMode.File, IsEnablePrintString = true };
		}
		internal static DrawContext CreatePrintDC(VariableManager vm, Rect printArea)
		{
			// Print contexts are the only ones here that set HideConstruction.
			return new DrawContext() { HideConstruction = true, Mode = DrawMode.Print, ClientRect = printArea.Copy(), VariableManager = vm, IsEnablePrintString = true, };
		}
		public static DrawContext CreateBitmapDC(Rect area)
		{
			return new DrawContext() { ClientRect = area.Copy(), };
		}
		public static DrawContext GetTemporaryDC()
		{
			// Returns one static instance, so every caller shares the same object and any state
			// one caller sets stays for the next.
			return _tempDC;
		}
		public static DrawContext CreatePreviewDC(Rect area)
		{
			return new DrawContext() { ClientRect = area.Copy(), Mode = DrawMode.Preview };
		}

		#region 開発用
		public bool IsEnablePrintString { get; set; }

		/// <summary>
		/// Pixel format of the screen buffers drawn with this context (premultiplied ARGB, as the
		/// WPF Pbgra32 bitmap they are copied to).
		/// </summary>
		internal System.Drawing.Imaging.PixelFormat PixelFormat { get; } = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;

		/// <summary>
		/// ペーパー表示時の背景色を戻す
		/// </summary>
		internal int PaperColor => ColorHelper.GetBackgroundColor();

		#endregion 開発用

		#region ヒットテスト用
		public readonly int HITTEST_RADIUS = 6;   // ヒットテストの半径
		internal System.Drawing.Bitmap HitTestBitmap
		{
			get
			{
				// The bitmap and its Graphics are created on first use, so contexts that never
				// hit-test never allocate them.
				if (mHitTestBitmap == null)
				{
					mHitTestBitmap = new Bitmap(HITTEST_RADIUS * 2, HITTEST_RADIUS * 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				}
				return mHitTestBitmap;
			}
		}
		internal System.Drawing.Graphics HitTestGraphics
		{
			get
			{
				if (mHitTestGraphics == null)
				{
					mHitTestGraphics = Graphics.FromImage(HitTestBitmap);
				}
				return mHitTestGraphics;
			}
		}
		internal Rectangle HitTestRect { get; }  // キャンバス上のヒットテスト範囲

		internal double HitTestRadiusOnPaper { get; set; } // ペーパー上でのヒットテストの半径
		private Bitmap mHitTestBitmap = null;
		private Graphics mHitTestGraphics = null;

		#endregion ヒットテスト用

		/// <summary>画面全体</summary>
		public Rect ClientRect { get; set; } = new Rect();
		public double CirclePrecision { get; set; } = 0.4;
		public int MaxDivideValueOfQuaterCircleForDisplay = 100;
		public float TranslateScale { get; set; } = 1.0f;

		internal Pen Pen = new Pen(System.Drawing.Color.Black);
		internal SolidBrush SolidBrush = new SolidBrush(System.Drawing.Color.Black);
		internal System.Drawing.Font Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.Name, 10);
		internal SolidBrush TextBrush = new SolidBrush(System.Drawing.Color.Black);
		internal int BackgroundColor = -1;

		internal double MinGridSpacing = 10.0;

		internal bool IsCanceled = false;
		internal bool DrawBlackAndWhite = false;
		internal bool DrawShapeControlLine = false;
		internal CadLayer Layer = null;
		internal Sheet Sheet = null;
		internal DrawMode Mode = DrawMode.Normal;

		internal enum DrawMode
		{
			Normal,
			Gray,
			Bone,
			HitTest,
			Print,
			File,
			Preview,
		}
		internal double Scale
		{
			get
			{
				// Without a sheet the scale is 1.
				return Sheet?.GetScale() ?? 1;
			}
		}
		/// <summary>
		/// Example with scale 2 (radius 6 on paper is 3) and point (10,20): the corner (7,23)
		/// becomes canvas (7,-23). The translation is prepended, so it runs before scaling and
		/// moves that corner to bitmap (0,0), while (13,17) lands at (12,12). The returned state
		/// must be passed to EndHitTest.
		/// </summary>
		internal System.Drawing.Drawing2D.GraphicsState PrepareHitTest(Point p, double viewTranslateScale)
		{
			float scale = (float)viewTranslateScale;
			var saved = HitTestGraphics.Save();

			this.TranslateScale = scale;
			HitTestGraphics.ScaleTransform(scale, scale);
			HitTestRadiusOnPaper = HITTEST_RADIUS / viewTranslateScale;
			var p2 = PaperToCanvas(new Point(p.X - HitTestRadiusOnPaper, p.Y + HitTestRadiusOnPaper));
			HitTestGraphics.TranslateTransform(-(float)p2.X, -(float)p2.Y);
			this.ClientRect = new Rect(p, HitTestRadiusOnPaper);

			return saved;
		}
		internal void EndHitTest(System.Drawing.Drawing2D.GraphicsState saved)
		{
			HitTestGraphics.Restore(saved);
		}
		/// <summary>
		/// Clears the hit-test bitmap, lets draw paint on it through HitTestGraphics (set up by
		/// PrepareHitTest) and returns true when any pixel was painted.
		/// </summary>
		internal bool DrawHitTestAndCheck(System.Action<DrawContext> draw)
		{
			var g = HitTestGraphics;
			// Clearing to transparent makes only pixels painted by this draw count.
			g.Clear(System.Drawing.Color.Transparent);
			draw(this);
			// Flush pushes pending drawing into the bitmap before its bits are read.
			g.Flush();

			var bmp = HitTestBitmap;
			var area = new Rectangle(0, 0, bmp.Width, bmp.Height);
			var data = bmp.LockBits(area, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			try
			{
				var pixels = new int[data.Stride / 4 * data.Height];
				System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
				// 透明でない画素があれば描画された
				foreach (var argb in pixels)
				{
					// The alpha byte is the high byte, so any pixel with nonzero alpha counts as a
					// hit, including faint antialiased edges.
					if ((argb & unchecked((int)0xFF000000)) != 0)
					{
						return true;
					}
				}
				return false;
			}
			finally
			{
				// Runs in finally, so the bitmap is also unlocked after the early return.
				bmp.UnlockBits(data);
			}
		}

		internal bool Fill(System.Drawing.Graphics g, FillStyle fillStyle, CadMath2D.CadRect extent, float transformAngle, System.Action<System.Drawing.Brush> action)
		{
			// Returns false without drawing when there is no fill style or the fill colour is
			// transparent for this context.
			if (fillStyle == null || fillStyle.FillColor.IsTransparent(this)) return false;
			fillStyle.FillColor.Fill(g, this, extent, transformAngle, action);
			return true;
		}
		internal bool ApplyTextStyle(TextStyle textStyle)
		{
			return textStyle.ApplyStyle(this);
		}

		internal bool HideConstruction { get; set; } = false;
		internal VariableManager VariableManager;

		#region 座標変換 ペーパー座標上にあるCadPointは、カメラ移動、キャンバスの大きさと解像度を考えて、キャンバス上のどの点なのかを求める
		/// <summary>キャンバス上の座標（ピクセル単位）</summary>
		internal static System.Drawing.PointF PaperToCanvas(double x, double y)
		{
			// Only Y is negated, so paper (5,3) becomes canvas (5,-3).
			return new System.Drawing.PointF((float)x, -(float)y);
		}

		internal static System.Drawing.PointF PaperToCanvas(Point p)
		{
			return new System.Drawing.PointF((float)p.X, -(float)p.Y);
		}
		internal static System.Drawing.RectangleF PaperToCanvas(Rect r)
		{
			// The paper Top becomes the canvas Y, and the height is Top minus Bottom: Top 10 and
			// Bottom 4 give y -10 and height 6.
			return new System.Drawing.RectangleF((float)r.Left, -(float)r.Top, (float)(r.Right - r.Left), (float)(r.Top - r.Bottom));
		}

		internal static float PaperToCanvasAngle(double angle)
		{
			// Flipping the Y axis reverses the sense of rotation, so the angle changes sign.
			return (float)-angle;
		}
		/// <summary>
		/// Divides by the sheet scale and then by the unit's paper length rate; with scale 2 and
		/// rate 1, 10 becomes 5.
		/// </summary>
		internal double PaperToDoc(double x, UnitOfLength uol) => x / Scale / (CadDocument.GetToPaperLengthRate(uol));
		#endregion

		static private DrawContext _tempDC = new DrawContext();

	} // class DrawContext
	#endregion
}
