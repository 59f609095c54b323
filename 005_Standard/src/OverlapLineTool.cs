/*
 * Removes duplicate lines, and duplicate round circles or arcs, among the shapes the user picks by
 * merging each overlapping group into one shape. Shapes are picked by clicking, and a right-button
 * release runs DoCombine. DoCombine groups the picks by layer, hands each layer's geometry to
 * LineHelper or CircleHelper, and turns the helper's result into modify and remove commands on the
 * host. A toast then reports how many lines and circles were deleted, and the selection is
 * cleared.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document;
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
    /// おなじ線をまとめて消すツール.
    /// </summary>
    public class OverlapLineTool : IToolPlugin
    {
        private IToolPluginHost? mTool;

        private OptionItemBoolean mExcludeEndPoints = new OptionItemBoolean("ExcludeEndPoints", false);

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_OverlapLine;
        public string ToolTip => Resources.ToolTip_OverlapLine;
        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;
        public System.Drawing.Bitmap Icon => Resources.ic_tool_overlapline_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool!.AddOptionItem(mExcludeEndPoints, Resources.ToolOption_ExcludeEndPoints, 0, Resources.ToolTip_ExcludeEndPoints);
        }

        public void OnActivated()
        {
            mTool!.IsSelectMode = true;
            mTool!.SelectType = SelectType.OnPoint | SelectType.LeftButton;
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            // Only lines and circles with flatness 1 can be picked, so ovals are left out.
            if (shape is LineShape) return true;

            if (shape is CircleShape c && CadMath.FloatEQ(c.Flatness, 1)) return true;

            return false;
        }

        public bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            var (dl, dc) = DoCombine();

            // The deleted line count and circle count fill the first and second placeholders of
            // the message.
            var msg = string.Format(Resources.Message_OverlapLine_Deleted, dl, dc);
            mTool!.ShowToast(msg);
            mTool!.UpdateShape();
            mTool!.SelectedShapes.Clear();
            mTool!.InvalidateView(true);
            return true;
        }

        private (int deletedLines, int deletedCircles) DoCombine()
        {
            var deletedLines = 0;
            var deletedCircles = 0;
            if (mTool!.SelectedShapes.Count == 0) return (deletedLines, deletedCircles);

            // Shapes are grouped by layer, so only shapes on the same layer are compared with each
            // other.
            var dicCircle = new Dictionary<CadLayer, List<ShapePosition>>();
            var dicLine = new Dictionary<CadLayer, List<ShapePosition>>();

            foreach (var ss in mTool!.SelectedShapes)
            {
                var s = ss.Shape;
                if (s is LineShape)
                {
                    AddTo(dicLine, ss.Hit);
                }
                else if (s is CircleShape) // ＤＸＦでは、円弧は円として処理するので
                {
                    AddTo(dicCircle, ss.Hit);
                }
            }

            deletedLines = CombineLines(dicLine);
            deletedCircles = CombineCircles(dicCircle);

            return (deletedLines, deletedCircles);
        }

        private int CombineLines(Dictionary<CadLayer, List<ShapePosition>> dicLine)
        {
            var deleted = 0;

            foreach (var (layer, lines) in dicLine)
            {
                // A lone shape on a layer has nothing to overlap, so that layer is skipped.
                if (lines.Count < 2) continue;

                var arr = new List<LineParameter?>();
                // workList is the same list object as the dictionary entry, so Reverse reorders it
                // in place. Afterwards arr and workList share indexes, which the loop below relies
                // on.
                var workList = lines;
                workList.Reverse(); // 重なりまとめ時の順番合わせのため
                foreach (var sp in workList)
                {
                    arr.Add((sp.Shape as LineShape)?.GetLineParameter());
                }

                // The loop reads the returned array per input: a negative entry leaves that line
                // alone, its own index marks the head of a group, and any other index marks a line
                // to be removed.
                var combined = LineHelper.CombineOverlapLines(arr, mExcludeEndPoints.IsChecked);

                for (int i = 0; i < combined.Length; i++)
                {
                    if (combined[i] < 0) continue;
                    var sp = workList[i];

                    if (combined[i] == i)
                    {
                        // 先頭の線
                        if (sp.Shape.Clone() is LineShape copyLine && arr[i] is { } p)
                        {
                            copyLine.SetLineParameter(p);
                            mTool!.ModifyCommands.Add(new ModifyShapeCommand(sp, copyLine));
                        }
                    }
                    else
                    {
                        // 重複線を削除
                        mTool!.ModifyCommands.Add(new RemoveShapeCommand(sp));
                        deleted++;
                    }
                }
            }

            return deleted;
        }

        /// <summary>
        /// Returns null for shapes that are not round circles. A full circle gets a NaN sweep angle
        /// so it can later be told apart from an arc.
        /// </summary>
        private ArcParameter? GetArcParameter(CadShape s)
        {
            if (s is CircleShape c && CadMath.FloatEQ(c.Flatness, 1))
            {
                if (s is ArcShape a) return a.GetArcParameter();

                return new ArcParameter(c.P0, c.Radius, 0, double.NaN);
            }

            return null;
        }

        private int CombineCircles(Dictionary<CadLayer, List<ShapePosition>> dicCircle)
        {
            int deleted = 0;

            foreach (var (layer, shapes) in dicCircle)
            {
                if (shapes.Count < 2) continue;

                var arr = new List<ArcParameter?>();
                var workList = shapes;
                workList.Reverse();
                foreach (var sp in workList)
                {
                    arr.Add(GetArcParameter(sp.Shape));
                }

                var combined = CircleHelper.CombineOverlapArcs(arr, mExcludeEndPoints.IsChecked);

                for (int i = 0; i < combined.Length; i++)
                {
                    if (combined[i] < 0) continue;
                    var sp = workList[i];

                    if (combined[i] == i)
                    {
                        if (arr[i] is { } p)
                        {
                            CadShape newCircle;
                            // A NaN sweep means the merged result is a full circle, so a plain
                            // CircleShape is built; otherwise an ArcShape is built.
                            if (double.IsNaN(p.SweepAngle))
                            {
                                var copyCircle = new CircleShape();
                                copyCircle.P0.Set(p.P0);
                                copyCircle.Radius = p.Radius;
                                newCircle = copyCircle;
                            }
                            else
                            {
                                var arc = new ArcShape();
                                arc.SetArcParameter(p);
                                newCircle = arc;
                            }
                            // The freshly built shape starts without the original's attributes, so
                            // these four are copied over before the swap.
                            newCircle.SetAttribute(100, sp.Shape.GetAttribute(100));
                            newCircle.SetAttribute(2000, sp.Shape.GetAttribute(2000));
                            newCircle.SetAttribute(400, sp.Shape.GetAttribute(400));
                            newCircle.SetAttribute(500, sp.Shape.GetAttribute(500));
                            mTool!.ModifyCommands.Add(new ModifyShapeCommand(sp, newCircle));
                        }
                    }
                    else
                    {
                        mTool!.ModifyCommands.Add(new RemoveShapeCommand(sp));
                        deleted++;
                    }
                }
            }

            return deleted;
        }

        private void AddTo(Dictionary<CadLayer, List<ShapePosition>> dic, ShapePosition ss)
        {
            // Creates the layer's list on first use, then appends to it.
            if (!dic.ContainsKey(ss.Layer))
            {

                dic[ss.Layer] = new List<ShapePosition>();
            }
            dic[ss.Layer].Add(ss);
        }
    }
}
