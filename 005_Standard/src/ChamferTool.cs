/*
 * Builds a chamfer between two selected lines. Once two lines are picked, each point event
 * rebuilds a preview: both lines are rewritten from their line parameters, and a new connecting
 * segment is added. The chamfer distances come either from the Length option or from the cursor.
 * When EdgeLength is also checked, both distances are rescaled from the length of a first trial
 * segment. OnSetPoint clears and refills the host's modify commands on every call, so only the
 * latest preview is kept, and any exception sends the tool back to a fresh selection.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System;
using System.Drawing;

namespace Standard
{
    public class ChamferTool : IToolPlugin
    {
        /// <summary>
        /// Chamfer distance in document units; its checkbox decides whether MakeLine uses a fixed
        /// distance or derives the chamfer from the pointer.
        /// </summary>
        private readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 10, true);
        private readonly OptionItemBoolean mIsEdgeLength = new OptionItemBoolean("IsEdgeLength");

        private IToolPluginHost mTool;
        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_Chamfer;
        public string ToolTip => Resources.ToolTip_Chamfer;
        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;
        public Bitmap Icon { get { return Resources.ic_tool_chamfer_16; } }

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;

        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mLength, Resources.ToolOption_Length, 80);
            mTool.AddOptionItem(mIsEdgeLength, Resources.ToolOption_EdgeLength, 80);
        }

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            mTool.SetStatusMessage(Resources.ToolStatusMessage_Chamfer_Set, Resources.ToolStatusMessage_Chamfer_Sel);
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape;
        }

        public bool OnShapeSelected(CadPoint p)
        {
            // Picking the second line leaves select mode, so further clicks reach OnSetPoint.
            if (mTool.SelectedShapes.Count == 2)
            {
                mTool.IsSelectMode = false;
            }

            return false;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // Commands from the previous preview are dropped before MakeLine adds its three new
            // ones.
            mTool.ModifyCommands.Clear();
            try
            {
                MakeLine(p, buttonAction);

                bool pb = buttonAction == ButtonAction.Up;
                // A right-button release always finishes. A left release finishes only with a
                // fixed length; in pointer mode it leaves the tool active.
                if (buttonAction == ButtonAction.RButtonUp || (pb && mLength.IsChecked))
                {
                    mTool.IsSelectMode = true;
                    mTool.SelectedShapes.Clear();

                    return true;
                }

                return false;
            }
            catch
            {
                // Any exception clears the pending commands and returns to a fresh selection. This
                // includes the ArithmeticException MakeLine throws when no chamfer is found, and
                // index or cast failures on the selection.
                mTool.SetErrorMessage(Resources.ToolError_CouldNotCalculate);
                mTool.ModifyCommands.Clear();
                mTool.IsSelectMode = true;
                mTool.SelectedShapes.Clear();

                return true;
            }
        }

        private void MakeLine(CadPoint p, ButtonAction buttonAction)
        {
            // Length option converted through the host before it is used with the line parameters.
            double l = mTool.DocToPaper(mLength.Value, true);

            PreCad.Tool.Helper.HitShape hs1 = mTool.SelectedShapes[0];
            PreCad.Tool.Helper.HitShape hs2 = mTool.SelectedShapes[1];
            LineShape line1 = (LineShape)hs1.Shape.Clone();
            LineShape line2 = (LineShape)hs2.Shape.Clone();
            LineParameter lp1 = line1.GetLineParameter();
            LineParameter lp2 = line2.GetLineParameter();
            LineParameter ln;

            if (mLength.IsChecked == true)
            {
                // The hint point is the midpoint of the two hit points, so in this mode the result
                // does not follow the cursor.
                ln = ChamferHelper.MakeChamfer(lp1, l, lp2, l, (hs1.P + hs2.P) * 0.5);
                if (ln != null && mIsEdgeLength.IsChecked == true)
                {
                    // Worked example: with l = 10 and a first segment 14.14 long, r is about
                    // 0.707, and both distances become about 7.07.
                    double r = l / (ln.P1 - ln.P0).Hypot();
                    ln = ChamferHelper.MakeChamfer(lp1, r * l, lp2, r * l, (hs1.P + hs2.P) * 0.5);
                }
            }
            else
            {
                if (buttonAction == ButtonAction.Up)
                {
                    ln = ChamferHelper.MakeChamfer(lp1, lp2, (hs1.P + hs2.P) * 0.5);
                }
                else
                {
                    ln = ChamferHelper.MakeChamfer(lp1, lp2, p);
                }
            }

            if (ln == null)
            {
                throw new ArithmeticException(Resources.ToolError_CouldNotCalculate);
            }

            LineShape lineNew = new LineShape();

            // lp1 and lp2 are written back after MakeChamfer, so any change it made to them
            // reaches the cloned lines used in the commands.
            line1.SetLineParameter(lp1);
            line2.SetLineParameter(lp2);
            lineNew.SetLineParameter(ln);

            mTool.ApplyAttributes(lineNew, PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE);

            // Each clone replaces the shape at its hit, and the chamfer segment is queued as a new
            // shape.
            mTool.ModifyCommands.Add(new ModifyShapeCommand(hs1.Hit, line1));
            mTool.ModifyCommands.Add(new ModifyShapeCommand(hs2.Hit, line2));
            mTool.ModifyCommands.Add(new NewShapeCommand(lineNew));
        }
    }
}
