/*
 * Draws a rectangle, optionally rotated, as a closed four-point polyline built from up to three
 * clicks. SetPoint is called on each pointer event and rebuilds all four vertices every time. It
 * copies the current point into every slot of mP not yet fixed by ProcessCount: slot 0 is the
 * first corner or the center, slot 1 is the opposite corner, and slot 2 is the direction point.
 * The Width, Height and Angle options replace the measured sizes or the third-click rotation, and
 * Center makes the first point the middle. The context menu and OnCommand toggle Polyline and
 * Center through the same command strings.
 */
using CadMath2D;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using System.Collections.Generic;

namespace PreCad.Tool
{
    /// <summary>
    /// 矩形作図ツール
    /// </summary>
    internal class RectangleTool : DrawTool
    {
        /// <summary>
        /// 幅
        /// </summary>
        private readonly OptionItemDouble mWidth = new("Width", false, 100, true);

        /// <summary>
        /// 高さ
        /// </summary>
        private readonly OptionItemDouble mHeight = new("Height", false, 100, true);

        /// <summary>
        /// 角度
        /// </summary>
        private readonly OptionItemDouble mAngle = new("Angle", true, 0, false);

        /// <summary>
        /// ポリラインオプションのパラメータ値
        /// </summary>
        private readonly OptionItemBoolean mPolyline = new("Polyline");
        /// <summary>
        /// When checked, the first point is the center and each size is spread evenly to both sides
        /// of it.
        /// </summary>
        private readonly OptionItemBoolean mCenter = new("Center");

        /// <summary>
        /// 座標点
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[3];
    
        /// <summary>
        /// ステータスメッセージへのアクセサ
        /// </summary>
        public override string StatusMessageSet => Properties.Resources.ToolStatusMessageSet_Rect;

        /// <summary>
        /// ツールが有効化されるときの通知イベントハンドラ
        /// </summary>
        protected override void OnActivating()
        {
            base.OnActivating();

            // オプションアイテム
            DrawController.AddOptionItem( mWidth, Properties.Resources.ToolOption_Width, 80 );
            DrawController.AddOptionItem( mHeight, Properties.Resources.ToolOption_Height, 80 );
            DrawController.AddOptionItem( mAngle, Properties.Resources.ToolOption_Angle, 80 );
            DrawController.AddOptionItem( mPolyline, Properties.Resources.ToolOption_Polyline, 80 );
            DrawController.AddOptionItem(mCenter, Properties.Resources.ToolOption_Center, 80);
        }

        /// <summary>
        /// ツールがアクティブになったときの通知コールバック
        /// </summary>
        public override void OnActivated()
        {
            // Set before the base call so the mode is already in place while base activation runs.
            ShiftKeyMode = ShiftKeyMode.Isometric;
            base.OnActivated();
        }

        /// <summary>
        /// ポイント設定のコールバック
        /// </summary>
        /// <param name="p">ドキュメント座標での座標</param>
        /// <param name="buttonAction">クリック動作</param>
        /// <param name="key">押下されたキー</param>
        /// <returns>設定を完了したか</returns>
        public override bool SetPoint( CadPoint p, ButtonAction buttonAction, ModifierKey key )
        {
            // 図形を決める
            var s = GetNewShape<PolylineShape>(buttonAction == ButtonAction.Down, s =>
            {
                // 初回のみ
                for (var i = 0; i < 4; ++i)
                {
                    // Runs only when GetNewShape creates the shape. The four placeholder vertices
                    // and the closing flag give a rectangle outline, and the vertices are
                    // overwritten below in TL, BL, BR, TR order.
                    s.AddPoint( new CadPoint() );
                }
                s.IsClosed = true;
            } );
            // With no shape to edit, the click is not treated as finishing anything.
            if (s == null)
            {
                return false;
            }
            s.Invalidate();

            // 図形の属性を設定する
            ApplyAttributes( s, new[] { 100, 2000 } );

            // 現在点を各点に設定しておく
            for (var i = ProcessCount; i < 3; ++i)
            {
                // Slots below ProcessCount hold points already fixed, and the rest follow the
                // cursor. With ProcessCount 0 all three slots equal p, which gives a zero-size
                // rectangle until the second point moves.
                mP[i] = p.Copy();
            }

            // グリッド回転角
            var gridAngleRad = CadMath.DegToRad( GridAngle );
            // 角度パラメータ値を加算
            if (mAngle.IsChecked)
            {
                // The option angle is added on top of the grid angle, not used in place of it.
                gridAngleRad += CadMath.DegToRad( mAngle.Value );
            }

            CadRect p1;

            // 矩形の大きさを決める x, y
            var wp = (mP[1] - mP[0]).RotatePoint( -gridAngleRad );

            // wp is the diagonal from the first point to the second, turned back into the
            // unrotated grid frame, so its X and Y are the rectangle's own width and height. In
            // center mode with no fixed sizes, first point (0,0), second point (30,-20) and angle
            // 0 give half sizes 30 and 20 and the rectangle (-30,-20)-(30,20).
            if (mCenter.IsChecked)
            {
                // 中点指定モード
                var leftw = mWidth.IsChecked ? DrawController.DocToPaper(mWidth, true) * 0.5 : System.Math.Abs(wp.X);
                var lefth = mHeight.IsChecked ? DrawController.DocToPaper(mHeight, true) * 0.5 : System.Math.Abs(wp.Y);

                p1 = new CadRect( mP[0].X - leftw, mP[0].Y - lefth, mP[0].X + leftw, mP[0].Y + lefth );

            }
            else
            {
                // 矩形指定モード
                var dx = mWidth.IsChecked ? DrawController.DocToPaper( mWidth, true ) : wp.X;
                // Corner mode keeps the signs of wp, so the rectangle grows toward wherever the
                // second point lies. Fixed Width and Height extend in the positive X and Y
                // directions before rotation.
                var dy = mHeight.IsChecked ? DrawController.DocToPaper( mHeight, true ) : wp.Y;

                p1 = new CadRect( mP[0].X, mP[0].Y, mP[0].X + dx, mP[0].Y + dy );
            }

            // 初回のみ2回目処理へジャンプ (P0確定のみの時) か？
            // ・Width / Height を指定した
            if( buttonAction == ButtonAction.Up && ProcessCount == 0 && mWidth.IsChecked && mHeight.IsChecked )
            {
                // With both sizes fixed, a second point adds nothing, so releasing the first click
                // advances straight to the rotation step. If Angle is also checked, the completion
                // test below passes on this same call.
                ProcessCount++;
            }

            // 2回目以降か？
            if( ProcessCount == 2 && mAngle.IsChecked == false )
            {
                // The third point sets the rotation: the angle of the line from the first point to
                // it replaces the grid angle, while the size in wp was already measured in the
                // grid frame.
                gridAngleRad = (mP[2]-mP[0]).GetAngle();

                // 補助線
                DrawController.SupportLine.SetLine( mP[0], mP[2], true );
            }

            // 位置整列
            p1.Sort();

            // 図形の座標を決める
            s.Points[0].Set( p1.TopLeft() );
            // After Sort orders the rect's edges, the corners come out in the same winding
            // whichever way the drag went. The vertices are written unrotated, and then the whole
            // shape is turned about the first point.
            s.Points[1].Set( p1.BottomLeft() );
            s.Points[2].Set( p1.BottomRight() );
            s.Points[3].Set( p1.TopRight() );

            // 回転
            s.Rotate( mP[0], gridAngleRad );

            // The shape is finished after the third point, or after the second when a fixed angle
            // makes the rotation step unnecessary.
            if ( ProcessCount == 2 || (ProcessCount == 1 && mAngle.IsChecked))
            {
                // 作図確定
                if (buttonAction == ButtonAction.Up && !mPolyline.IsChecked)
                {
                    // On release without the Polyline option, the pending commands are cleared and
                    // refilled with one NewShapeCommand for each segment that GetShapeSegment
                    // splits the rectangle into.
                    ModifyCommands.Clear();
                    var shapes = new List<CadShape>();
                    s.GetShapeSegment(DrawController.DrawContext, shapes, ShapeSegment.SHAPESEGMENT_NONE);
                    foreach (var shape in shapes)
                    {
                        ModifyCommands.Add(new NewShapeCommand(shape));
                    }
                }
                // Returns true on both press and release once the shape is complete, but only the
                // release builds commands.
                return true;
            }

            // More points are still needed.
            return false;
        }

        /// <summary>
        /// プロセス数値変更コールバック
        /// </summary>
        /// <param name="oldValue">変更前の値</param>
        /// <param name="newValue">変更後の値</param>
        public override void OnProcessCountChanged( int oldValue, int newValue )
        {
            // Reads the current ProcessCount rather than the arguments. Once the first point is
            // fixed it is shown as an anchor, and on a return to step 0 the anchor is hidden.
            if (ProcessCount > 0)
            {
                DrawController.SetAnchorPoint( mP[0] );
            }
            else
            {
                DrawController.HideAnchorPoint();
            }
            // The rotation guide drawn in SetPoint is hidden on every step change and is drawn
            // again only by a later step-2 call.
            DrawController.SupportLine.Visible = false;
        }

        /// <summary>
        /// コンテキストメニュー収集コールバック
        /// </summary>
        /// <param name="menus">追加メニューリスト</param>
        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);

            // The command ids match the cases in OnCommand, and each item reads its check state
            // live from its option.
            menus.Add(new ContextSubMenuItem(Properties.Resources.ToolOption_Option, new[] {
                new ContextCheckableMenuItem("Option::Polyline", Properties.Resources.ToolOption_Polyline, () => mPolyline.IsChecked),
                new ContextCheckableMenuItem("Option::Center", Properties.Resources.ToolOption_Center, () => mCenter.IsChecked),
            }));
        }

        /// <summary>
        /// コマンド発行のコールバック
        /// </summary>
        /// <param name="cmd">発行されたコマンド識別子</param>
        /// <param name="checkOnly">コマンドが有効か確認のみかのフラグ</param>
        /// <returns></returns>
        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            switch (cmd)
            {
                case "Option::Polyline":
                    // A check-only call reports the command as handled without toggling it.
                    if (!checkOnly)
                    {
                        mPolyline.IsChecked = !mPolyline.IsChecked;
                    }
                    return true;
                case "Option::Center":
                    if (!checkOnly)
                    {
                        mCenter.IsChecked = !mCenter.IsChecked;
                    }
                    return true;
            }
            // Commands not handled here go to the base tool.
            return base.OnCommand(cmd, checkOnly);
        }
    }
}
