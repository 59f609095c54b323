using CadMath2D;
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeDxf {
	/// <summary>
	/// BLOCK の図形
	/// </summary>
	internal class DxfBlockShape {
		/// <summary>
		/// 通常のコンストラクタ
		/// </summary>
		/// <param name="p0">挿入点</param>
		/// <param name="magX">X方向の拡大率</param>
		/// <param name="magY">Y方向の拡大率</param>
		/// <param name="angle">回転角</param>
		/// <param name="color">色</param>
		/// <param name="lineType">線種</param>
		/// <param name="width">線幅</param>
		/// <param name="entity">図形</param>
		public DxfBlockShape(CadPoint p0, double magX, double magY, double angle,
			int color, LineType lineType, float width, DxfBlockShapeEntity entity) {

			P0 = p0;
			MagX = magX;
			MagY = magY;
			Angle = angle;
			Color = color;
			LineType = lineType;
			LineWidth = width;
			Entity = entity;
		}

		/// <summary>
		/// このブロック図形をグループ型図形にして返す
		/// </summary>
		/// <returns>グループ型図形</returns>
		public GroupShape CreateGroupShape() {
			if( Entity != null ) {
				CadPoint p0 = new CadPoint();
				// Order matters: scale about the origin, then rotate about it, then move to the
				// insertion point; rotating before a non-uniform scale would skew the parts.
				GroupShape gs = Entity.CreateGroupShape( Color, LineType, LineWidth );
				gs.ScaleWithParameter( p0, MagX, MagY, false );
				// Angle is held in degrees, so it is converted here.
				gs.Rotate( p0, CadMath.DegToRad( Angle ) );
				gs.Offset( P0 );
				return gs;
			}
			// A block without an entity list gives an empty group rather than null.
			return new GroupShape();
		}

		/// <summary>
		/// 拡大
		/// </summary>
		/// <param name="p0">拡大の原点</param>
		/// <param name="mx">X方向の拡大率</param>
		/// <param name="my">Y方向の拡大率</param>
		public void Magnify( CadPoint p0, double mx, double my ) {
			// The insertion point moves and the scale factors accumulate, e.g. MagX 2 magnified by
			// 0.5 becomes 1.
			P0.Magnify( p0, mx, my );
			MagX *= mx;
			MagY *= my;
		}

		/// <summary>
		/// 移動
		/// </summary>
		/// <param name="dp">移動量</param>
		public void Offset( CadPoint dp ) {
			P0.Offset( dp );
		}

		/// <summary>
		/// 回転
		/// </summary>
		/// <param name="p0">回転の中心</param>
		/// <param name="rad">回転角（ラジアン）</param>
		public void Rotate( CadPoint p0, double rad ) {
			P0.Rotate( p0, rad );
			double ang = CadMath.RadToDeg( rad );
			// The angle stays in degrees within one turn, e.g. 350 plus 20 gives 10.
			Angle = CadMath.NormalizeAngle360( Angle + ang );
		}
		/// <summary>
		/// 挿入点
		/// </summary>
		public CadPoint P0;

		/// <summary>
		/// X方向の拡大率
		/// </summary>
		public double MagX;

		/// <summary>
		/// Y方向の拡大率
		/// </summary>
		public double MagY;

		/// <summary>
		/// 回転角度
		/// </summary>
		public double Angle;

		/// <summary>
		/// 色
		/// </summary>
		public int Color;

		/// <summary>
		/// 線種
		/// </summary>
		public LineType LineType;

		/// <summary>
		/// 線幅
		/// </summary>
		public float LineWidth;

		/// <summary>
		/// 図形
		/// </summary>
		public DxfBlockShapeEntity Entity;
	}
}
