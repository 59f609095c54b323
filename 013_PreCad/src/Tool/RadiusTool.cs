/*
 * Places a radius dimension on a circle or ellipse: the tool waits in select mode for one
 * CircleShape, then each pointer call rebuilds a RadiusShape from the centre to a point on the
 * outline chosen by the cursor direction and positions its text. A button release ends the
 * dimension and returns to select mode for the next shape. A context-menu option toggles centred
 * text.
 */
using CadMath2D;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using System.Collections.Generic;

namespace PreCad.Tool
{
    internal class RadiusTool : DrawTool
    {
        public override string StatusMessageSet { get { return Properties.Resources.ToolStatusMessageSet_Radius; } }

        public override string StatusMessageSelect { get { return Properties.Resources.ToolStatusMessageSel_Radius; } }

        private readonly DimensionShapeOptions mDimensionOptions = new DimensionShapeOptions(900,
            DimensionShapeOptions.Options.Center |
            DimensionShapeOptions.Options.Text |
            DimensionShapeOptions.Options.Tolerance |
            DimensionShapeOptions.Options.Settings
            );

        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddShapeOptions(mDimensionOptions);

        }
        public override void OnActivated()
        {
            IsSelectMode = true;

            base.OnActivated();
        }
        public override bool IsShapeSelectable(CadShape shape)
        {
            return shape is CircleShape;
        }
        protected override bool OnShapeSelected(CadPoint p)
        {
            if (SelectedShapes.Count == 1)
            {
                // One selected circle is enough, so selection ends and the next pointer calls draw
                // the dimension.
                IsSelectMode = false;
            }
            return false;
        }
        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // The argument is true only when buttonAction is None; when no shape is returned
            // nothing is drawn.
            var shape = GetNewShape<RadiusShape>(buttonAction == ButtonAction.None);
            if (shape == null)
            {
                return false;
            }

            shape.Invalidate();
            //作図属性を適用

            mDimensionOptions.ApplyOptions(DrawController,this,shape);
            


            // Only the first selected shape is used; IsShapeSelectable limits selection to
            // CircleShape.
            var cs = SelectedShapes[0].Shape;


            if (cs is CircleShape c)
            {
                DrawController.SetAnchorPoint(c.P0);
                // A flatness of 1 is a true circle. Example: centre (0,0), radius 10, cursor
                // (3,4): d becomes (0.6,0.8) then (6,8), the point on the circle toward the
                // cursor.
                if (CadMath.FloatEQ(c.Flatness, 1))
                {
                    //円の中心から円弧マウス位置に向かう線分を作る
                    var d = p - c.P0;
                    d.Unit();
                    d.Magnify(c.Radius);
                    shape.P0.Set(c.P0);
                    shape.P1.Set(c.P0 + d);
                }
                else
                {
                    //楕円の場合はマウス方向に最も近い軸端点を使用
                    var rad = CadMath.DegToRad(c.Angle);
                    // The candidates are the ends of the unrotated axes, Radius along X and Radius
                    // times Flatness along Y, then turned by Angle about the centre.
                    CadPoint[] pointsCandidate = [
                        new CadPoint(c.P0.X - c.Radius, c.P0.Y),
                        new CadPoint(c.P0.X + c.Radius, c.P0.Y),
                        new CadPoint(c.P0.X, c.P0.Y - c.Radius * c.Flatness),
                        new CadPoint(c.P0.X, c.P0.Y + c.Radius * c.Flatness)];

                    foreach (var pp in pointsCandidate)
                    {
                        pp.Rotate(c.P0, rad);
                    }
                    var dx = pointsCandidate[1] - pointsCandidate[0];
                    var dy = pointsCandidate[3] - pointsCandidate[2];
                    dx.Unit();
                    dy.Unit();

                    var v = p - c.P0;
                    var index = 0;

                    // The score is the raw dot product, so a candidate's axis length weighs in as
                    // well as its direction. Example: radius 10, flatness 0.5, angle 0, v (1,1):
                    // scores -10, 10, -5, 5, so index 1, the +X end, is chosen.
                    var maxCos = double.MinValue;
                    for(int i = 0; i < pointsCandidate.Length; i++)
                    {
                        if(maxCos < CadPoint.Dot(pointsCandidate[i] - c.P0, v))
                        {
                            maxCos = CadPoint.Dot(pointsCandidate[i] - c.P0, v);
                            index = i;
                        }
                    }
                    shape.P0.Set(c.P0);
                    shape.P1.Set(pointsCandidate[index]);
                }

                //寸法文字位置を更新
                SetTextPoint(shape, p, mDimensionOptions.IsCenterEnable);

                //UPで寸法を確定
                if (buttonAction == ButtonAction.Up)
                {
                    // Returning to select mode with an empty selection lets the next circle be
                    // picked for a new dimension.
                    IsSelectMode = true;
                    SelectedShapes.Clear();
                    return true;
                }
            }

            return false;
        }

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);

            //オプション
            menus.Add(new ContextSubMenuItem(Properties.Resources.ToolOption_Option,
                new[]
                {
                    new ContextCheckableMenuItem("Option::TextCenter",Properties.Resources.ToolOption_Center,()=>mDimensionOptions.IsCenterEnable,null)
                }   
                ));
        }
        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            if(cmd == "Option::TextCenter")
            {
                if(!checkOnly)
                {
                    // The menu item's checked state reads IsCenterEnable, so toggling here also
                    // changes what the menu shows.
                    mDimensionOptions.IsCenterEnable=!mDimensionOptions.IsCenterEnable;
                }
                return true;
            }



            return base.OnCommand(cmd, checkOnly);
        }


        private static void SetTextPoint(RadiusShape s,CadPoint p,bool center)
        {
            if (center)
            {
                // A fixed TextPosition of 0.5 ignores the cursor; otherwise the helper positions
                // the text from the cursor relative to the P0 to P1 line.
                s.TextPosition = 0.5f;
                return;
            }

            DimensionShapeHelper.SetDimensionTextPoint(s, s.P0, s.P1, p);

        }
    }
}
