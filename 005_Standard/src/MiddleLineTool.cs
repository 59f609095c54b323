/*
 * Draws a line midway between two selected lines or circles. The first phase selects two shapes;
 * ellipses are rejected, and select mode turns off after the second pick. Later point input
 * defines the extent of the new line: the two points are projected onto the middle line. When the
 * length option is on, the end point lies at that fixed length from the start instead.
 */
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using CadMath2D;

namespace Standard
{
    public class MiddleLineTool : IToolPlugin
    {
        #region Property

        public string Name => GetType().Name;
        public string DisplayName => Properties.Resources.ToolName_MiddleLine;
        public string? ToolTip => Properties.Resources.ToolTip_MiddleLine;
        public ToolCategory ToolCategory => PreCad.Tool.ToolCategory.LINE;
        public System.Drawing.Bitmap? Icon => Properties.Resources.ic_tool_middleline;

        #endregion

        #region IToolPlugin member

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mLength, Properties.Resources.ToolOption_Length, 80);
        }

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_MiddleLine_Set, Properties.Resources.ToolStatusMessage_MiddleLine_Sel);
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape || shape is CircleShape;
        }

        public bool OnShapeSelected(CadPoint p)
        {
            if (mTool.SelectedShapes.Count == 0)
                return false;

            var last = mTool.SelectedShapes[^1];
            var c = last.Shape as CircleShape;
            if (c != null)
            {
                // Only true circles are accepted. A circle with flatness other than 1 is removed
                // from the selection again and an error is shown.
                if (!CadMath.FloatEQ(c.Flatness, 1))
                {
                    mTool.SelectedShapes.RemoveAt(mTool.SelectedShapes.Count - 1);
                    mTool.SetErrorMessage(Properties.Resources.ToolError_EllipseCannotSelected);
                    return false;
                }
            }

            // 2つ目選択後、選択解除
            if (mTool.SelectedShapes.Count == 2)
            {
                mTool.IsSelectMode = false;
            }

            return false;
        }

        public bool OnProcessCountChanged(int oldValue, int newValue)
        {
            mTool.HideSupportLine();
            return true;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            LineShape? shape = ToolHelper.GetNewShape<LineShape>(mTool, buttonAction == ButtonAction.Down, null);
            if (shape == null)
                return false;

            mTool.ApplyAttributes(shape, new[] { 100 });
            shape.Invalidate();

            // 未入力部分を入力中点で埋める
            for (int i = mTool.ProcessCount; i < 2; ++i)
                mP[i] = p.Copy();

            // Assumes two shapes are selected. The mixed line/circle case is normalized so the
            // line is passed first, together with the hit point of the circle's selection.
            var l1 = mTool.SelectedShapes[0].Shape as LineShape;
            var c1 = mTool.SelectedShapes[0].Shape as CircleShape;
            var l2 = mTool.SelectedShapes[1].Shape as LineShape;
            var c2 = mTool.SelectedShapes[1].Shape as CircleShape;
            if (l1 != null && l2 != null)
                MakeLine(shape, l1, l2);
            else if (l1 != null && c2 != null)
                MakeLine(shape, l1, c2, mTool.SelectedShapes[1].P);
            else if (c1 != null && l2 != null)
                MakeLine(shape, l2, c1, mTool.SelectedShapes[0].P);
            else if (c1 != null && c2 != null)
                MakeLine(shape, c1, c2);

            // 1つ目でDownした場合は選択を解除して次選択状態にする
            if (mTool.ProcessCount == 1 && buttonAction == ButtonAction.Up)
            {
                mTool.SelectedShapes.Clear();
                mTool.IsSelectMode = true;
                return true;    // 軽くするため描画更新しない
            }

            return false;
        }

        #endregion

        #region private member

        private IToolPluginHost mTool;

        /// <summary>
        /// The perpendicular foot from the circle center onto the line gives direction u, from the
        /// center toward the line. The circle point along ±u nearer the hit point hp is paired with
        /// the foot. The middle line runs through their midpoint along n, perpendicular to u and so
        /// parallel to the line. A center lying on the line makes u zero, so the direction falls
        /// back to (0,1).
        /// </summary>
        private void MakeLine(LineShape dst, LineShape l1, CircleShape c2, CadPoint hp)
        {
            var l1Foot = CrossPointHelper.GetPerpPoint(l1.P0, l1.P1, c2.P0).P;
            var u = (l1Foot - c2.P0).UnitPoint();
            CadPoint n;
            if (u.IsZero())
                n = new CadPoint(0, 1);
            else
                n = u.RotatePoint(Math.PI / 2);
            // Example: a center at (0,0) with radius 2 and a foot at (0,10) give u=(0,1) and
            // candidates (0,-2) and (0,2). A hit near the top picks (0,2), so the midpoint is
            // (0,6).
            var tangentPoint1 = c2.P0 - u * c2.Radius;
            var tangentPoint2 = c2.P0 + u * c2.Radius;
            var tangentPoint = (tangentPoint1 - hp).Hypot() < (tangentPoint2 - hp).Hypot() ? tangentPoint1 : tangentPoint2;

            var middlePoint = (l1Foot + tangentPoint) * 0.5;
            MakeLine(dst, middlePoint + n, middlePoint);
        }

        private void MakeLine(LineShape dst, CircleShape c1, CircleShape c2)
        {
            // The middle line is perpendicular to the line of centers. Coincident centers give u
            // zero and fall back to direction (0,1).
            var u = (c2.P0 - c1.P0).UnitPoint();
            CadPoint n;
            if (u.IsZero())
                n = new CadPoint(0, 1);
            else
                n = u.RotatePoint(Math.PI / 2);

            var tangentPoint11 = c1.P0 + u * c1.Radius;
            var tangentPoint12 = c1.P0 - u * c1.Radius;
            var tangentPoint21 = c2.P0 - u * c2.Radius;
            var tangentPoint22 = c2.P0 + u * c2.Radius;
            var hp1 = mTool.SelectedShapes[0].P;
            var hp2 = mTool.SelectedShapes[1].P;
            // Each circle contributes the candidate point along the center line nearer its own
            // selection hit point, so the user chooses which side of each circle counts.
            var t1 = (tangentPoint11 - hp1).Hypot() < (tangentPoint12 - hp1).Hypot() ? tangentPoint11 : tangentPoint12;
            var t2 = (tangentPoint21 - hp2).Hypot() < (tangentPoint22 - hp2).Hypot() ? tangentPoint21 : tangentPoint22;

            var middlePoint = (t1 + t2) * 0.5;
            MakeLine(dst, middlePoint + n, middlePoint);
        }

        private void MakeLine(LineShape dst, LineShape l1, LineShape l2)
        {
            // The average of the two hit points is passed as a hint to pick one of the possible
            // middle lines, such as one of the two bisectors of crossing lines.
            var lines = CadPointHelper.GetMidLine(l1.P0, l1.P1, l2.P0, l2.P1, (mTool.SelectedShapes[0].P + mTool.SelectedShapes[1].P) * 0.5);
            MakeLine(dst, lines[0], lines[1]);
        }

        /// <summary>
        /// Both points are projected onto the line through p1 and p2, so the new line always lies
        /// on the middle line.
        /// </summary>
        private void MakeLine(LineShape dst, CadPoint p1, CadPoint p2)
        {
            var f0 = CrossPointHelper.GetPerpPoint(p1, p2, mP[0]).P;
            var f1 = CrossPointHelper.GetPerpPoint(p1, p2, mP[1]).P;

            if (mLength.IsChecked)
            {
                var dir = p2 - p1;
                dir.Unit();
                // The direction is turned toward f1, so a fixed length extends to the side the
                // cursor is on.
                if (CadPoint.Dot(dir, f1 - f0) < 0)
                    dir.Negative();
                // The length option is in document units and is converted to paper units here.
                f1.Set(f0 + dir * mTool.DocToPaper(mLength));
            }

            dst.P0.Set(f0);
            dst.P1.Set(f1);
        }

        private readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 50, true);
        /// <summary>
        /// Start and end points of the line being drawn; unset slots are filled with the cursor in
        /// OnSetPoint.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[2];

        #endregion
    }
}
