/*
 * Draws a quarter arc from a center and a start point. After the center is clicked, the tool
 * previews both quarter arcs that begin in the start direction, one sweeping each way, and a third
 * click keeps the one nearer to it. Each OnSetPoint call rebuilds the preview through MakeShape,
 * which clears the host's pending commands, and queues the new arcs as NewShapeCommand.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System;
using System.Collections.Generic;

namespace Standard
{
    /// <summary>
    /// ４分の１円ツール.
    /// </summary>
    public class QuarterCircleTool : IToolPlugin
    {
        private IToolPluginHost? mTool;

        private OptionItemDouble mRadius = new OptionItemDouble("Radius", false, 50, true);
        private OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0, false);

        private CadPoint[] mP = new CadPoint[3];

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_QuarterCircle;
        public string Description => Resources.Description;
        public ToolCategory ToolCategory => ToolCategory.CIRCLE;
        public System.Drawing.Bitmap Icon => Resources.ic_tool_quartercircle_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool!.AddOptionItem(mRadius, Resources.ToolOption_Radius, 80);
            mTool!.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
        }

        public void OnActivated()
        {
            mTool!.SetStatusMessage(Resources.ToolStatusMessage_HalfCircle);
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            for (var i = mTool!.ProcessCount; i < 3; i++)
            {
                mP[i] = p.Copy();
            }

            var newShapes = MakeShape();
            foreach (var arc in newShapes)
            {
                mTool!.ApplyAttributes(arc, 100, 2000);
                mTool!.ApplyAttributes(arc, 400, 500);
                arc.Normalize();
                mTool!.ModifyCommands.Add(new NewShapeCommand(arc));
            }

            // The arc is done once the third point has been taken.
            return mTool!.ProcessCount >= 2;
        }

        private List<ArcShape> MakeShape()
        {
            // Clearing first drops the previous preview, so each cursor move queues only the
            // current arcs.
            mTool!.ModifyCommands.Clear();
            var list = new List<ArcShape>();
 
            if (mTool!.ProcessCount == 0)
            {
                return list;
            }

            double r;
            // The grid angle affects the direction only when the Angle option is checked;
            // otherwise the direction runs from the center toward the second point.
            var rad = CadMath.DegToRad((mAngle.IsChecked ? mAngle.Value : 0) + mTool!.GridAngle);
            if (mRadius.IsChecked)
            {
                r = mTool!.DocToPaper(mRadius.Value);
            }
            else
            {
                // The radius is the distance from the center to the second point unless the option
                // fixes it.
                r = (mP[0] - mP[1]).Hypot();
            }

            var v = mAngle.IsChecked ? CadPoint.Pole(rad) : mP[1] - mP[0];
            v.Unit();
            var startAngle = CadMath.NormalizeAngle360(mAngle.IsChecked ? mAngle.Value + mTool!.GridAngle : v.GetAngle360());
            // Example with no options: center (0,0) and second point (0,30) give radius 30 and
            // start angle 90, so the candidate arcs run from 90 to 180 and from 90 to 0.
            var arcs = new[]
            {
                new ArcParameter(mP[0], r, startAngle, 90),
                new ArcParameter(mP[0], r, startAngle, -90)
            };

            if (mTool!.ProcessCount == 2)
            {
                // GetNearArc returns the index of the candidate closest to the third point.
                var i = CircleHelper.GetNearArc(arcs, mP[2]);
                var result = new ArcShape();
                result.SetArcParameter(arcs[i]);
                list.Add(result);
            }
            else
            {
                foreach (var arcParameter in arcs)
                {
                    var result = new ArcShape();
                    result.SetArcParameter(arcParameter);
                    list.Add(result);
                }
            }

            return list;
        }
    }
}
