/*
 * Converts CAD shapes (lines, polylines, arcs, circles, splines, Bezier shapes and paths) into
 * cubic Bezier geometry, either as one BezierShape, as elements appended to an existing PathShape,
 * or as a path list chained from many shapes. Every curve conversion relies on a flat point layout
 * from CurveConverter: a start point followed by groups of three points (two controls, then the
 * segment end). CreatePathFromShapes first lets MakeSelfClosedShapePath emit shapes that close on
 * themselves. It then scans a copied list over and over, joining shapes whose ends meet the
 * current path's last point and nulling each entry once it is consumed, with PathState holding the
 * open path's start and last point between steps. The line color and flag attributes are carried
 * onto the result when the source has them.
 */
using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Path;
using PreCad.Shape;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PreCad.Shape.Helpers
{
    /// <summary>
    ///  Shape コレクションの要素の変換クラスです。
    /// </summary>
    public static class ShapeConverters
    {
        /// <summary>
        ///  指定した形状を Bezier に変換します。
        /// </summary>
        /// <param name="shape"> Bezier に変換する形状 </param>
        /// <returns> 変換後の Bezier 形状。変換できない場合は null </returns>
        public static BezierShape? CurveToBezierShape( CadShape shape )
        {
            // bz stays null when the shape matches none of the handled types, and that null is the
            // method's "cannot convert" result.
            BezierShape? bz = null;

            if ( shape is LineShape l ) {
                bz = new BezierShape();
                bz.AddPoint( l.P0.Copy() );
                // A line becomes one cubic segment whose first control sits on P0 and whose second
                // control and end sit on P1, so the curve stays straight; points are copied so the
                // new shape does not share them with the line.
                bz.AddCurve( l.P0.Copy(), l.P1.Copy(), l.P1.Copy() );
                bz.StartArrowStyle.Set( l.StartArrowStyle );
                bz.EndArrowStyle.Set( l.EndArrowStyle );
            } else if ( shape is PolylineShape p ) {
                bz = new BezierShape();
                // The callback receives each segment (p0, p1). Only the first segment adds its
                // start point, so shared vertices are not added twice; each segment becomes a
                // curve with its controls at its ends, as a line does. With IsClosed set, the
                // closing segment back to the first point is included.
                PolylineHelper.EnumPoints( p.Points, p.IsClosed, ( p0, p1, i ) => {
                    if ( i == 0 ) {
                        bz.AddPoint( p0.Copy() );
                    }
                    bz.AddCurve( p0.Copy(), p1.Copy(), p1.Copy() );
                    return true;
                } );
                // Arrow styles are applied only to an open polyline; a closed one has no free ends
                // to carry them.
                if ( ! p.IsClosed ) {
                    bz.StartArrowStyle.Set( p.StartArrowStyle );
                    bz.EndArrowStyle.Set( p.EndArrowStyle );
                }
            } else if ( shape is ArcShape a ) {
                bz = new BezierShape();
                // The result is the flat layout: for a two-segment arc, 7 points, with index 0 as
                // the start, then i = 1 (1, 2, 3) and i = 4 (4, 5, 6) as the two segments.
                var path = CurveConverter.ArcToBezier3( a.P0, a.Radius, a.Flatness, 
                                                                a.Angle, a.StartAngle, a.SweepAngle );
                // An empty conversion is reported as an exception rather than as a null result, so
                // callers see an arc failure differently from an unsupported type.
                if ( path.Length == 0 ) {
                    throw new ArithmeticException( $"CurveToBezierShape(): Could not convert arc to path.: {a}" );
                }
                bz.AddPoint( path[0] );
                // The loop steps by three from index 1, so it relies on the array length being 1 +
                // 3n.
                for ( int i = 1; i < path.Length; i += 3 ) {
                    bz.AddCurve( path[i], path[i + 1], path[i + 2] );
                }
                bz.StartArrowStyle.Set( a.StartArrowStyle );
                bz.EndArrowStyle.Set( a.EndArrowStyle );
            } else if ( shape is CircleShape c ) {
                bz = new BezierShape();
                // A circle is closed, so, unlike the open shapes, no arrow styles are applied
                // here.
                var path = CurveConverter.CircleToBezier3( c.P0, c.Radius, c.Flatness, c.Angle );
                bz.AddPoint( path[0] );
                for ( int i = 1; i < path.Length; i += 3 ) {
                    bz.AddCurve( path[i], path[i + 1], path[i + 2] );
                }
            } else if ( shape is SplineShape sp ) {
                bz = new BezierShape();
                // Splines are converted with the shared default tension and the shape's own
                // closedness; an empty result still yields a non-null BezierShape with no points.
                var pathList = CurveConverter.SplineToBezier( sp.Points, SplineShape.DefaultTension, sp.IsClosed );
                if ( pathList.Count > 0 ) {
                    bz.AddPoint( pathList[0] );
                    for ( int i = 1; i < pathList.Count; i += 3 ) {
                        bz.AddCurve( pathList[i], pathList[i + 1], pathList[i + 2] );
                    }
                }
                // As with polylines, arrow styles go only onto an open spline.
                if ( ! sp.IsClosed ) {
                    bz.StartArrowStyle.Set( sp.StartArrowStyle );
                    bz.EndArrowStyle.Set( sp.EndArrowStyle );
                }
                
            } else if ( shape is BezierShape bzz ) {
                // A Bezier input is returned as its Clone, and the attribute step below then
                // reapplies color and flag onto that clone.
                bz = (BezierShape)bzz.Clone();
            }

            if ( bz != null ) {
                // Only these two attributes are transferred; when the source returns null for one,
                // the new shape keeps whatever it already had.
                var c = shape.GetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT );
                if ( c != null ) {
                    bz.SetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, c );
                }
                var layer = shape.GetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_FLAG_INT );
                if ( layer != null ) {
                    bz.SetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_FLAG_INT, layer );
                }
            }

            return bz;
        }

        /// <summary>
        /// Path 形状に指定の形状をパスとして追加します。
        /// </summary>
        /// <param name="pathShape"> Path の形状 </param>
        /// <param name="shape"> 追加する形状 </param>
        /// <param name="copyStyle"> スタイルをコピーする場合は true </param>
        /// <returns> 追加された場合は true、追加できなかった場合は false </returns>
        /// <exception cref="ArithmeticException"> Arc の計算に失敗した場合 </exception>
        public static bool AddShapeToPath( PathShape pathShape, CadShape shape, bool copyStyle )
        {
            // Each branch builds its element list through a PathMaker callback and appends it to
            // pathShape; an unsupported type returns false before any attribute is touched.
            if ( shape is LineShape l ) {
                var list = PathMaker.CreatePathList( pm => {
                    pm.BeginPath( l.P0 );
                    pm.AddLine( l.P1 );
                    // EndPath(false) leaves the line as an open subpath.
                    pm.EndPath( false );
                } );
                pathShape.AddPath( list );
            } else if ( shape is PolylineShape p ) {
                // A polyline with fewer than two points adds nothing, yet the method still goes on
                // to the style step and returns true.
                if ( p.Points.Count > 1 ) {
                    var list = PathMaker.CreatePathList( pm => {
                        pm.AddPolyline( p.Points, p.IsClosed );
                    } );
                    pathShape.AddPath( list );
                }
            } else if ( shape is ArcShape a ) {
                // The same flat layout as in CurveToBezierShape: the first point opens the subpath
                // and each following triple becomes one AddBezier call.
                var bz = CurveConverter.ArcToBezier3( a.P0, a.Radius, a.Flatness, a.Angle, a.StartAngle, a.SweepAngle );
                if ( bz.Length == 0 ) {
                    throw new ArithmeticException( $"AddShapeToPath(): Could not convert arc to path.: {a}" );
                }
                var list = PathMaker.CreatePathList( pm => {
                    pm.BeginPath( bz[0] );
                    for ( int i = 1; i < bz.Length; i += 3 ) {
                        pm.AddBezier( bz[i], bz[i + 1], bz[i + 2] );
                    }
                    pm.EndPath( false );
                } );
                pathShape.AddPath( list );
            } else if ( shape is CircleShape c ) {
                var list = PathMaker.CreatePathList( pm => {
                    pm.AddCircle( c.P0, c.Radius, c.Flatness, c.Angle );
                } );
                pathShape.AddPath( list );
            } else if ( shape is BezierShape b ) {
                // A BezierShape's Points already use the flat layout, so they are replayed
                // directly; an empty shape adds nothing but still counts as added.
                if ( b.Points.Count > 0 ) {
                    var list = PathMaker.CreatePathList( pm => {
                        pm.BeginPath( b.Points[0] );
                        for ( int i = 1; i < b.Points.Count; i += 3 ) {
                            pm.AddBezier( b.Points[i], b.Points[i + 1], b.Points[i + 2] );
                        }
                        pm.EndPath( false );
                    } );
                    pathShape.AddPath( list );
                }
            } else if ( shape is SplineShape sp ) {
                var bz = CurveConverter.SplineToBezier( sp.Points, SplineShape.DefaultTension, sp.IsClosed );
                if ( bz.Count > 0 ) {
                    var list = PathMaker.CreatePathList( pm => {
                        pm.BeginPath( bz[0] );
                        for ( int i = 1; i < bz.Count; i += 3 ) {
                            pm.AddBezier( bz[i], bz[i + 1], bz[i + 2] );
                        }
                        // The spline's own closedness is passed on here, whereas the line, arc and
                        // Bezier branches always end open.
                        pm.EndPath( sp.IsClosed );
                    } );
                    pathShape.AddPath( list );
                }
            } else if ( shape is PathShape ps ) {
                // For a PathShape, Copy() of each element is appended rather than the source
                // element objects themselves.
                List<IPathElement> list = new List<IPathElement>();
                foreach ( var i in ps.PathElements ) {
                    list.Add( i.Copy() );
                }
                pathShape.AddPath( list );
            } else {
                return false;
            }

            // With copyStyle set, each call writes the source's attributes onto pathShape, so
            // adding several shapes leaves the values of the last one that had them.
            if ( copyStyle ) {
                var c = shape.GetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT );
                if ( c != null ) {
                    pathShape.SetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, c );
                }
                var layer = shape.GetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_FLAG_INT );
                if ( layer != null ) {
                    pathShape.SetAttribute( PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_FLAG_INT, layer );
                }
            }
            return true;
        }

        /// <summary>
        ///  Shape のリストから Path Element のリストを作成します。
        /// </summary>
        /// <param name="shapeList"> 形状のリスト </param>
        /// <param name="forceClose">true : 始点と終点が一致しないした場合強制的に接続する <br/>
        ///                          false: リストのとおりに Path を作る </param>
        /// <returns> Path Element のリスト </returns>
        public static List<IPathElement> CreatePathFromShapes( IReadOnlyList<CadShape> shapeList, bool forceClose )
        {
            // The List constructor copies references into a new list, so nulling consumed entries
            // below leaves the caller's list untouched.
            var shapes = new List<CadShape>( shapeList );
            var list = PathMaker.CreatePathList( pm => {
                // self closed 形状を出力する
                MakeSelfClosedShapePath( pm, shapes );
                // 始点と終点接続最適化
                var st = new PathState();
                // Each pass scans the whole list; IsAllNull stays true only when every entry was
                // already null, which ends the loop, and IsConnecting records whether any shape
                // joined the open path during this pass.
                do {
                    st.IsAllNull = true;
                    st.IsConnecting = false;
                    for ( int i = 0; i < shapes.Count; i++ ) {
                        // 比較中か、
                        // 比較する図形がなくなるまで繰り返す
                        if ( shapes[i] == null ) {
                            continue;
                        }
                        st.IsAllNull = false;
                        // A line joins when either end meets st.Last and is walked toward its
                        // other end; the first unconsumed shape seen while no path is open begins
                        // a path at its own start, so it always matches and is consumed.
                        if ( shapes[i] is LineShape l ) {
                            if ( st.Start == null ) {
                                st.Start = l.P0.Copy();
                                pm.BeginPath( st.Start );
                                st.Last = st.Start;
                            }
                            if ( CadPoint.PointEQ( st.Last, l.P0 ) ) {              // s ----l0-----
                                st.Last = l.P1.Copy();                              // ------l1-----e
                                pm.AddLine( st.Last );
                                shapes[i] = null;
                                st.IsConnecting = true;
                            } else if ( CadPoint.PointEQ( st.Last, l.P1 ) ) {       // s ----l1-----
                                st.Last = l.P0.Copy();                              // ------l0-----e
                                pm.AddLine( st.Last );
                                shapes[i] = null;
                                st.IsConnecting = true;
                            }
                        } else if ( shapes[i] is PolylineShape pl ) {
                            // Only polylines with at least two points take part; shorter ones are
                            // dropped without output.
                            if ( pl.Points.Count > 1 ) {
                                if ( st.Start == null ) {
                                    st.Start = pl.Points[0].Copy();
                                    pm.BeginPath( st.Start );
                                    st.Last = st.Start;
                                }
                                if ( CadPoint.PointEQ( st.Last, pl.Points[0] ) ) {
                                    for ( int j = 1; j < pl.Points.Count; j++ ) {
                                        pm.AddLine( pl.Points[j].Copy() );
                                    }
                                    st.Last = pl.Points.Last();
                                    shapes[i] = null;
                                    st.IsConnecting = true;
                                } else if ( CadPoint.PointEQ( st.Last, pl.Points.Last() ) ) {
                                    // Reverse join: the points are walked from the second-to-last
                                    // down to index 0, so the path ends on the polyline's first
                                    // point.
                                    for ( int j = pl.Points.Count - 2; j >= 0; j-- ) {
                                        pm.AddLine( pl.Points[j].Copy() );
                                    }
                                    st.Last = pl.Points[0];
                                    shapes[i] = null;
                                    st.IsConnecting = true;
                                }
                            } else {
                                shapes[i] = null;
                            }
                        } else if ( shapes[i] is ArcShape a ) {
                            if ( st.Start == null ) {
                                st.Start = a.GetStartPoint();
                                pm.BeginPath( st.Start );
                                st.Last = st.Start;
                            }
                            // とりあえず始点と終点の距離だけで...
                            if ( CadPoint.PointEQ( st.Last, a.GetStartPoint() ) ) {
                                CurveConverter.ArcDirection d;
                                if ( a.SweepAngle >= 0.0 ) {
                                    // For example, a sweep of 90 gives LowerLeft, 270 gives
                                    // UpperLeft, and -90 gives LowerRight.
                                    d = a.SweepAngle < 180.0 ? CurveConverter.ArcDirection.LowerLeft : CurveConverter.ArcDirection.UpperLeft;
                                } else {
                                    d = -a.SweepAngle < 180.0 ? CurveConverter.ArcDirection.LowerRight : CurveConverter.ArcDirection.UpperRight;
                                }
                                pm.AddArc( a.Radius, a.GetEndPoint(), d, a.Flatness, a.Angle );
                                st.Last = a.GetEndPoint();
                                shapes[i] = null;
                                st.IsConnecting = true;
                            } else if ( CadPoint.PointEQ( st.Last, a.GetEndPoint() ) ) {
                                CurveConverter.ArcDirection d;
                                if ( a.SweepAngle >= 0.0 ) {
                                    d = a.SweepAngle < 180.0 ? CurveConverter.ArcDirection.LowerRight : CurveConverter.ArcDirection.UpperRight;
                                } else {
                                    d = -a.SweepAngle < 180.0 ? CurveConverter.ArcDirection.LowerLeft : CurveConverter.ArcDirection.UpperLeft;
                                }
                                pm.AddArc( a.Radius, a.GetStartPoint(), d, a.Flatness, a.Angle );
                                st.Last = a.GetStartPoint();
                                shapes[i] = null;
                                st.IsConnecting = true;
                            }
                        } else if ( shapes[i] is BezierShape b ) {
                            // Only Bezier shapes with more than three points, that is, at least
                            // one full segment, are chained; shorter ones are dropped.
                            if ( b.Points.Count > 3 ) {
                                if ( st.Start == null ) {
                                    st.Start = b.Points[0].Copy();
                                    pm.BeginPath( st.Start );
                                    st.Last = st.Start;
                                }
                                if ( CadPoint.PointEQ( st.Last, b.Points[0] ) ) {
                                    for ( int j = 1; j < b.Points.Count; j++ ) {
                                        pm.AddLine( b.Points[j].Copy() );
                                    }
                                    st.Last = b.Points.Last();
                                    shapes[i] = null;
                                    st.IsConnecting = true;
                                } else if ( CadPoint.PointEQ( st.Last, b.Points.Last() ) ) {
                                    // Reverse join walks the points from the second-to-last down
                                    // to index 0, so the path ends on the shape's first point.
                                    for ( int j = b.Points.Count - 2; j >= 0; j-- ) {
                                        pm.AddLine( b.Points[j].Copy() );
                                    }
                                    st.Last = b.Points[0];
                                    shapes[i] = null;
                                    st.IsConnecting = true;
                                }
                            } else {
                                shapes[i] = null;
                            }
                        } else if ( shapes[i] is SplineShape sp ) {
                            // The spline is converted again on every pass while it stays
                            // unconsumed, since only the converted points are compared against
                            // st.Last.
                            var bz = CurveConverter.SplineToBezier( sp.Points, SplineShape.DefaultTension, sp.IsClosed );
                            if ( bz.Count > 3 ) {
                                if ( st.Start == null ) {
                                    st.Start = bz[0];
                                    pm.BeginPath( st.Start );
                                    st.Last = st.Start;
                                }
                                if ( CadPoint.PointEQ( st.Last, bz[0] ) ) {
                                    for ( int j = 1; j < bz.Count; j++ ) {
                                        pm.AddLine( bz[j].Copy() );
                                    }
                                    st.Last = bz.Last();
                                    shapes[i] = null;
                                    st.IsConnecting = true;
                                } else if ( CadPoint.PointEQ( st.Last, bz.Last() ) ) {
                                    for ( int j = bz.Count - 2; j >= 0; j-- ) {
                                        pm.AddLine( bz[j] );
                                    }
                                    st.Last = bz[0];
                                    shapes[i] = null;
                                    st.IsConnecting = true;
                                }
                            } else {
                                shapes[i] = null;
                            }
                        } else {
                            // Any other type is dropped with no output; circles, paths and
                            // full-sweep arcs never reach this point because
                            // MakeSelfClosedShapePath already consumed them.
                            shapes[i] = null;
                        }
                        // After each shape, a path that has come back to its start is closed. For
                        // example, lines (0,0)-(1,0), (1,0)-(0,1) and (0,1)-(0,0) chain to Last =
                        // (0,0), which equals Start, so EndPath(true) runs.
                        if ( st.Start != null && CadPoint.PointEQ( st.Start, st.Last ) ) {
                            pm.EndPath( true );
                            st.Start = null;
                        } else if ( ! st.IsConnecting ) {
                            // Because IsConnecting resets only at the start of a pass, a path that
                            // gained a shape earlier in the pass stays open until a later pass
                            // finds no match.
                            pm.EndPath( forceClose );
                            st.Start = null;
                        }
                    }
                } while ( ! st.IsAllNull );
            } );
            // The list holds the self-closed shapes first, then the chained paths in the order
            // they were finished.
            return list;
        }

        /// <summary>
        /// 始点と終点見つからなくても出力する始点と終点が一致する形を出力する
        /// </summary>
        /// <param name="pm"> PathMaker </param>
        /// <param name="shapes"> 形状リストのコピー </param>
        private static void MakeSelfClosedShapePath( PathMaker pm, List<CadShape> shapes )
        {
            // Shapes that close on their own are emitted here as closed subpaths and nulled so the
            // chaining loop skips them; circles and path shapes are always consumed, the others
            // only when they close.
            for ( int i = 0; i < shapes.Count; i++ ) {
                if ( shapes[i] == null ) {
                    continue;
                }
                var item = shapes[i];
                // The endpoint-equality test stands outside the two-point guard, so an open
                // polyline whose first and last points meet is also treated as closed.
                if ( item is PolylineShape ) {
                    // The endpoint-equality test lies outside the two-point guard, so a
                    // single-point polyline also counts as closed.
                    var pl = item as PolylineShape;
                    if ( ( pl.Points.Count > 1 && pl.IsClosed ) ||
                         ( pl.Points.Count > 0 && CadPoint.PointEQ( pl.Points[0], pl.Points.Last() ) ) ) {
                        // The points are passed as a copy from PolylineHelper, and the polyline is
                        // always written with closed set.
                        pm.AddPolyline( PolylineHelper.CopyPoints( pl.Points ), true );
                        shapes[i] = null;
                    }

                } else if ( item is ArcShape ) {
                    var arc = item as ArcShape;
                    // An arc whose sweep is ±360 is written as a full circle.
                    if ( CadMath.FloatEQ( Math.Abs( arc.SweepAngle ), 360.0 ) ) {
                        // A full circle is emitted from the arc's centre, radius, flatness and
                        // angle; the start angle plays no part.
                        pm.AddCircle( arc.P0, arc.Radius, arc.Flatness, arc.Angle );
                        shapes[i] = null;
                    }

                } else if ( item is CircleShape ) {
                    var c = item as CircleShape;
                    // Every circle is consumed here, whatever its radius.
                    pm.AddCircle( c.P0, c.Radius, c.Flatness, c.Angle );
                    shapes[i] = null;

                } else if ( item is BezierShape ) {
                    var b = item as BezierShape;
                    // A Bezier shape counts as closed when its first and last points are equal;
                    // its triples are then replayed and the subpath is closed.
                    if ( b.Points.Count > 0 && CadPoint.PointEQ( b.Points[0], b.Points.Last() ) ) {
                        pm.BeginPath( b.Points[0] );
                        for ( int j = 1; j < b.Points.Count; j += 3 ) {
                            pm.AddBezier( b.Points[j], b.Points[j + 1], b.Points[j + 2] );
                        }
                        pm.EndPath( true );
                        shapes[i] = null;
                    }

                } else if ( item is SplineShape ) {
                    var s = item as SplineShape;
                    // For splines, closedness is judged on the converted Bezier points rather than
                    // on the IsClosed flag alone.
                    var bz = CurveConverter.SplineToBezier( s.Points, SplineShape.DefaultTension, s.IsClosed );
                    if ( bz.Count > 0 && CadPoint.PointEQ( bz[0], bz.Last() ) ) {
                        pm.BeginPath( bz[0] );
                        for ( int j = 1; j < bz.Count; j += 3 ) {
                            pm.AddBezier( bz[j], bz[j + 1], bz[j + 2] );
                        }
                        pm.EndPath( true );
                        shapes[i] = null;
                    }

                } else if ( item is PathShape ) {
                    // The elements are copied through PathHelper.CreateCopy; an empty path adds
                    // nothing yet is still marked consumed below.
                    List<IPathElement> list = PathHelper.CreateCopy( ( ( PathShape )item ).PathElements );
                    if ( list.Count > 0 ) {
                        pm.AddPathElements( list );
                    }
                    shapes[i] = null;
                } 
            }
        }

        /// <summary>
        ///  Path を作るための情報を管理するクラスです。
        /// </summary>
        private class PathState
        {
            /// <summary>
            /// パスの始点。パスがない場合は null
            /// </summary>
            public CadPoint? Start = null;

            /// <summary>
            /// パスの終点。パスがない場合は null
            /// </summary>
            public CadPoint? End = null;

            /// <summary>
            /// パスの最後の座標
            /// </summary>
            public CadPoint Last = new ();

            /// <summary>
            /// 全部の形状が削除された場合は true
            /// </summary>
            public bool IsAllNull = false;

            /// <summary>
            /// 接続している場合は true
            /// </summary>
            public bool IsConnecting = false;
        }
    }
}
