/*
 * Implements a fillet tool that joins two picked shapes with a rounded corner. Each may be a line
 * or an arc whose Flatness is 1. Once two shapes are picked, selection mode turns off and each
 * later point rebuilds a preview in the host's ModifyCommands: clones of the two trimmed shapes
 * plus a new arc. The line-line, line-arc and arc-arc cases each hand the geometry to
 * FilletHelper. A right-button release, or a double click with a fixed radius, commits the
 * preview. Any failure clears the commands and the selection and returns to selection mode.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using PreCad.Shape;
using PreCad.Shape.Style;
using System;
using System.Drawing;

namespace Standard
{
    public class FilletTool : IToolPlugin
    {
        IToolPluginHost mTool;
        #region defined properties
        public string Name => GetType().Name;

        public string DisplayName => Properties.Resources.ToolName_Fillet;

        public string ToolTip => Properties.Resources.ToolTip_Fillet;

        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;

        public Bitmap Icon => Properties.Resources.ic_tool_fillet_16;
        #endregion

        #region methods
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mRadius, Properties.Resources.ToolOption_Radius, 80);
        }

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_Fillet_Set, Properties.Resources.ToolStatusMessage_Fillet_Sel);
        }

        /// <summary>
        /// Only lines and arcs with Flatness equal to 1 (within CadMath tolerance) can be picked;
        /// GetCouldNotSelectMessage gives the reason an arc is refused.
        /// </summary>
        public bool IsShapeSelectable(CadShape shape)
        {
            if (shape is LineShape) return true;
            else if (shape is ArcShape a && CadMath.FloatEQ(a.Flatness, 1.0)) return true;
            return false;
        }

        public string? GetCouldNotSelectMessage(CadShape shape)
        {
            if (shape is ArcShape a && !CadMath.FloatEQ(a.Flatness, 1.0))
            {
                return Properties.Resources.ToolError_ArcFlatnessNot1;
            }
            return null;
        }

        /// <summary>
        /// Once the second shape is picked, selection mode is switched off, so later clicks reach
        /// OnSetPoint instead of adding more shapes.
        /// </summary>
        public bool OnShapeSelected(CadPoint p)
        {
            if (mTool.SelectedShapes.Count == 2)
            {
                mTool.IsSelectMode = false;
            }
            return false;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // The commands are rebuilt from an empty list on every call, so the preview shows only
            // the latest point, and MakeArcLL's ModifyCommands[0] and [1] are the two lines it
            // just added.
            mTool.ModifyCommands.Clear();
            var isCenterButton = buttonAction == ButtonAction.DoubleClick;
            try
            {
                if (mTool.SelectedShapes[0].Shape is LineShape l1 && mTool.SelectedShapes[1].Shape is LineShape l2)
                {
                    // On a double click between two lines, the fillet point becomes the midpoint
                    // of the two pick points; picks at (0,0) and (10,4) give (5,2).
                    if (isCenterButton) p = (mTool.SelectedShapes[0].P + mTool.SelectedShapes[1].P) * 0.5;
                    MakeArcLL(l1, l2, p);
                }
                else if (mTool.SelectedShapes[0].Shape is LineShape && mTool.SelectedShapes[1].Shape is ArcShape)
                {
                    MakeArcLA(mTool.SelectedShapes[0], mTool.SelectedShapes[1], p);
                }
                else if (mTool.SelectedShapes[0].Shape is ArcShape && mTool.SelectedShapes[1].Shape is LineShape)
                {
                    // MakeArcLA always takes the line first, so in the arc-then-line order the
                    // arguments are swapped.
                    MakeArcLA(mTool.SelectedShapes[1], mTool.SelectedShapes[0], p);
                }
                else if (mTool.SelectedShapes[0].Shape is ArcShape && mTool.SelectedShapes[1].Shape is ArcShape)
                {
                    MakeArcAA(mTool.SelectedShapes[0], mTool.SelectedShapes[1], p);
                }
                // Any other button action leaves the preview in place and returns false; only
                // these two cases commit.
                if (buttonAction == ButtonAction.RButtonUp || (isCenterButton && mRadius.IsChecked))
                {
                    mTool.IsSelectMode = true;
                    // An empty command list means no fillet was built, for example a zero radius
                    // between lines; throwing routes this into the catch, which reports it.
                    if (mTool.ModifyCommands.Count == 0) throw new Exception("Could not calculate");
                    mTool.SelectedShapes.Clear();
                    return true;
                }
                return false;
            }
            catch
            {
                // Any exception, from the helpers or from the check above, clears the pending
                // commands and the selection and ends the operation with an error message.
                mTool.SetErrorMessage(Properties.Resources.ToolError_CouldNotCalculate);
                mTool.ModifyCommands.Clear();
                mTool.IsSelectMode = true;
                mTool.SelectedShapes.Clear();
                return true;
            }
        }

        void MakeArcLL(LineShape l1, LineShape l2, CadPoint p)
        {
            var lp = l1.GetLineParameter();
            var lq = l2.GetLineParameter();
            // Lines flagged NotCross give no corner to round, so calculation stops here and
            // OnSetPoint's catch reports it.
            if (CrossPointHelper.GetCrossPoint(lp.P0, lp.P1, lq.P0, lq.P1).Flag == CrossPointHelper.CrossPointFlag.NotCross)
            {
                throw new ArithmeticException("Could not calculate");
            }

            // With the Radius option checked, its value is converted from document to paper units;
            // otherwise 0 is passed.
            var ap = mRadius.IsChecked ? FilletHelper.CreateFillet(lp, lq, p, mTool.DocToPaper(mRadius)) :
                                          FilletHelper.CreateFillet(lp, lq, p, 0);
            // A result radius of 0 adds no commands at all, so nothing is previewed and a commit
            // fails.
            if (CadMath.FloatGT(ap.Radius, 0))
            {
                foreach (var hitShape in mTool.SelectedShapes)
                {
                    // Each modify command holds a clone in selection order, so command 0 holds
                    // l1's clone and command 1 holds l2's.
                    mTool.ModifyCommands.Add(new ModifyShapeCommand(hitShape.Hit, hitShape.Shape.Clone()));
                }
                var l1n = (LineShape)mTool.ModifyCommands[0].GetNewShape();
                var l2n = (LineShape)mTool.ModifyCommands[1].GetNewShape();
                // lp and lq are written back after CreateFillet, so whatever the helper left in
                // them becomes the new geometry of the two lines.
                l1n.SetLineParameter(lp);
                l2n.SetLineParameter(lq);

                var arc = new ArcShape();
                arc.SetArcParameter(ap);
                mTool.ApplyAttributes(arc, ShapeAttribute.ATTR_LINE_STYLE);
                // The third command inserts the fillet arc, which takes the current line style.
                mTool.ModifyCommands.Add(new NewShapeCommand(arc, null));
            }
        }

        void MakeArcLA(HitShape hsLine, HitShape hsArc, CadPoint p)
        {
            // Working on clones leaves the document's shapes untouched until the commands are
            // applied. The pick points hsLine.P and hsArc.P tell the helper which side of each
            // shape is meant.
            var cLine = (LineShape)hsLine.Shape.Clone();
            var cArc = (ArcShape)hsArc.Shape.Clone();
            var line = cLine.GetLineParameter();
            var arc = cArc.GetArcParameter();
            var radius = mRadius.IsChecked ? mTool.DocToPaper(mRadius.Value) : 0;

            var ap = FilletHelper.CreateFillet(line, hsLine.P, arc, hsArc.P, p, radius);
            var newArc = new ArcShape();
            mTool.ApplyAttributes(newArc, ShapeAttribute.ATTR_LINE_STYLE);
            newArc.SetArcParameter(ap);

            // The parameters are written back after CreateFillet, so the clones take whatever the
            // helper left in line and arc. Unlike the line-line case, the commands are added
            // whatever radius results.
            cLine.SetLineParameter(line);
            cArc.SetArcParameter(arc);
            mTool.ModifyCommands.Add(new ModifyShapeCommand(hsLine.Hit, cLine));
            mTool.ModifyCommands.Add(new ModifyShapeCommand(hsArc.Hit, cArc));
            mTool.ModifyCommands.Add(new NewShapeCommand(newArc, null));
        }

        /// <summary>
        /// Follows the line-arc pattern for two arcs, using both pick points and p.
        /// </summary>
        void MakeArcAA(HitShape hsArc1, HitShape hsArc2, CadPoint p)
        {
            var cArc1 = (ArcShape)hsArc1.Shape.Clone();
            var cArc2 = (ArcShape)hsArc2.Shape.Clone();
            var arc1 = cArc1.GetArcParameter();
            var arc2 = cArc2.GetArcParameter();
            var radius = mRadius.IsChecked ? mTool.DocToPaper(mRadius.Value) : 0;

            var ap = FilletHelper.CreateFillet(arc1, hsArc1.P, arc2, hsArc2.P, p, radius);
            var newArc = new ArcShape();
            mTool.ApplyAttributes(newArc, ShapeAttribute.ATTR_LINE_STYLE);
            newArc.SetArcParameter(ap);

            cArc1.SetArcParameter(arc1);
            cArc2.SetArcParameter(arc2);
            mTool.ModifyCommands.Add(new ModifyShapeCommand(hsArc1.Hit, cArc1));
            mTool.ModifyCommands.Add(new ModifyShapeCommand(hsArc2.Hit, cArc2));
            mTool.ModifyCommands.Add(new NewShapeCommand(newArc, null));
        }
        #endregion

        #region constructor
        public FilletTool()
        {
        }
        #endregion

        #region fields
        readonly OptionItemDouble mRadius = new OptionItemDouble("Radius", false, 30, true);
        #endregion
    }
}
