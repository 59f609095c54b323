/*
 * Turns the selected shapes into a G-code file that cuts them in successive depth passes, and
 * saves or loads the cutting settings as XML. A right click with shapes selected fixes the origin
 * and asks for a file name. It then snapshots the options into a MillingParameter and calls
 * WriteGCode, which splits the shapes into segments and runs one Plot per pass depth. Each pass
 * copies the segment list and repeatedly takes the unvisited segment whose end is nearest the
 * current tool position, entering it from that end. The Plotter receives the writer with every
 * move, line, arc and circle.
 */
using CadMath2D;
using CncHobby.Milling;
using CncHobby.Properties;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using static System.Math;
using SelectType = PreCad.Tool.SelectType;

namespace CncHobby
{
    public class MillingGCodeTool : IToolPlugin
    {
        private IToolPluginHost mTool;

        private readonly OptionItemDouble mDepth = new OptionItemDouble("Depth", 3, false);
        private readonly OptionItemDouble mLayerDepth = new OptionItemDouble("LayerDepth", 0.7, false);
        /// <summary>
        /// When checked, this value replaces LayerDepth for the first pass only; later passes still
        /// step by LayerDepth.
        /// </summary>
        private readonly OptionItemDouble mFirstLayerDepth = new OptionItemDouble("FirstlayerDepth", false, 0.2, true);
        /// <summary>
        /// When checked, a final pass of this thickness is split off from the full depth; see
        /// WriteGCode.
        /// </summary>
        private readonly OptionItemDouble mLastLayerThickness = new OptionItemDouble("LastLayerThickness", false, 0.1, true);
        private readonly OptionItemDouble mStartHeight = new OptionItemDouble("StartHeight", 10, false);
        private readonly OptionItemDouble mHoverHeight = new OptionItemDouble("HoverHeight", 5, false);
        private readonly OptionItemDouble mDownGap = new OptionItemDouble("FaceGap", 0.1, false);
        private readonly OptionItemDouble mFeedRate = new OptionItemDouble("FeedRate", 800, true);
        private readonly OptionItemDouble mZFeedRate = new OptionItemDouble("ZFeedRate", 10, true);
        private readonly OptionItemDouble mSpindleSpeed = new OptionItemDouble("SpindleSpeed", 800, true);

        /// <summary>
        /// IsChecked enables pocketing, and Value becomes PocketDelta for the plotter.
        /// </summary>
        private readonly OptionItemDouble mPocket = new OptionItemDouble("Pocket", false, 1.5, true);

        /// <summary>
        /// Origin taken from the last right-click point and handed to plotter.Start; it keeps its
        /// value between exports.
        /// </summary>
        private CadPoint mBasis = new CadPoint();

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_MillingGCode;

        public string ToolTip => Resources.ToolTip_MillingGCode;

        public ToolCategory ToolCategory => ToolCategory.UNCATEGORIZED;

        public Bitmap Icon => Resources.ic_tool_millinggcode_16;

        public void Initialize(IToolPluginHost host)
        {
            mTool = host;
        }

        public void OnActivating()
        {
            mTool.SelectType = SelectType.CurrentLayer;
            mTool.IsSelectMode = true;

            mTool.AddOptionItem(mDepth, Resources.ToolOption_Depth, 80, Resources.ToolTip_Depth);
            mTool.AddOptionItem(mLayerDepth, Resources.ToolOption_LayerDepth, 80, Resources.ToolTip_LayerDepth);
            mTool.AddOptionItem(mFirstLayerDepth, Resources.ToolOption_FirstLayerDepth, 80, Resources.ToolTip_FirstLayerDepth);
            mTool.AddOptionItem(mLastLayerThickness, Resources.ToolOption_LastLayerThickness, 80, Resources.ToolTip_LastLayerThickness);
            mTool.AddOptionItem(mStartHeight, Resources.ToolOption_StartHeight, 80, Resources.ToolTip_StartHeight);
            mTool.AddOptionItem(mHoverHeight, Resources.ToolOption_HoverHeight, 80, Resources.ToolTip_HoverHeight);
            mTool.AddOptionItem(mDownGap, Resources.ToolOption_DownGap, 80, Resources.ToolTip_DownGap);
            mTool.AddOptionItem(mFeedRate, Resources.ToolOption_FeedRate, 80, Resources.ToolTip_FeedRate);
            mTool.AddOptionItem(mZFeedRate, Resources.ToolOption_ZFeedRate, 80, Resources.ToolTip_ZFeedRate);
            mTool.AddOptionItem(mSpindleSpeed, Resources.ToolOption_SpindleSpeed, 80, Resources.ToolTip_SpindleSpeed);
            mTool.AddOptionItem(mPocket, Resources.ToolOption_Pocket, 80, Resources.ToolTip_Pocket);
            // The save and load buttons act only on the option values, not on the selection.
            var buttons = new MillingButtons();
            buttons.BtnSave.Click += (sender, e) =>
            {
                SaveParameter();
            };
            buttons.BtnLoad.Click += (sender, e) =>
            {
                LoadParameter();
            };
            var item = new OptionItemControl("MillingButtons", buttons, true);
            mTool.AddOptionItem(item, "buttons", 80, "");

            mTool.SetStatusMessage("", Resources.ToolStatusMessage_MillingGCode_Sel);
        }

        /// <summary>
        /// Acts only when shapes are selected; it then exports G-code and returns true whether or
        /// not the file dialog was confirmed.
        /// </summary>
        public bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            if (mTool.SelectedShapes.Count == 0)
            {
                return false;
            }
            // Copied, so that later changes to p do not move the stored origin.
            mBasis = p.Copy();
            mTool.SetAnchorPoint(mBasis);
            var sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "ncd files(*.ncd)|*.ncd|gcode files(*.gcode)|*.gcode|All files(*.*)|*.*",
                OverwritePrompt = true
            };
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Any exception while writing, including the LayerDepth check, is reported through
                // ShowErrorDialog.
                try
                {
                    var param = GetMillingParameter();
                    WriteGCode(sfd.FileName, param, param.MillingDepth);
                    mTool.ShowToast("Save completed: [" + sfd.FileName + "]");
                }
                catch (Exception ex)
                {
                    mTool.ShowErrorDialog(ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a MillingParameter from XML into the options. An unparsable file makes
        /// XmlSerializer throw InvalidOperationException, which is shown as an error before any
        /// option has been changed.
        /// </summary>
        private void LoadParameter()
        {
            var ofd = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "mill(*.mill)|*.mill|All files(*.*)|*.*",
            };
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var serializer = new XmlSerializer(typeof(MillingParameter));
                using (var sr = new StreamReader(ofd.FileName))
                {
                    try
                    {
                        // A null result fails the pattern test and changes nothing.
                        if (serializer.Deserialize(sr) is MillingParameter param)
                        {
                            SetMillingParameter(param);
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        mTool.ShowErrorDialog(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current option values as XML, replacing any existing file.
        /// </summary>
        private void SaveParameter()
        {
            var sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "mill(*.mill)|*.mill|All files(*.*)|*.*",
                OverwritePrompt = true
            };
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var param = GetMillingParameter();
                var serializer = new XmlSerializer(typeof(MillingParameter));
                using (var sw = new StreamWriter(sfd.FileName, false))
                {
                    serializer.Serialize(sw, param);
                }
            }
        }

        /// <summary>
        /// Snapshot of every option, including each checkbox state; it is used both for export and
        /// for saving.
        /// </summary>
        private MillingParameter GetMillingParameter()
        {
            return new MillingParameter
            {
                MillingDepth = mDepth.Value,
                LayerDepth = mLayerDepth.Value,
                FirstLayerDepth = mFirstLayerDepth.Value,
                IsFirstLayerDepthEnable = mFirstLayerDepth.IsChecked,
                LastLayerThickness = mLastLayerThickness.Value,
                IsLastLayerThicknessEnable = mLastLayerThickness.IsChecked,
                StartHeight = mStartHeight.Value,
                HoverHeight = mHoverHeight.Value,
                MillingStartGap = mDownGap.Value,
                FeedRate = mFeedRate.Value,
                ZFeedRate = mZFeedRate.Value,
                SpindleSpeed = mSpindleSpeed.Value,
                IsPocketEnable = mPocket.IsChecked,
                PocketDelta = mPocket.Value
            };
        }

        /// <summary>
        /// Inverse of GetMillingParameter; every field is copied back, so a saved file restores the
        /// full option set.
        /// </summary>
        private void SetMillingParameter(MillingParameter param)
        {
            mDepth.Value = param.MillingDepth;
            mLayerDepth.Value = param.LayerDepth;
            mFirstLayerDepth.Value = param.FirstLayerDepth;
            mFirstLayerDepth.IsChecked = param.IsFirstLayerDepthEnable;
            mLastLayerThickness.Value = param.LastLayerThickness;
            mLastLayerThickness.IsChecked = param.IsLastLayerThicknessEnable;
            mStartHeight.Value = param.StartHeight;
            mHoverHeight.Value = param.HoverHeight;
            mDownGap.Value = param.MillingStartGap;
            mFeedRate.Value = param.FeedRate;
            mZFeedRate.Value = param.ZFeedRate;
            mSpindleSpeed.Value = param.SpindleSpeed;
            mPocket.IsChecked = param.IsPocketEnable;
            mPocket.Value = param.PocketDelta;
        }

        /// <summary>
        /// Collects segments from every selected shape into one list, then emits passes from the
        /// first layer depth down to depth. With depth 3, LayerDepth 0.7 and both optional settings
        /// off, passes run at about 0.7, 1.4, 2.1 and 2.8. The leftover step then adds a final pass
        /// at 3.
        /// </summary>
        private void WriteGCode(string path, MillingParameter param, double depth)
        {
            var context = mTool.DrawContext;
            var shapes = new List<CadShape>();
            foreach (var hs in mTool.SelectedShapes)
            {
                // Markers, polylines, circles and arcs are requested so that each maps to a case
                // in Plot. The list is filled across all selected shapes without being cleared.
                hs.Hit.Shape.GetShapeSegment(context, shapes, ShapeSegment.SHAPESEGMENT_ALLOWMARKER | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE | ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE | ShapeSegment.SHAPESEGMENT_ALLOWCIRCLEARC);
            }
            using (var sw = new StreamWriter(path, false))
            {
                var plotter = new Plotter();
                plotter.FeedRate = param.FeedRate;
                plotter.ZFeedRate = param.ZFeedRate;
                plotter.ZHover = param.HoverHeight;
                plotter.FaceGap = param.MillingStartGap;

                plotter.IsPocketEnable = param.IsPocketEnable;
                plotter.PocketDelta = param.PocketDelta;

                // The plotter divides paper lengths by the sheet scale, which gives document
                // lengths; the start height is its Z origin.
                var scale = mTool.CurrentSheet.GetScale();
                plotter.Start(sw, mBasis, param.StartHeight, scale, param.SpindleSpeed);
                // The first pass uses the optional first layer depth when it is checked, and is
                // clamped so it never exceeds the total depth.
                double z = mFirstLayerDepth.IsChecked ? mFirstLayerDepth.Value : param.LayerDepth;
                if (z > depth)
                    z = depth;
                double lastLayerThickness = param.IsLastLayerThicknessEnable ? param.LastLayerThickness : 0;
                // A last layer as thick as the whole depth or thicker is dropped, so zLast falls
                // back to the full depth.
                if (lastLayerThickness >= depth)
                    lastLayerThickness = 0;
                double zLast = depth - lastLayerThickness;
                // A LayerDepth of zero or less would make this loop never end, so it is refused.
                if (param.LayerDepth <= 0)
                    throw new ArgumentOutOfRangeException(nameof(param), "LayerDepth must be greater than zero.");
                // Regular passes stop once the next step would go past zLast.
                for (; z <= zLast; z += param.LayerDepth)
                {
                    Plot(sw, plotter, z, shapes);
                    // Records the depth of the pass just cut before the next pass is plotted.
                    plotter.ZCutted = z;
                }
                // Steps back to the last depth actually cut; if that fell short of zLast, one more
                // pass cuts exactly to zLast. With a LastLayerThickness of 0.1 enabled in the
                // example above, zLast is 2.9, so passes at 2.9 and then 3 follow the one at 2.8.
                z -= param.LayerDepth;
                if (z < zLast)
                {
                    Plot(sw, plotter, zLast, shapes);
                    z = zLast;
                }
                // The full-depth pass, which follows the zLast pass so that the last layer is cut
                // on its own.
                if (z < depth)
                {
                    Plot(sw, plotter, depth, shapes);
                }
                plotter.End(sw);
            }
        }

        /// <summary>
        /// Unit offsets for the four circle entry points around P0: index 0 is +X, 1 is +Y, 2 is -X
        /// and 3 is -Y.
        /// </summary>
        static double[] circle_dx = { 1, 0, -1, 0 };
        static double[] circle_dy = { 0, 1, 0, -1 };

        /// <summary>
        /// Plots one depth pass. The list is copied because GetNearestShape nulls each shape it
        /// returns, and the original list is reused for the next pass. The loop ends when no
        /// remaining entry can be picked.
        /// </summary>
        private void Plot(TextWriter tw, Plotter plotter, double z, List<CadShape> shapes)
        {
            var shapes2 = new List<CadShape>(shapes);
            while (true)
            {
                // The next shape is chosen by its distance from the current tool position.
                var (s, iMin) = GetNearestShape(plotter.PointCurrent, shapes2);
                if (s == null)
                {
                    break;
                }
                Plot(tw, plotter, z, s, iMin);
            }
        }

        /// <summary>
        /// iMin is the entry point chosen by GetNearestShape, and each case starts cutting there.
        /// </summary>
        private void Plot(TextWriter tw, Plotter plotter, double z, CadShape shape, int iMin)
        {
            switch (shape)
            {
                case MarkerShape marker:
                    // A marker gives only a move to its point at depth z, with no path after it.
                    plotter.Move(tw, marker.P0, z);
                    break;
                case LineShape line:
                    // Index 1 means the line is cut from P1 back to P0.
                    if (iMin == 0)
                    {
                        plotter.Move(tw, line.P0, z);
                        plotter.Line(tw, line.P1);
                    }
                    else
                    {
                        plotter.Move(tw, line.P1, z);
                        plotter.Line(tw, line.P0);
                    }
                    break;
                case PolylineShape polyline:
                    {
                        int n = polyline.Points.Count;
                        if (n < 2)
                        {
                            break;
                        }
                        // A closed polyline takes one extra step to return to its entry vertex.
                        // For n = 4 and iMin = 2, the loop visits points 3, 0, 1 and then 2.
                        int h = polyline.IsClosed ? n + 1 : n;
                        {
                            var p = polyline.Points[iMin];
                            plotter.Move(tw, p, z);
                        }
                        // Open polylines only ever get iMin 0 or n-1 from GetNearestShape, so the
                        // else branch walks backwards from the last point.
                        if (polyline.IsClosed || iMin == 0)
                        {
                            for (int i = 1; i < h; i++)
                            {
                                int j = (i + iMin) % n;
                                var p = polyline.Points[j];
                                plotter.Line(tw, p);
                            }
                        }
                        else
                        {
                            for (int i = iMin - 1; i >= 0; i--)
                            {
                                var p = polyline.Points[i];
                                plotter.Line(tw, p);
                            }
                        }
                    }
                    break;
                case ArcShape arc:
                    // Cut from the start point towards the end, with the sweep sign as the
                    // direction flag. When the arc is entered at its end, the flag is inverted so
                    // that the same arc is traced backwards.
                    if (iMin == 0)
                    {
                        {
                            var p = arc.GetStartPoint();
                            plotter.Move(tw, p, z);
                        }
                        plotter.Arc(tw, arc.P0, arc.GetEndPoint(), arc.SweepAngle > 0);
                    }
                    else
                    {
                        {
                            var p = arc.GetEndPoint();
                            plotter.Move(tw, p, z);
                        }
                        plotter.Arc(tw, arc.P0, arc.GetStartPoint(), arc.SweepAngle < 0);
                    }
                    break;
                case CircleShape circle:
                    {
                        var p = circle.P0.Copy();
                        // Entry point on the circle at the quadrant chosen by iMin; Circle is then
                        // given only P0.
                        p.X += circle_dx[iMin] * circle.Radius;
                        p.Y += circle_dy[iMin] * circle.Radius;
                        plotter.Move(tw, p, z);
                        plotter.Circle(tw, circle.P0);
                    }
                    break;
                default:
                    break;
            }
        }

        (CadShape, int) GetNearestShape(CadPoint p0, List<CadShape> shapes)
        {
            // The strict less-than tests keep the first of several equally near candidates.
            double minDistance = double.MaxValue;
            int index = -1;
            int iMin = 0;
            for (int j = 0; j < shapes.Count; j++)
            {
                var shape = shapes[j];
                // Null entries, which were already returned, and unknown shape types fall to
                // default and are never picked.
                switch (shape)
                {
                    case MarkerShape marker:
                        {
                            var p1 = marker.P0;
                            double d = (p0 - p1).Hypot();
                            if (d < minDistance)
                            {
                                minDistance = d;
                                index = j;
                                iMin = 0;
                            }
                        }
                        break;
                    case LineShape line:
                        {
                            double[] a = { (line.P0 - p0).Hypot(), (line.P1 - p0).Hypot() };
                            for (int i = 0; i < 2; i++)
                            {
                                if (a[i] < minDistance)
                                {
                                    minDistance = a[i];
                                    index = j;
                                    iMin = i;
                                }
                            }
                        }
                        break;
                    case PolylineShape polyline:
                        {
                            {
                                int n = polyline.Points.Count;
                                if (n < 2)
                                {
                                    // This break leaves the switch, so polylines with fewer than
                                    // two points are never picked and stay in the list.
                                    break;
                                }
                                // Closed polylines offer every vertex as an entry. Open ones step
                                // by n-1, so only the first and last points are tested, for
                                // example indices 0 and 4 for five points.
                                int h = polyline.IsClosed ? 1 : n - 1;
                                for (int i = 0; i < n; i += h)
                                {
                                    var p1 = polyline.Points[i];
                                    double d = (p1 - p0).Hypot();
                                    if (d < minDistance)
                                    {
                                        minDistance = d;
                                        index = j;
                                        iMin = i;
                                    }
                                }
                            }
                        }
                        break;
                    case ArcShape arc:
                        {
                            var a = new[]
                            {
                                arc.GetStartPoint(), // index=0
                                arc.GetEndPoint(),   // index=1
                            };
                            for (int i = 0; i < a.Length; i++)
                            {
                                var p1 = a[i];
                                double d = (p1 - p0).Hypot();
                                if (d < minDistance)
                                {
                                    minDistance = d;
                                    index = j;
                                    iMin = i;
                                }
                            }
                        }
                        break;
                    case CircleShape circle:
                        {
                            // Each of the four quadrant points is a candidate entry.
                            for (int i = 0; i < 4; i++)
                            {
                                var p1 = circle.P0.Copy();
                                p1.X += circle_dx[i] * circle.Radius;
                                p1.Y += circle_dy[i] * circle.Radius;
                                double d = (p1 - p0).Hypot();
                                if (d < minDistance)
                                {
                                    minDistance = d;
                                    index = j;
                                    iMin = i;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // Returns the picked shape with the index of its nearest entry point.
            if (index >= 0)
            {
                var s = shapes[index];
                shapes[index] = null; // 検索済みはnull
                return (s, iMin);
            }
            // No candidate was found; the null shape tells Plot to stop.
            return (null, iMin);
        }
    }
}
