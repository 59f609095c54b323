/*
 * Draws a half circle from three points. The first two points are the ends of the diameter, and
 * the third chooses the side it bulges toward. Points not yet fixed follow the cursor, so each
 * call rebuilds a preview of new arcs. Radius and direction can come from the Radius and Angle
 * options instead of the second point, and the grid angle is added to the Angle option.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using System.Collections.Generic;
using System.Drawing;

namespace Standard
{
    public class HalfCircleTool : IToolPlugin
    {
        #region defined properties
        public string Name => GetType().Name;

        public string DisplayName => Properties.Resources.ToolName_HalfCircle;

        public string ToolTip => Properties.Resources.ToolTip_HalfCircle;

        public ToolCategory ToolCategory => ToolCategory.CIRCLE;

        public Bitmap Icon => Properties.Resources.ic_tool_halfcircle_16;
        #endregion

        #region methods
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mRadius, Properties.Resources.ToolOption_Radius, 80);
            mTool.AddOptionItem(mAngle, Properties.Resources.ToolOption_Angle, 80);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_HalfCircle, "");
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            mTool.ModifyCommands.Clear();
            // Slots from ProcessCount to 2 take the current point, so unfixed points track the
            // cursor; at ProcessCount 1 both mP[1] and mP[2] follow it.
            for (int i = mTool.ProcessCount; i < 3; i++)
            {
                mP[i] = p.Copy();
            }

            var arcs = MakeShape();
            foreach (var arc in arcs)
            {
                mTool.ApplyAttributes(arc, PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE, PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE);
                mTool.ApplyAttributes(arc, PreCad.Shape.Style.ShapeAttribute.ATTR_STARTARROW_STYLE, PreCad.Shape.Style.ShapeAttribute.ATTR_ENDARROW_STYLE);
                arc.Normalize();
                mTool.ModifyCommands.Add(new NewShapeCommand(arc, null));
            }
            // The shape is done once two points are fixed and a third is given.
            return mTool.ProcessCount >= 2;
        }

        List<ArcShape> MakeShape()
        {
            var shapes = new List<ArcShape>();
            // Before the first point is fixed there is nothing to draw.
            if (mTool.ProcessCount == 0) return shapes;

            // Without a fixed radius, the diameter runs from mP[0] to mP[1], so points 10 apart
            // give r = 5.
            var r = mRadius.IsChecked ? mTool.DocToPaper(mRadius.Value) : (mP[0] - mP[1]).Hypot() * 0.5;
            var angleRad = CadMath.DegToRad((mAngle.IsChecked ? mAngle.Value : 0) + mTool.GridAngle);
            var diff = mAngle.IsChecked ? CadPoint.Pole(angleRad) : mP[1] - mP[0];
            diff.Unit();
            var a = CadMath.NormalizeAngle360(180 + (mAngle.IsChecked ? mAngle.Value + mTool.GridAngle : diff.GetAngle360()));
            // The center lies r along diff from mP[0], and the start angle points back at mP[0].
            // Sweeps of +180 and -180 give the two halves. For (0,0) to (10,0) at grid angle 0:
            // center (5,0), r 5, start 180.
            var ap = new ArcParameter[]
            {
                new ArcParameter(mP[0] + diff*r,r,a,180),
                new ArcParameter(mP[0] + diff*r,r,a,-180)
            };
            if (mTool.ProcessCount == 2)
            {
                // At the third point, only the half nearest mP[2] is kept; before that, both
                // halves are previewed.
                var i = CircleHelper.GetNearArc(ap, mP[2]);
                var shape = new ArcShape();
                shape.SetArcParameter(ap[i]);
                shapes.Add(shape);
            }
            else
            {
                foreach (var ap1 in ap)
                {
                    var shape = new ArcShape();
                    shape.SetArcParameter(ap1);
                    shapes.Add(shape);
                }
            }
            return shapes;
        }
        #endregion

        #region fields
        OptionItemDouble mRadius = new OptionItemDouble("Radius", false, 50, true);
        OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0, false);
        CadPoint[] mP = new CadPoint[3];
        IToolPluginHost mTool;
        #endregion
    }
}
