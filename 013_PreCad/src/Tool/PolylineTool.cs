/*
 * Draws a polyline by clicks: each button release commits the cursor position as a vertex and
 * appends a new trailing point that follows the cursor, so the shape in progress always ends in
 * one preview point. Finishing, by double-click or the OK command, drops that trailing point and
 * either keeps one polyline or, with the polyline option off, replaces it with one new shape per
 * segment.
 */
using CadMath2D;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using PreCad.ViewModel;
using System.Collections.Generic;
using System.Windows;

namespace PreCad.Tool
{
    internal class PolylineTool : DrawTool
    {
        public override string StatusMessageSet { get { return Properties.Resources.ToolStatusMessageSet_Polyine; } }

        /// <summary>
        /// Length and Angle limit the trailing segment in SetPoint, Close sets IsClosed, and
        /// Polyline decides in OnFinish whether the result stays one shape or is split.
        /// </summary>
        private readonly PolylineShapeOptions mOptions = new PolylineShapeOptions(
            PolylineShapeOptions.Options.Length | PolylineShapeOptions.Options.Angle | PolylineShapeOptions.Options.Close | PolylineShapeOptions.Options.Polyline);

        public PolylineTool()
        {
            IsNewShapeSnappable = true;
        }
        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddShapeOptions(mOptions);
            // The button raises OkCommand, which OnCommand accepts only when IsFinishable holds.
            DrawController.AddOptionItem(new OptionItemButton(OkCommand, "OK"),Properties.Resources.ToolOption_Finish, 80, "");
        }
        private void OnFinish()
        {
            if (ModifyCommands.Count > 0)
            {
                var shape = GetNewShape<PolylineShape>();
                if (shape==null)
                {
                    return;
                }
                // The last point is the preview that follows the cursor, not a committed vertex,
                // so it is removed before the shape is kept or split.
                shape.RemoveLastPoint();

                //ポリラインオプションがオフの場合は、１つのパスに含まれる線分を個別シェイプに分割する
                if (!mOptions.IsPolylineEnable)
                {
                    var shapes = new List<CadShape>();
                    shape.GetShapeSegment(DrawController.DrawContext, shapes,ShapeSegment.SHAPESEGMENT_ALLOWARROW);
                    // The pending polyline command is discarded and replaced by one
                    // NewShapeCommand per segment, so only the segment shapes are created.
                    ModifyCommands.Clear();
                    foreach (var s in shapes)
                    {
                        ModifyCommands.Add(new NewShapeCommand(s));
                    }
                }
            }
            UpdateShape();
            DrawController.InvalidateView(true);
        }

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {


            if (buttonAction == ButtonAction.DoubleClick)
            {
                OnFinish();
                return true;
            }

            // The argument is true only on a button press; when no shape is returned the call ends
            // here.
            var shape = GetNewShape<PolylineShape>(buttonAction==ButtonAction.Down);
            if (shape==null)
            {
                return true;
            }

            shape.IsClosed = mOptions.IsCloseEnable;
            shape.Invalidate();

            //作図属性を適用
            ApplyAttributes(shape,
                ShapeAttributeTags.LineWidth,
                ShapeAttributeTags.Flatness
                );

            if (!shape.IsClosed)
            {
                ApplyAttributes(shape,
                ShapeAttributeTags.LeftArrow,
                ShapeAttributeTags.RightArrow);
            }



            //１点目がDownされたときには１点目の座標を追加する
            if (buttonAction == ButtonAction.Down && shape.Points.Count == 0)
            {
                // The else branch below then sets this same point to p, and the following Up
                // appends a second point, giving one committed vertex plus the trailing preview.
                shape.AddPoint(p.Copy());
            }

            //Upの時には頂点を確定して制御点を増やす
            if (buttonAction == ButtonAction.Up)
            {
                shape.AddPoint(p.Copy());
            }
            else
            {
                //Upでないときはプレビュー中なので最後の点のみ追従させる
                if (shape.Points.Count>0)
                {
                    shape.SetLastPoint(p.Copy());
                }
            }

            //Ctrl押下時は始点と前の頂点から作る直角の角に座標補正
            if(key.HasFlag(ModifierKey.Ctrl) 
                && shape.Points.Count >= 3
                )
            {
                // At least three points are needed so that pp is a committed vertex distinct from
                // p0. Example: p0 (0,0) and pp (10,5) give ppx (0,5) and ppy (10,0); a cursor at
                // (8,1) is about 8.9 from ppx and 2.2 from ppy, so the trailing point becomes
                // (10,0).
                var p0 = shape.Points[0];
                var pp = shape.Points[^2];
                var ppx = new CadPoint(p0.X, pp.Y);
                var ppy = new CadPoint(pp.X, p0.Y);

                if((ppx - p).Hypot() < (ppy - p).Hypot())
                {
                    shape.SetLastPoint(ppx);
                }
                else
                {
                    shape.SetLastPoint(ppy);
                }
            }


            //2点以上あれば最後の2点で角度/線分長拘束を適用
            if (shape.Points.Count>=2)
            {
                var pp = shape.Points[^2];
                // The limits act on the segment from the previous vertex to the trailing point,
                // with the length converted from document to paper units; this runs after the Ctrl
                // correction, so it adjusts the corrected point.
                p = GetRestrictedPointByLineLengthAngle(pp, shape.Points[^1], DrawController.DocToPaper(mOptions.Length, true),
                    mOptions.Length.IsChecked, mOptions.Angle.Value, mOptions.Angle.IsChecked);
                shape.Points[^1].Set(p);
            }

            return false;
        }

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);

            menus.Add(CreateOkCommandMenuItem());

            //オプション
            menus.Add(new ContextSubMenuItem(Properties.Resources.ToolOption_Option,
                mOptions.GetContextMenuItems(true)
                ));
        }
        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            if (cmd == OkCommand)
            {
                if (!IsFinishable())
                {
                    return false;
                }

                if (!checkOnly)
                {
                    OnFinish();
                }
                return true;
            }
            if (mOptions.OnCommand(cmd, checkOnly))
            {
                return true;
            }
       

            return base.OnCommand(cmd, checkOnly);
        }

        protected override bool OnCommandCancel()
        {
            if(ModifyCommands.Count > 0)
            {
                var shape = GetNewShape<PolylineShape>();
                if(shape != null)
                {
                    shape.Invalidate();
                    // Cancelling drops the trailing preview point before the base cancel runs.
                    shape.RemoveLastPoint();
                }
            }

            return base.OnCommandCancel();
        }
        public override void OnProcessCountChanged(int oldValue, int newValue)
        {
            //アンカー点を前回線分の始点に指定する
            if(ModifyCommands.Count > 0)
            {
                var shape = GetNewShape<PolylineShape>();
                if(shape != null && shape.Points.Count >= 2)
                {
                    // Points[^2] is the last committed vertex, the start of the segment now
                    // following the cursor.
                    DrawController.SetAnchorPoint(shape.Points[^2]);
                    return;
                }
            }
            DrawController.HideAnchorPoint();
        }
        private bool IsFinishable()
        {
            //2点以下の場合は終了禁止
            var shape = GetNewShape<PolylineShape>();
            if(shape == null)
            {
                return false;
            }
            // The count includes the trailing preview point, so more than two points means at
            // least one segment remains after OnFinish removes it.
            return shape.Points.Count > 2;
        }


    }
}
