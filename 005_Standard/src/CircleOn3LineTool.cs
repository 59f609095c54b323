/*
 * Lets the user pick three lines or circles and offers every circle tangent to all three as a
 * candidate. OnShapeSelected turns selection off once three shapes are held. The first OnSetPoint
 * then sends the three shapes to one of four solvers, which fill mCircles. Each remaining
 * candidate is shown as a NewShapeCommand. Later clicks pick the candidate nearest the cursor, and
 * a double-click ends the round. mCircles is the state shared between the solving pass and the
 * picking passes, and it is cleared on activation and deactivation.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Utility;
using Standard.Properties;

namespace Standard
{
    public class CircleOn3LineTool : IToolPlugin
    {
        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_CircleOn3Line;

        public string ToolTip => Resources.ToolTip_CircleOn3Line;

        public ToolCategory ToolCategory => ToolCategory.CIRCLE;

        public Bitmap? Icon => Resources.ic_tool_circleon3line;

        public void Initialize(IToolPluginHost tool)
            => mTool = tool;

        public void OnActivating()
        {
        }

        public void OnActivated()
        {
            // Candidates left over from an earlier run must not be offered again, so the list
            // starts empty and the user begins by picking shapes.
            mCircles.Clear();
            mTool.IsSelectMode = true;
            mTool.SetStatusMessage(Resources.ToolStatusMessage_CircleOn3Line_Set, Resources.ToolStatusMessage_CircleOn3Line_Sel);
        }

        public void OnDeactivated()
            => mCircles.Clear();

        public bool IsShapeSelectable(CadShape shape)
            => shape is LineShape or CircleShape;

        public bool OnShapeSelected(CadPoint p)
        {
            // OnSetPoint reads exactly SelectedShapes[0] to [2], so picking stops as soon as the
            // third shape arrives.
            if (mTool.SelectedShapes.Count == 3)
                mTool.IsSelectMode = false;
            return false;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // The pending commands are rebuilt on every call, so only the previews or the pick
            // made in this call remain.
            mTool.ModifyCommands.Clear();
            // A ProcessCount of zero marks the first click after three shapes were picked; the
            // code solves for tangent circles only then.
            if (mTool.ProcessCount == 0)
            {
                var sel_pos1 = mTool.SelectedShapes[0].P;
                var sel_pos2 = mTool.SelectedShapes[1].P;
                var sel_pos3 = mTool.SelectedShapes[2].P;
                // The nested switches cover all eight line/circle orders and pass lines before
                // circles, so four solvers are enough. For example, circle, line, circle (CLC) is
                // solved by the LCC solver with line2 as the line.
                switch (mTool.SelectedShapes[0].Shape)
                {
                    case LineShape line1: // L
                        switch (mTool.SelectedShapes[1].Shape)
                        {
                            case LineShape line2: // LL
                                switch (mTool.SelectedShapes[2].Shape)
                                {
                                    case LineShape line3: // LLL
                                        SolveTangentialCircleLLL(line1, sel_pos1, line2, sel_pos2, line3, sel_pos3);
                                        break;
                                    case CircleShape circle3: // LLC
                                        SolveTangentiaCircleLLC(line1, sel_pos1, line2, sel_pos2, circle3, sel_pos3);
                                        break;
                                }
                                break;
                            case CircleShape circle2: // LC
                                switch (mTool.SelectedShapes[2].Shape)
                                {
                                    case LineShape line3: // LCL
                                        SolveTangentiaCircleLLC(line1, sel_pos1, line3, sel_pos3, circle2, sel_pos2);
                                        break;
                                    case CircleShape circle3: // LCC
                                        SolveTangentiaCircleLCC(line1, sel_pos1, circle3, sel_pos3, circle2);
                                        break;
                                }
                                break;
                        }
                        break;
                    case CircleShape circle1: // C
                        switch (mTool.SelectedShapes[1].Shape)
                        {
                            case LineShape line2: // CL
                                switch (mTool.SelectedShapes[2].Shape)
                                {
                                    case LineShape line3: // CLL
                                        SolveTangentiaCircleLLC(line2, sel_pos2, line3, sel_pos3, circle1, sel_pos1);
                                        break;
                                    case CircleShape circle3: // CLC
                                        SolveTangentiaCircleLCC(line2, sel_pos2, circle3, sel_pos3, circle1);
                                        break;
                                }
                                break;
                            case CircleShape circle2: // CC
                                switch (mTool.SelectedShapes[2].Shape)
                                {
                                    case LineShape line3: // CCL
                                        SolveTangentiaCircleLCC(line3, sel_pos3, circle1, sel_pos1, circle2);
                                        break;
                                    case CircleShape circle3: // CCC
                                        SolveTangentiaCircleCCC(circle1, sel_pos1, circle2, sel_pos2, circle3, sel_pos3);
                                        break;
                                }
                                break;
                        }
                        break;
                }
                // Candidates whose radius reaches WindowHelper.COORDINATE_MAX are dropped before
                // they are shown.
                mCircles.RemoveAll(x => x.Radius >= WindowHelper.COORDINATE_MAX);
                if (mCircles.Count > 0)
                {
                    foreach (var circle in mCircles)
                    {
                        // Every surviving candidate is added as a command so that all of them are
                        // visible at once.
                        mTool.ModifyCommands.Add(new NewShapeCommand(circle, null));
                    }
                }
                // With zero or one candidate there is nothing to choose, so the selection is reset
                // and true is returned at once, without a picking pass.
                if (mCircles.Count <= 1)
                {
                    mTool.IsSelectMode = true;
                    mTool.SelectedShapes.Clear();
                    return true;
                }
            }
            else
            {
                var cs = new List<CircleParameter>();
                foreach (var circle in mCircles)
                {
                    cs.Add(circle.GetCircleParameter());
                }
                // GetNearCircle works on CircleParameter values, so the candidates are converted
                // first. The index it returns refers back into mCircles because both lists share
                // the same order. A negative index means nothing was chosen.
                int n = CircleHelper.GetNearCircle(cs, p);
                if (n >= 0)
                {
                    var circle = mCircles[n];
                    // Attributes are applied only to the candidate that was picked, not to the
                    // previews from the first pass.
                    mTool.ApplyAttributes(circle, new int[] { 100, 2000 });
                    mTool.ModifyCommands.Add(new NewShapeCommand(circle, null));
                }
                // A single click only replaces the current pick, because the commands were cleared
                // above. A double-click keeps the last pick and resets the tool for a new set of
                // three shapes.
                if (buttonAction == ButtonAction.DoubleClick)
                {
                    mCircles.Clear();
                    mTool.IsSelectMode = true;
                    mTool.SelectedShapes.Clear();
                    return true;
                }
            }
            // Returning false leaves the round open, so the user can keep choosing.
            return false;
        }

        /// <summary>
        /// Each solver clears mCircles first, so its result replaces the candidates instead of
        /// adding to them.
        /// </summary>
        private void SolveTangentialCircleLLL(LineShape line1, CadPoint sel_pos1, LineShape line2, CadPoint sel_pos2, LineShape line3, CadPoint sel_pos3)
        {
            mCircles.Clear();
            // Three lines are passed as pairs of end points. The LLL result is applied through
            // SetCircleParameter, while the other solvers copy only P0 and Radius.
            var list = CircleHelper.GetTangentialCircles(line1.P0, line1.P1, line2.P0, line2.P1, line3.P0, line3.P1);
            foreach (var circle in list)
            {
                var c = new CircleShape();
                c.SetCircleParameter(circle);
                mCircles.Add(c);
            }
        }

        private void SolveTangentiaCircleLLC(LineShape line1, CadPoint sel_pos1, LineShape line2, CadPoint sel_pos2, CircleShape circle3, CadPoint sel_pos3)
        {
            mCircles.Clear();
            var list = CircleHelper.GetTangentialCircles(line1.P0, line1.P1, line2.P0, line2.P1, circle3.P0, circle3.Radius);
            foreach (var circle in list)
            {
                var c = new CircleShape();
                c.P0 = circle.P0;
                c.Radius = circle.Radius;
                mCircles.Add(c);
            }
        }

        private void SolveTangentiaCircleLCC(LineShape line1, CadPoint sel_pos1, CircleShape circle2, CadPoint sel_pos2, CircleShape circle3)
        {
            mCircles.Clear();
            var list = CircleHelper.GetTangentialCircles(line1.P0, line1.P1, circle2.P0, circle2.Radius, circle3.P0, circle3.Radius);
            foreach (var circle in list)
            {
                var c = new CircleShape();
                c.P0 = circle.P0;
                c.Radius = circle.Radius;
                mCircles.Add(c);
            }
        }

        private void SolveTangentiaCircleCCC(CircleShape circle1, CadPoint sel_pos1, CircleShape circle2, CadPoint sel_pos2, CircleShape circle3, CadPoint sel_pos3)
        {
            mCircles.Clear();
            var list = CircleHelper.GetTangentialCircles(circle1.P0, circle1.Radius, circle2.P0, circle2.Radius, circle3.P0, circle3.Radius);
            foreach (var circle in list)
            {
                var c = new CircleShape();
                c.P0 = circle.P0;
                c.Radius = circle.Radius;
                mCircles.Add(c);
            }
        }

        /// <summary>
        /// This is set in Initialize, and every other member uses it without a null check, so
        /// Initialize has to run first.
        /// </summary>
        private IToolPluginHost? mTool;
        /// <summary>
        /// These are the candidate circles from the latest solve. The picking pass reads them by
        /// index.
        /// </summary>
        private List<CircleShape> mCircles = new List<CircleShape>();
    }
}
