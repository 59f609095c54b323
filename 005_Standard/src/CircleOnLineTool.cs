/*
 * Draws a circle against one picked line or circle. After a shape is picked, each OnSetPoint
 * builds a circle from the cursor position. Without a fixed radius, the circle is centred at the
 * cursor and just reaches the shape. With the Radius option checked, the circle has that radius,
 * touches the shape at the nearest point and lies on the cursor's side. A double-click ends the
 * tool's run and returns to shape selection.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    public class CircleOnLineTool : IToolPlugin
    {
        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_CircleOnLine;

        public string ToolTip => Resources.ToolTip_CircleOnLine;

        public ToolCategory ToolCategory => ToolCategory.CIRCLE;

        public Bitmap? Icon => Resources.ic_tool_circleonline;

        private IToolPluginHost? mTool;

        /// <summary>
        /// The value is passed through DocToPaper before use, and it takes effect only while
        /// IsChecked is true.
        /// </summary>
        private readonly OptionItemDouble mRadius = new OptionItemDouble("Radius", false, 50.0);

        public void Initialize(IToolPluginHost tool)
            => mTool = tool;

        public void OnActivating()
            => mTool.AddOptionItem(mRadius, Resources.ToolOption_Radius, 80, "");

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            mTool.SetStatusMessage(Resources.ToolStatusMessage_CircleOnLine_Set, Resources.ToolStatusMessage_CircleOnLine_Sel);
        }


        public bool IsShapeSelectable(CadShape shape)
            => shape is LineShape or CircleShape;

        public bool OnShapeSelected(CadPoint p)
        {
            // A single reference shape is enough, so picking stops after the first selection.
            mTool.IsSelectMode = false;
            return false;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // A null shape means no circle is produced for this call, and the method returns
            // false.
            var circle = ToolHelper.GetNewShape<CircleShape>(mTool, buttonAction == ButtonAction.None);
            if (circle == null)
                return false;
            mTool.ApplyAttributes(circle, new int[] { 100, 2000 });
            circle.Invalidate();

            switch (mTool.SelectedShapes[0].Shape)
            {
                case LineShape line:
                    MakeCircleForLine(circle, line, p);
                    break;
                case CircleShape circle2:
                    MakeCircleForCircle(circle, circle2, p);
                    break;
            }

            if (buttonAction == ButtonAction.DoubleClick)
            {
                mTool.IsSelectMode = true;
                mTool.SelectedShapes.Clear();
                return true;
            }
            return false;
        }

        private void MakeCircleForLine(CircleShape dst, LineShape src, CadPoint p)
        {
            // cp is the foot of the perpendicular from p to the infinite line through P0 and P1.
            // For a line along the x axis and p at (3,4), cp is (3,0).
            var cp = CrossPointHelper.GetPerpPoint(src.P0, src.P1, p);
            var dp = p - cp.P;
            if (mRadius.IsChecked)
            {
                if (CadPoint.PointEQ(p, cp.P))
                    dp = (src.P1 - src.P0).RotatePoint(Math.PI * 0.5);
                dp.Unit();
                dst.Radius = mTool.DocToPaper(mRadius, true);
                dp.Magnify(dst.Radius);
                // The centre lies one radius from cp along the normal. With radius 50 in the
                // example above, the centre is (3,50) and the circle touches the line at (3,0).
                dst.P0.Set(dp + cp.P);
            }
            else
            {
                // The circle is centred at p with a radius equal to its distance from the line, so
                // it is tangent there. In the example the radius is 4.
                dst.Radius = dp.Hypot();
                dst.P0.Set(p);
            }
        }

        private void MakeCircleForCircle(CircleShape dst, CircleShape src, CadPoint p)
        {
            // GetCircleOrthogonalPoint handles ellipses through Flatness and Angle and can return
            // several foot points. The one nearest p is used. A negative index leaves the circle
            // as GetNewShape made it.
            var ps = CircleHelper.GetCircleOrthogonalPoint(src.P0, src.Radius, src.Flatness, src.Angle, p);
            var i = PolylineHelper.GetNearIndex(ps, p);
            if (i < 0)
                return;
            var cp = ps[i];
            if (mRadius.IsChecked)
            {
                if (CadPoint.PointEQ(p, cp))
                {
                    // With p on the curve, the tangent is built in the frame given by
                    // TranslatePoint(..., false), by stepping a quarter turn from the point. It is
                    // mapped back with TranslatePoint(..., true) and then turned -90° to get the
                    // normal at cp.
                    var basis = CircleHelper.TranslatePoint(src.P0, src.Flatness, src.Angle, cp, false);
                    var right = basis + basis.RotatePoint(Math.PI * 0.5);
                    var dp = CircleHelper.TranslatePoint(src.P0, src.Flatness, src.Angle, right, true) - cp;
                    dp = dp.RotatePoint(-Math.PI * 0.5);
                    dp.Unit();
                    dst.Radius = mTool.DocToPaper(mRadius, true);
                    dst.P0.Set(cp + dp * dst.Radius);
                }
                else
                {
                    var dp = p - cp;
                    dst.Radius = mTool.DocToPaper(mRadius, true);
                    dp.Unit();
                    dst.P0.Set(cp + dp * dst.Radius);
                }
            }
            else
            {
                // The circle is centred at p and passes through the foot point cp.
                var r = (p - cp).Hypot();
                dst.Radius = r;
                dst.P0.Set(p);
            }
        }
    }
}
