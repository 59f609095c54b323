using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PreCad.Tool
{
    /// <summary>
    /// Helpers for plugin tools, working through the tool host the way the built-in tools work
    /// through DrawTool.
    /// </summary>
    public static class ToolHelper
    {
        /// <summary>
        /// The shape the tool is making, as DrawTool.GetNewShape: with isNew a new T is started
        /// (init runs once on it), otherwise the shape in progress is returned, or null when there
        /// is none of that type.
        /// </summary>
        public static T? GetNewShape<T>(IToolPluginHost tool, bool isNew = false, Action<T>? init = null) where T : CadShape, new()
        {
            return tool.GetNewShape<T>(isNew, init);
        }

        /// <summary>
        /// Adds one transformed copy of a selected shape. As a copy it goes on the layer of its
        /// source. Without copying, the first result for a source replaces the source in place and
        /// any further results for the same source are added beside it.
        /// </summary>
        public static void AddForCopyTool(IToolPluginHost tool, CadShape shape, ShapePosition src, bool isCopy)
        {
            if (!isCopy && !tool.ModifyCommands.OfType<ModifyShapeCommand>().Any(x => x.Target.Equals(src)))
            {
                tool.ModifyCommands.Add(new ModifyShapeCommand(src, shape));
                return;
            }
            tool.ModifyCommands.Add(new NewShapeCommand(shape, src.Layer));
        }

        /// <summary>
        /// Makes the last point horizontal or vertical from the one before it, whichever is nearer
        /// to p. The point is changed in place; fewer than two points are left alone.
        /// </summary>
        public static void GetOrthogonalLastPoint(IReadOnlyList<CadPoint> points, CadPoint p)
        {
            if (points.Count < 2)
            {
                return;
            }
            var prev = points[points.Count - 2];
            var last = points[points.Count - 1];
            var d = p - prev;
            if (Math.Abs(d.X) >= Math.Abs(d.Y))
            {
                last.Set(p.X, prev.Y);
            }
            else
            {
                last.Set(prev.X, p.Y);
            }
        }

        /// <summary>
        /// The two ends of the line through p along direction dir, cut at the paper edges moved
        /// inwards by margin (paper mm). Empty when the line misses that area.
        /// </summary>
        public static CadPoint[] GetPaperWideLinePoints(IToolPluginHost tool, CadPoint p, CadPoint dir, double margin)
        {
            var size = tool.PaperSize.GetSize();
            var paper = new CadRect(new CadPoint(-size.Width / 2, -size.Height / 2), size);
            paper.Inflate(-margin, -margin);
            // A margin of more than half the paper leaves no area at all.
            if (paper.Width() < 0 || paper.Height() < 0)
            {
                return Array.Empty<CadPoint>();
            }
            return ClipLine(paper, p, dir);
        }

        /// <summary>
        /// The two ends of the line through p along direction dir, cut at the edges of the visible
        /// view. Empty when the line is outside the view.
        /// </summary>
        public static CadPoint[] GetDisplayWideLinePoints(IToolPluginHost tool, CadPoint p, CadPoint dir)
        {
            return ClipLine(tool.DrawContext.ClientRect, p, dir);
        }

        /// <summary>
        /// Shows the support line through p along dir across the view, or hides it when the line
        /// is not in view.
        /// </summary>
        public static void SetDisplayWideSupportLine(IToolPluginHost tool, CadPoint p, CadPoint dir)
        {
            var pp = GetDisplayWideLinePoints(tool, p, dir);
            if (pp.Length == 2)
            {
                tool.SetSupportLine(pp[0], pp[1]);
            }
            else
            {
                tool.HideSupportLine();
            }
        }

        /// <summary>
        /// The line dragged in line-intersection selection: the tracking rectangle keeps the drag
        /// start as (Left, Bottom) and the drag end as (Right, Top).
        /// </summary>
        public static LineShape CreateIntersectionLine(IToolPluginHost tool)
        {
            var r = tool.GetTrackingRectangle();
            var line = new LineShape();
            line.P0.Set(r.Left, r.Bottom);
            line.P1.Set(r.Right, r.Top);
            return line;
        }

        /// <summary>
        /// True while the tool waits for its first point: the pointer only moves, with no button,
        /// and nothing is fixed yet, so there is nothing to preview.
        /// </summary>
        public static bool IsWaiting(IToolPluginHost tool, ButtonAction buttonAction)
        {
            return tool.ProcessCount == 0 && buttonAction == ButtonAction.None;
        }

        /// <summary>
        /// Cuts the infinite line p + t·dir to the rectangle (Liang-Barsky); the ends come in the
        /// order of dir. A zero direction or a line outside gives an empty array.
        /// </summary>
        private static CadPoint[] ClipLine(CadRect rect, CadPoint p, CadPoint dir)
        {
            var r = rect.Copy();
            r.Sort();
            if (dir.IsZero())
            {
                return Array.Empty<CadPoint>();
            }

            var t0 = double.NegativeInfinity;
            var t1 = double.PositiveInfinity;
            bool Clip(double d, double lo, double hi, double pos)
            {
                if (d == 0)
                {
                    return pos >= lo && pos <= hi;
                }
                var a = (lo - pos) / d;
                var b = (hi - pos) / d;
                if (a > b) (a, b) = (b, a);
                t0 = Math.Max(t0, a);
                t1 = Math.Min(t1, b);
                return t0 <= t1;
            }

            if (!Clip(dir.X, r.Left, r.Right, p.X) || !Clip(dir.Y, r.Bottom, r.Top, p.Y))
            {
                return Array.Empty<CadPoint>();
            }
            return new[] { p + dir * t0, p + dir * t1 };
        }
    }
}
