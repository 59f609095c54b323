using PreCad.Shape;
using PreCad.Shape.Style;
using System.Collections.Generic;

namespace ExchangeDxf {
	/// <summary>
	/// BLOCK の図形のリスト
	/// </summary>
	internal class DxfBlockShapeEntity {
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DxfBlockShapeEntity() {
		}

		/// <summary>
		/// 図形をリストに追加
		/// </summary>
		/// <param name="s">図形と図形データがある DXF レイヤ</param>
		public void Add( DxfShapeLayerPair s ) {
			entities.Add( s );
		}

		/// <summary>
		/// CadShape の GroupShape にして返す
		/// </summary>
		/// <param name="color">色（ByBlock をByLayer に変換するため）</param>
		/// <param name="lineType">線種（ByBlock をByLayer に変換するため）</param>
		/// <param name="width">線幅（ByBlock をByLayer に変換するため）</param>
		/// <returns>CadShape の GroupShape</returns>
		public GroupShape CreateGroupShape( int color, LineType lineType, float width ) {
			GroupShape gs = new GroupShape();
			foreach( var s in entities ) {
				// A nested block is built from its own colour, line type and width, so this call's
				// ByBlock values are not passed into it.
				DxfBlockShape bs = s.Shape as DxfBlockShape;
				if( bs != null ) {
					gs.Add( bs.CreateGroupShape() );
				} else {
					CadShape cs = s.Shape as CadShape;
					if( cs != null ) {
						// Clone so the stored block parts stay unchanged when the same block is
						// inserted many times.
						CadShape newShape = cs.Clone();
						if( s.Flag != 0 ) {
							// BLOCK図形に ByBlock の指定がある場合は処理
							if( ( s.Flag & DxfReader.DXF_BYBLOCK_COLOR ) != 0 ) {
								// 図形の色を ByBlock → ByLayer に置き換える
								newShape.SetLineColor( color );
								newShape.SetTextColor( color );
								// Only a closed polyline also takes the block colour as its fill.
								PolylineShape ps = newShape as PolylineShape;
								if( ps != null ) {
									if( ps.IsClosed ) {
										ps.SetFillColor( color );
									}
								}
							}
							if( ( s.Flag & DxfReader.DXF_BYBLOCK_LTYPE ) != 0 ) {
								// 図形の線種を ByBlock → ByLayer に置き換える
								newShape.SetAttribute( 103, lineType.Name );
							}
							if( ( s.Flag & DxfReader.DXF_BYBLOCK_WIDTH ) != 0 ) {
								// 図形の線幅を ByBlock → ByLayer に置き換える
								newShape.SetAttribute( 102, width );
							}
							gs.Add( newShape );
						} else {
							// Without ByBlock flags the part is copied as it is.
							gs.Add( cs.Clone() );
						}

					}
				}
			}
			return gs;
		}

		/// <summary>
		/// 図形のリスト
		/// </summary>
		private List<DxfShapeLayerPair> entities = new List<DxfShapeLayerPair>();
	}
}
