using CadMath2D;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Snap;
using System.Collections.Generic;
using System.Linq;

namespace PreCad.Shape
{
	/// <summary>
	/// Cadの図形
	/// </summary>
	public abstract class CadShape
	{
		// 基点配列
		protected static readonly (double x, double y)[] BasisArray =
		{
			(0,0), (0.5, 0), (1, 0),
			(0,0.5), (0.5,0.5), (1, 0.5),
			(0,1), (0.5,1), (1,1)
		};

		/// <summary>
		/// 基点名配列
		/// </summary>
		public static readonly string[] BasisNames =
		{
			Properties.Resources.BasisiName_BottomLeft,
			Properties.Resources.BasisiName_BottomCenter,
			Properties.Resources.BasisiName_BottomRight,
			Properties.Resources.BasisiName_CenterLeft,
			Properties.Resources.BasisiName_Center,
			Properties.Resources.BasisiName_CenterRight,
			Properties.Resources.BasisiName_TopLeft,
			Properties.Resources.BasisiName_TopCenter,
			Properties.Resources.BasisiName_TopRight
		};

		// OnDrawでキャッシュされた外接矩形
		private CadRect mCachedExtent;
		
		// OnDrawでキャッシュされたスナップポイント
		private IReadOnlyList<SnapPoint> mSnapPointArray;

		/// <summary>
		/// 図形の名称
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// 図形の省略名称
		/// </summary>
		public abstract string ShortName { get; }

		/// <summary>
		/// シリアライズ用タグ名
		/// </summary>
		internal string SerializeName => ShortName;

		/// <summary>
		/// 新しいインスタンスを作成する
		/// </summary>
		/// <returns></returns>
		public abstract CadShape Create();

		/// <summary>
		/// Cloneを作成する
		/// </summary>
		/// <returns></returns>
		public abstract CadShape Clone();

		/// <summary>
		/// 座標移動する
		/// </summary>
		/// <param name="m"></param>
		public abstract void Transform(TransformMatrix m);

		/// <summary>
		/// 図形が有効かどうか
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		public abstract bool IsValid(DrawContext d);

		/// <summary>
		/// 座標移動する
		/// </summary>
		/// <param name="m"></param>
		/// <param name="withLine">線幅も考慮するか?</param>
		public virtual void TransformWithParameter(TransformMatrix m, bool withLine = false)
		{
			Transform(m);
		}

		/// <summary>
		/// 図形のある点から別の点へ移動させる
		/// </summary>
		/// <param name="dp"></param>
		public virtual void Offset(CadPoint dp)
		{
			TransformMatrix m = TransformMatrix.CreateOffsetMatrix(dp.X, dp.Y);
			Transform(m);
		}

		/// <summary>
		/// 図形を拡大/縮小する
		/// </summary>
		/// <param name="p0"></param>
		/// <param name="mx"></param>
		/// <param name="my"></param>
		public virtual void ScaleWithParameter(CadPoint p0, double mx, double my, bool withLineWidth = false)
		{
			// Scales about p0: the translation -m*p0+p0 keeps p0 fixed, e.g. p0.X=10, mx=2 gives
			// x' = 2x - 10, so x=10 stays at 10.
			TransformMatrix m = new TransformMatrix(
				mx, 0,
				0, my,
				-mx * p0.X + p0.X,
				-my * p0.Y + p0.Y);
			TransformWithParameter(m, withLineWidth);
		}

		/// <summary>
		/// 図形を拡大/縮小する
		/// </summary>
		/// <param name="p0"></param>
		/// <param name="mx"></param>
		/// <param name="my"></param>
		public virtual void Scale(CadPoint p0, double mx, double my)
		{
			TransformMatrix m = TransformMatrix.CreateScaleMatrix(p0, mx, my);
			Transform(m);
		}

		/// <summary>
		/// 図形を回転する
		/// </summary>
		/// <param name="p0"></param>
		/// <param name="rad"></param>
		public virtual void Rotate(CadPoint p0, double rad)
		{
			TransformMatrix m = TransformMatrix.CreateRotateMatrix(p0, rad);
			Transform(m);
		}

		/// <summary>
		/// X方向に反転する
		/// </summary>
		/// <param name="p0"></param>
		public virtual void InvertX(CadPoint p0)
		{
			Scale(p0, -1, 1);
		}

		/// <summary>
		/// Y方向に反転する
		/// </summary>
		/// <param name="p0"></param>
		public virtual void InvertY(CadPoint p0)
		{
			Scale(p0, 1, -1);
		}

		/// <summary>
		/// せん断する
		/// </summary>
		/// <param name="p0"></param>
		/// <param name="rad"></param>
		public virtual void Shear(CadPoint p0, double rad, TransformMatrix.ShearType shearType, bool keepBasisLength)
		{
			TransformMatrix m = TransformMatrix.CreateShearMatrix(rad, shearType, keepBasisLength);
			// The shear matrix is built around the origin, so the shape is moved so p0 sits at the
			// origin, sheared, then moved back; the order must be kept.
			Offset(-p0);
			Transform(m);
			Offset(p0);
		}

		/// <summary>
		/// せん断する(パラメータ付き、せん断するときに線幅や文字幅も合わせて変更する)
		/// </summary>
		/// <param name="p0"></param>
		/// <param name="rad"></param>
		/// <param name="withLineWidth"></param>
		public virtual void ShearWithParameter(CadPoint p0, double rad, TransformMatrix.ShearType shearType, bool keepBasisLength, bool withLineWidth = false)
		{
			TransformMatrix m = TransformMatrix.CreateShearMatrix(rad, shearType, keepBasisLength);
			Offset(-p0);
			TransformWithParameter(m, withLineWidth);
			Offset(p0);
		}

		/// <summary>
		/// 属性値を得る
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public virtual object GetAttribute(int id)
		{
			return null;
		}

		/// <summary>
		/// 属性値を設定する
		/// </summary>
		/// <param name="id"></param>
		/// <param name="attr"></param>
		/// <returns></returns>
		public virtual object SetAttribute(int id, object attr)
		{
			return null;
		}

		/// <summary>
		/// 図形を描画する
		/// </summary>
		/// <param name="g"></param>
		/// <param name="d"></param>
		public abstract void OnDraw(System.Drawing.Graphics g, DrawContext d);

		/// <summary>
		/// 表示領域に描画されているかどうか
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		internal virtual bool IsVisibleOnDisplay(DrawContext d)
		{
			// Uses the cached extent, so a stale cache after a change can hide or show the wrong
			// shapes until Invalidate is called.
			var r = GetCachedExtent(d);
			return d.ClientRect.IsIntersect(r);
		}

		/// <summary>
		/// 図形の計測
		/// </summary>
		/// <param name="measureType"></param>
		/// <returns></returns>
		public virtual double Measure(MeasureType measureType)
		{
			return 0;
		}

		/// <summary>
		/// 図形を外接する長方形を返す
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		protected abstract CadRect GetExtent(DrawContext d);

		/// <summary>
		/// 描画キャッシュを無効する
		/// </summary>
		public virtual void Invalidate()
		{
			// Must be called after any geometry change; both caches are rebuilt lazily on the next
			// request.
			mCachedExtent = null;
			mSnapPointArray = null;
		}

		/// <summary>
		/// ベースビヘイビア
		/// </summary>
		protected CadShape()
		{
		}

		/// <summary>
		///  図形を分解します
		/// </summary>
		/// <param name="shapes"></param>
		/// <returns></returns>
		public virtual int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
		{
			return 0;
		}

		/// <summary>
		/// ポリライン化する
		/// </summary>
		/// <returns></returns>
		public virtual PolylineShape GetPolyline(DrawContext d)
		{
			return null;
		}

		/// <summary>
		/// 図形を線分列に変換して返す
		/// </summary>
		/// <returns></returns>
		public virtual List<CadPoint> GetLineSegment(DrawContext d)
		{
			var p = GetPolyline(d);

			List<CadPoint> ans = new List<CadPoint>();
			// A null or empty polyline yields an empty list; a closed one repeats its first point
			// so the segments close the loop.
			if (p != null && p.Points.Count > 0)
			{
				ans.AddRange(p.Points);
				if (p.IsClosed)
					ans.Add(p.Points[0]);
			}
			return ans;
		}

		/// <summary>
		/// p点に最も近い表面上の点を見つける
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		internal virtual CadPoint GetSurfacePoint(DrawContext d, CadPoint p, double radius)
		{
			return null;
		}

		/// <summary>
		/// 直交点を得る
		/// </summary>
		/// <param name="d"></param>
		/// <param name="p"></param>
		/// <param name="anchor"></param>
		/// <param name="extend"></param>
		/// <returns></returns>
		internal virtual CadPoint GetOrthogonalPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend)
		{
			return null;
		}

		/// <summary>
		/// 直交ベクトルを得る
		/// </summary>
		/// <param name="d"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		internal virtual CadPoint GetOrthogonalVector(DrawContext d, CadPoint p)
		{
			return null;
		}

		/// <summary>
		/// 接線ベクトルを得る
		/// </summary>
		/// <param name="d"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		internal virtual CadPoint GetTangentVector(DrawContext d, CadPoint p)
		{
			return null;
		}

		/// <summary>
		/// 接線点を得る
		/// </summary>
		/// <param name="d"></param>
		/// <param name="p"></param>
		/// <param name="anchor"></param>
		/// <param name="extend"></param>
		/// <returns></returns>
		internal virtual CadPoint GetTangentPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend)
		{
			return null;
		}

		/// <summary>
		/// スナップポイント
		/// </summary>
		/// <returns></returns>
		protected virtual IReadOnlyList<SnapPoint> GetSnapPointArray(DrawContext d)
		{
			return System.Array.Empty<SnapPoint>();
		}

		/// <summary>
		/// キャッシュした外接矩形を返す
		/// </summary>
		/// <returns></returns>
		public CadRect GetCachedExtent(DrawContext d)
		{
			// The extent is computed once and reused until Invalidate clears it.
			if (mCachedExtent == null)
			{
				mCachedExtent = GetExtent(d);
			}

			return mCachedExtent;
		}

		/// <summary>
		/// 矩形に図形が入っているかどうか
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		internal virtual bool CaptureInRect(DrawContext d, CadRect r)
		{
			var shapeExtent = GetCachedExtent(d);
			// Selection by rectangle needs the whole extent inside r, not just an overlap.
			return r.Contains(shapeExtent);
		}

		/// <summary>
		/// 内包している図形の一部が部分図形にヒットしているかどうか。一括選択の処理から呼ばれる。
		/// hitとはヒットテストの略で、引き込み線など内包しないで部分選択させたいときとか、
		/// 全体選択範囲をもっと大きくしないと絶対に中に入らない場合などの処理などに用いられる。
		/// </summary>
		/// <param name="trackShape"></param>
		/// <returns></returns>
		internal virtual bool CaptureInPart(DrawContext d, CadShape trackShape)
		{
			// 内包しているならtrue
			if (trackShape.GetCachedExtent(d).Contains(GetCachedExtent(d)))
				return true;

			// 交差しているならtrue
			return ShapeCrossPointHelper.GetCrossPoint(this, trackShape, false).Count > 0;
		}
		
		/// <summary>
		/// キャッシュしたスナップポイントを返す
		/// </summary>
		/// <returns></returns>
		internal IReadOnlyList<SnapPoint> GetCachedSnapPoints(DrawContext d)
		{
			// Snap points are computed once and reused until Invalidate clears them.
			if (mSnapPointArray == null)
			{
				mSnapPointArray = GetSnapPointArray(d);
			}
			return mSnapPointArray;
		}

		/// <summary>
		/// 一時的なスナップポイント
		/// </summary>
		/// <returns></returns>
		internal virtual IReadOnlyList<SnapPoint> GetTemporarySnapPoints(DrawContext d)
		{
			return System.Array.Empty<SnapPoint>();
		}

		/// <summary>
		/// 外接矩形を返す
		/// </summary>
		/// <returns></returns>
		public virtual CadRect GetExtentWithExtra(DrawContext d)
		{
			return GetCachedExtent(d);
		}
		
		/// <summary>
		/// 外接矩形を返す
		/// </summary>
		/// <returns></returns>
		internal virtual CadRect GetCachedExtentForSnap(DrawContext d)
		{
			return GetCachedExtent(d);
		}

		/// <summary>
		/// 編集可能なハンドルを返す
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public CadPoint GetHandle(int i, DrawContext d, bool isPointEdit = true)
		{
			if (!isPointEdit)
				return GetHandle(i, d);
			else
				return GetEditPoint(i, d);
		}

		/// <summary>
		/// 編集可能なハンドルをセットする
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric = false, bool isPointEdit = true)
		{
			if (!isPointEdit)
				return SetHandle(i, p, d, isIsometric);
			else
				return SetEditPoint(i, p, d, isIsometric);
		}

		/// <summary>
		/// ハンドル数を返す
		/// </summary>
		/// <returns></returns>
		public int NumHandle(bool isPointEdit)
		{
			if (!isPointEdit)
			{
				return NumHandle();
			}
			else
			{
				return NumEditPoint();
			}
		}

		/// <summary>
		/// 編集点数を返す
		/// </summary>
		/// <returns></returns>
		protected virtual int NumEditPoint()
		{
			return NumHandle();
		}

		/// <summary>
		/// 編集点を取得する
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		protected virtual CadPoint GetEditPoint(int i, DrawContext d)
		{
			return GetHandle(i, d);
		}

		/// <summary>
		/// 編集点をセットする
		/// </summary>
		/// <param name="i"></param>
		/// <param name="p"></param>
		/// <param name="d"></param>
		/// <param name="isIsometric"></param>
		/// <returns></returns>
		protected virtual int SetEditPoint(int i, CadPoint p, DrawContext d, bool isIsometric)
		{
			return SetHandle(i, p, d, isIsometric);
		}

		/// <summary>
		/// ハンドルを数を返す
		/// </summary>
		/// <returns></returns>
		protected virtual int NumHandle()
		{
			return 8;
		}

		/// <summary>
		/// ハンドルを取得する
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		protected virtual CadPoint GetHandle(int i, DrawContext d)
		{

			// Handle order runs bottom-left, bottom-center, bottom-right, center-left,
			// center-right, top-left, top-center, top-right; the center has no handle, so 8
			// handles instead of the 9 basis points.
			double[] bx = { 0, 0.5, 1, 0, 1, 0, 0.5, 1 };
			double[] by = { 0, 0, 0, 0.5, 0.5, 1, 1, 1 };

			if (i < 0 || i >= 8)
			{
				i = 0;
			}
			var r = GetCachedExtent(d);
			// Each coordinate interpolates between the extent's edges; for a rect from (10,20) to
			// (30,60), handle 4 (bx=1, by=0.5) gives (30, 40).
			double x = (1 - bx[i]) * r.Left + bx[i] * r.Right;
			double y = (1 - by[i]) * r.Bottom + by[i] * r.Top;
			return new CadPoint(x, y);
		}

		/// <summary>
		/// ハンドル変更
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		protected virtual int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
		{
			// 0  1  2
			// 3     4
			// 5  6  7

			// 反対点
			int[] oh = { 7, 6, 5, 4, 3, 2, 1, 0 };

			// 固定軸　1:X, 2:Y, 3:XY(斜め)
			int[] mp = { 3, 2, 3, 1, 1, 3, 2, 3 };


			if (i < 0 || i >= 8)
			{
				i = 0;
			}

			// The opposite handle stays fixed and serves as the scaling origin, so dragging one
			// corner leaves the diagonal corner in place.
			var o = GetHandle(oh[i], d);
			var s = GetHandle(i, d);

			double mx = 1;
			double my = 1;

			var os = s - o;
			var po = p - o;

			// Bit 1 of mp means the handle scales along X, bit 2 along Y; corner handles (3) scale
			// both, edge midpoints only one.
			if ((mp[i] & 0x1) != 0)
			{
				// 0のときは動かさない
				if (CadMath2D.CadMath.FloatEQ(os.X, 0))
					return i;

				// The scale factor is the ratio of the new offset to the old offset from the fixed
				// point; with o.X=10, s.X=30 and p.X=50, mx = 40/20 = 2.
				mx = po.X / os.X;
			}
			if ((mp[i] & 0x2) != 0)
			{
				// 0のときは動かさない
				if (CadMath2D.CadMath.FloatEQ(os.Y, 0))
					return i;

				my = po.Y / os.Y;

			}

			// Uniform scaling takes the factor from the axis the pointer moved less along, so the
			// shape stays inside the dragged extent.
			if (isIsometric)
			{
				if (System.Math.Abs(po.X) < System.Math.Abs(po.Y))
				{
					mx = my;
				}
				else
				{
					my = mx;
				}
			}

			// 0のときは変更キャンセル(数値に0は入らない想定)
			if (CadMath.FloatEQ(mx, 0) || CadMath.FloatEQ(my, 0))
			{
				return i;
			}

			// 移動させる
			Scale(o, mx, my);

			// 変異後の番号
			int mno = i;
			// A negative factor mirrors the shape, so the dragged handle ends up on the opposite
			// side; snoX swaps left/right and snoY swaps bottom/top, and the caller must continue
			// with the returned index.
			int[] snoX = { 2, 1, 0, 4, 3, 7, 6, 5 };
			int[] snoY = { 5, 6, 7, 3, 4, 0, 1, 2 };
			if (mx < 0)
			{
				mno = snoX[mno];
			}
			if (my < 0)
			{
				mno = snoY[mno];
			}
			return mno;
		}

		/// <summary>
		/// ポイントヒットテスト（点をクリックしたらtrue)
		/// 座標計算に発生する誤差からクリック対象を少し大きく見積もっている。
		/// </summary>
		/// <param name="hit"></param>
		/// <returns></returns>
		internal virtual bool HitTest(DrawContext d, CadPoint hit)
		{
			// 図形の外接したところでヒットテスト
			// 高速化のためのもので外接した大きさが誤っていると意図したヒットにならない難点あり
			// ヒットテスト判定領域が外接した矩形からはみでて正しくヒットテストされない図形
			var ext = GetCachedExtent(d);
			// The cheap extent test, widened by the hit radius, rejects distant points before the
			// costlier off-screen drawing test.
			if (!ext.IsIntersect(hit, d.HitTestRadiusOnPaper))
				return false;

			// 詳細なヒットテストをオフスクリーンで行い、描画したら
			return d.DrawHitTestAndCheck((DrawContext hd) => OnDraw(hd.HitTestGraphics, hd));
		}

		/// <summary>
		/// 操作ガイドの描画
		/// </summary>
		/// <param name="g"></param>
		/// <param name="d"></param>
		protected void DrawControlPointAssistLine(System.Drawing.Graphics g, DrawContext d, CadPoint anchor, CadPoint controlPoint)
		{
			// Width 0 draws the guide line one pixel wide whatever the zoom.
			d.Pen.Width = 0;
			var a = DrawContext.PaperToCanvas(anchor);
			var c = DrawContext.PaperToCanvas(controlPoint);
			g.DrawLine(d.Pen, a, c);
		}

		/// <summary>
		/// シリアライズ
		/// </summary>
		/// <param name="w"></param>
		internal abstract void Write(ParSerializeWriter w, SerializeContext ctx);

		/// <summary>
		/// デシリアライズ
		/// </summary>
		/// <param name="r"></param>
		internal abstract void Read(ParSerializeReader r, SerializeContext ctx);
	}
}
