using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Tool.Helper;

namespace PreCad.Tool
{
    /// <summary>
    /// Joins two selected lines at a corner: each line is extended or cut back to the crossing of
    /// the two, keeping the part on the side where the line was picked.
    /// </summary>
    internal class CornerTool : DrawTool
    {
        public override string StatusMessageSelect => Resources.ToolStatusMessageSel_Corner;

        public override void OnActivated()
        {
            IsSelectMode = true;
            base.OnActivated();
        }

        public override bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape;
        }

        /// <summary>
        /// The corner is made as soon as the second line is picked; the selection is then cleared
        /// for the next pair, also when the lines cannot be joined.
        /// </summary>
        protected override bool OnShapeSelected(CadPoint p)
        {
            if (SelectedShapes.Count < 2)
            {
                return false;
            }

            var h0 = SelectedShapes[0];
            var h1 = SelectedShapes[1];
            var l0 = (LineShape)h0.Shape;
            var l1 = (LineShape)h1.Shape;

            var cp = CrossPointHelper.GetCrossPoint(l0.P0, l0.P1, l1.P0, l1.P1);
            if (cp.Flag != CrossPointHelper.CrossPointFlag.Cross)
            {
                DrawController.SetErrorMessage(Resources.ToolError_Corner_Parallel);
                SelectedShapes.Clear();
                return false;
            }

            var n0 = MakeCorner(h0, cp.P);
            var n1 = MakeCorner(h1, cp.P);
            if (n0 == null || n1 == null)
            {
                DrawController.SetErrorMessage(Resources.ToolError_Corner_NotCross);
                SelectedShapes.Clear();
                return false;
            }

            ModifyCommands.Clear();
            ModifyCommands.Add(new ModifyShapeCommand(h0.Hit, n0));
            ModifyCommands.Add(new ModifyShapeCommand(h1.Hit, n1));
            UpdateShape();
            SelectedShapes.Clear();
            DrawController.InvalidateView(true);
            return true;
        }

        /// <summary>
        /// A copy of the picked line running from the crossing to the end on the picked side. The
        /// side is judged along the line, so a line picked beyond the crossing keeps that part.
        /// Null when nothing of the line would be left on that side.
        /// </summary>
        internal static LineShape? MakeCorner(HitShape hit, CadPoint crossPoint)
        {
            var src = (LineShape)hit.Shape;
            var d = src.P1 - src.P0;
            var tCross = CadPoint.Dot(crossPoint - src.P0, d);
            var tHit = CadPoint.Dot(hit.P - src.P0, d);

            var dst = (LineShape)src.Clone();
            if (tHit < tCross)
            {
                dst.P1.Set(crossPoint);
            }
            else
            {
                dst.P0.Set(crossPoint);
            }

            if (CadPoint.PointEQ(dst.P0, dst.P1))
            {
                return null;
            }
            return dst;
        }
    }
}
