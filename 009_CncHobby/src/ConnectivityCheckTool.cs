/*
 * Finds open chains among the selected lines and polylines and puts a red triangle marker at both
 * loose ends of each chain. Selected shapes are split into segments, and each segment's end points
 * become an element stored under that shape's layer. PathHelper then chains each layer's elements
 * within the tolerance. Any chain whose first start and last end do not meet gets two markers,
 * added through the host's modify commands. The check runs from the Check option button or the
 * context menu; afterwards the selection is cleared and the view redrawn.
 */
using CadMath2D;
using CadMath2D.Path;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using CncHobby.Properties;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelectType = PreCad.Tool.SelectType;

namespace CncHobby
{
    public class ConnectivityCheckTool : IToolPlugin
    {
        private IToolPluginHost mTool;
        /// <summary>
        /// Size given to each end marker's MarkerStyle.
        /// </summary>
        private const float mMarkRadius = 3.0f;
        /// <summary>
        /// Command id shared by the option button and the context menu action.
        /// </summary>
        private const string mCmdCheck = "ToolOption_ConnectivityCheck_Check";
        /// <summary>
        /// Join tolerance for end points, read in Check through GetOrDefault with
        /// CadMath.COMPARE_EPSILON as the fallback.
        /// </summary>
        private OptionItemDouble mTolerance = new OptionItemDouble("Tolearnce", false, 0.001, true);

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_ConnectivityCheck;

        public string ToolTip => Resources.ToolTip_ConnectivityCheck;

        public ToolCategory ToolCategory => ToolCategory.UNCATEGORIZED;

        public Bitmap Icon => Resources.ic_tool_connectivitycheck;

        public void Initialize(IToolPluginHost host)
        {
            mTool = host;
        }

        public void OnActivating()
        {
            mTool.SelectType = SelectType.CurrentLayer;
            mTool.IsSelectMode = true;
            mTool.AddOptionItem(mTolerance, Resources.Tolerance, 80, Resources.ToolTip_Connectivity_Tolerance);
            mTool.AddOptionItem(new OptionItemButton(mCmdCheck, "Check"), "", 80, Resources.ToolTip_LineConeectionButton);
            mTool.SetStatusMessage("", Resources.ToolStatusMessage_ConnectivityCheck_Sel);
        }

        public ContextMenuAction[] GetContextMenuActions()
        {
            // The action is enabled only while at least one shape is selected.
            return new ContextMenuAction[]
            {
                new ContextMenuAction(mCmdCheck, () => mTool.SelectedShapes.Count > 0, ()=>Check())
            };
        }

        /// <summary>
        /// Adds the markers, then refreshes shapes, drops the selection and redraws, so a second
        /// check needs a fresh pick.
        /// </summary>
        private void Check()
        {
            CheckConnect(mTolerance.GetOrDefault(CadMath.COMPARE_EPSILON));
            mTool.UpdateShape();
            mTool.SelectedShapes.Clear();
            mTool.InvalidateView(true);
        }

        private void CheckConnect(double epsilon)
        {
            // Elements are kept per layer so that ends on different layers are never chained
            // together.
            var pathDict = new Dictionary<CadLayer, List<PathHelper.OpenShapeElement>>();
            var shapes = new List<CadShape>();
            foreach (var hs in mTool.SelectedShapes)
            {
                if (!pathDict.ContainsKey(hs.Hit.Layer))
                {
                    pathDict[hs.Hit.Layer] = new List<PathHelper.OpenShapeElement>();
                }
                // The segment buffer is reused, so it is cleared before each selected shape is
                // split.
                shapes.Clear();
                // Segments other than LineShape and PolylineShape fail both type tests below and
                // are not checked.
                hs.Hit.Shape.GetShapeSegment(mTool.DrawContext, shapes, ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE);
                foreach (var s in  shapes)
                {
                    if (s is LineShape line)
                    {
                        pathDict[hs.Hit.Layer].Add(new PathHelper.OpenShapeElement(line.P0, line.P1, s));
                    }
                    else if (s is PolylineShape pl)
                    {
                        // A polyline with fewer than two points has no usable ends and is skipped.
                        if (pl.Points.Count >= 2)
                        {
                            if (pl.IsClosed)
                            {
                                // A closed polyline gets the same point as start and end, so on
                                // its own it counts as closed and is not marked.
                                pathDict[hs.Hit.Layer].Add(new PathHelper.OpenShapeElement(pl.Points[0], pl.Points[0], s));
                            }
                            else
                            {
                                pathDict[hs.Hit.Layer].Add(new PathHelper.OpenShapeElement(pl.Points[0], pl.Points.Last(), s));
                            }
                        }
                    }
                }
            }
            foreach (var path in pathDict.Values)
            {
                // PathHelper builds groups of elements whose ends meet within epsilon.
                var list = PathHelper.GetConnectedElementsList(path, epsilon);
                foreach (var group in list)
                {
                    if (group.Count == 0)
                    {
                        continue;
                    }
                    // A group whose first start meets its last end within epsilon is a closed loop
                    // and needs no marker. A lone line from (0,0) to (10,0) has ends that differ,
                    // so it gets a marker at each end.
                    if (CadPoint.PointEQ(group[0].ElementStart, group.Last().ElementEnd, epsilon))
                    {
                        continue;
                    }
                    {
                        // Marker at the start end of the open chain.
                        var marker = new MarkerShape();
                        marker.MarkerStyle.TypeName = "triangle";
                        marker.MarkerStyle.Size = mMarkRadius;
                        marker.LineStyle.Color = Color.Red.ToArgb();
                        marker.P0.Set(group[0].ElementStart);
                        // Each marker is added as a new shape through the host's modify commands.
                        PluginHelper.AddNewShape(mTool.ModifyCommands, marker);
                    }
                    {
                        // Marker at the other loose end of the same chain.
                        var marker = new MarkerShape();
                        marker.MarkerStyle.TypeName = "triangle";
                        marker.MarkerStyle.Size = mMarkRadius;
                        marker.LineStyle.Color = Color.Red.ToArgb();
                        marker.P0.Set(group.Last().ElementEnd);
                        PluginHelper.AddNewShape(mTool.ModifyCommands, marker);
                    }
                }
            }
        }
    }
}
