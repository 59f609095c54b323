/*
 * Builds a chain of cubic Bezier curves one point per step. After the start point, each curve
 * takes three steps: its end point, then its first control point, then its second. OnSetPoint
 * edits the last points according to the step, and on a release at a step divisible by three
 * appends the next curve with all three points at the cursor. OnProcessCountChanged shows the
 * anchor for the step and OnCancel undoes one step. OnFinish, reached by right click, the OK
 * option or the context menu, drops the unfinished last curve and commits the shape.
 */
using System.Collections.Generic;
using System.Drawing;
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    public class BezierTool : IToolPlugin
    {
        private IToolPluginHost mTool;
        /// <summary>
        /// Command name shared by the OK option button and the finish context menu action.
        /// </summary>
        private const string CmdFinish = "EditOk";

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_Bezier;

        public ToolCategory ToolCategory => ToolCategory.LINE;

        public Bitmap Icon => Resources.ic_tool_bezier_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
            mTool.IsNewShapeSnappable = true;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(new OptionItemButton(CmdFinish, "OK"), Resources.ToolOption_Finish, 80);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(Resources.ToolStatusMessage_Bezier);
            mTool.UIShape = null;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {

            if (buttonAction == ButtonAction.RButtonUp) {
                OnFinish();
                return false;
            }

            // The lambda adds p as the first point when a new shape has to be created.
            var b = ToolHelper.GetNewShape<BezierShape>(mTool,
            buttonAction == ButtonAction.Up, s => {
                s.AddPoint(p.Copy());
            });

            if (b == null) {
                return true;
            }

            b.Invalidate();

            mTool.ApplyAttributes(b,100, 400, 500, 2000);

            // At step 0 only the start point exists, and it follows the cursor.
            if (mTool.ProcessCount == 0) {
                b.Points[^1].Set(p);

            } else {
                // After step 0 the steps cycle with period three: steps 1, 4, 7 give mod 0, steps
                // 2, 5, 8 give 1, and steps 3, 6, 9 give 2. The last four points are the previous
                // end, first control, second control and new end.
                var mod = (mTool.ProcessCount - 1) % 3;
                switch (mod) {
                    case 0:
                        b.Points[^1].Set(p);
                        b.Points[^2].Set(p);
                        // With the first control on the previous end and the second on the new
                        // end, the curve shows as a straight segment until later steps move them.
                        b.Points[^3].Set(b.Points[^4]);
                        mTool.UIShape = null;
                        break;

                    case 1:
                        if (b.Points.Count > 3) {
                            b.Points[^3].Set(p);
                            // Guide from the first control point back to the previous end point it
                            // shapes.
                            var poly = new PolylineShape();
                            poly.AddPoint(b.Points[^3]);
                            poly.AddPoint(b.Points[^4]);
                            mTool.UIShape = poly;
                        }
                        break;

                    case 2:
                        if (b.Points.Count > 3) {
                            b.Points[^2].Set(p);
                            // Guide from the second control point to the new end point.
                            var l = new LineShape();
                            l.P0 = b.Points[^2];
                            l.P1 = b.Points[^1];
                            mTool.UIShape = l;
                        }
                        break;
                }
            }

            // A release at step 0, 3, 6 and so on appends the next curve with all three points at
            // p for the following steps to move. For example, the release at step 0 yields four
            // points: the start plus one curve.
            if (buttonAction == ButtonAction.Up && mTool.ProcessCount % 3 == 0) {
                b.AddCurve(p.Copy(), p.Copy(), p.Copy());
            }

            return false;

        }

        public bool OnProcessCountChanged(int oldValue, int newValue)
        {
            // ignore old value
            mTool.UIShape = null;

            // With nothing queued there is no shape to anchor to.
            if (mTool.ModifyCommands.Count == 0) {
                return false;
            }

            var c = ToolHelper.GetNewShape<BezierShape>(mTool, false);
            if (c != null && c.Points.Count > 3) {

                // The anchor is the end point the current guide attaches to: the previous end
                // while placing the end and first control, the new end while placing the second
                // control.
                switch ((mTool.ProcessCount - 1) % 3) {
                    case 0: mTool.SetAnchorPoint(c.Points[^4]); break;
                    case 1: mTool.SetAnchorPoint(c.Points[^4]); break;
                    case 2: mTool.SetAnchorPoint(c.Points[^1]); break;
                }

                return true;
            }

            // Without a complete curve of more than three points, no anchor is shown.
            mTool.HideAnchorPoint();

            return true;
        }

        public void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            menus.Add(mTool.CreateOkCommandMenuItem());
        }

        public ContextMenuAction[] GetContextMenuActions()
        {
            return new[] {
                new ContextMenuAction(CmdFinish, () => mTool.ModifyCommands.Count > 0, OnFinish),
                new ContextMenuAction("EditCancel",() => {
                    var c = ToolHelper.GetNewShape<BezierShape>(mTool, false);
                    return c != null && mTool.ModifyCommands.Count > 0 && c.Points.Count > 0;
                }, OnCancel),
            };
        }

        private void OnCancel()
        {
            if (mTool.ModifyCommands.Count == 0) {
                return;
            }

            var c = ToolHelper.GetNewShape<BezierShape>(mTool, false);
            if (c == null || c.Points.Count == 0) {
                return;
            }

            // At an end-point step, the newest curve is only the placeholder appended on the
            // previous release, so it is removed along with the step.
            if ((mTool.ProcessCount - 1) % 3 == 0) {
                c.RemoveLastCurve();
            }

            mTool.ProcessCount--;

            c.Invalidate();
            // Once no points or steps remain, the construction is discarded entirely.
            if (c.Points.Count == 0 || mTool.ProcessCount <= 0) {
                mTool.ModifyCommands.Clear();
            }

            mTool.InvalidateView(false);
        }

        private void OnFinish()
        {
            if (mTool.ModifyCommands.Count != 0) {
                // The last curve is the one still being placed, so it is dropped before
                // UpdateShape commits the shape.
                ToolHelper.GetNewShape<BezierShape>(mTool, false)?.RemoveLastCurve();
                mTool.UpdateShape();
                mTool.InvalidateView(true);
            }

            mTool.UIShape = null;
        }
    }
}
