using System;

namespace PreCad.Tool
{
    /// <summary>
    /// Filter a tool puts on the shapes the user may select (IToolPluginHost.SelectType).
    /// The kind bits restrict the shape types; with no kind bit every type passes and only the
    /// tool's IsShapeSelectable decides. The behaviour bits change how the pick works.
    /// </summary>
    [Flags]
    public enum SelectType
    {
        None = 0,

        // 図形の種類
        Line = 1 << 0,
        Polyline = 1 << 1,
        Circle = 1 << 2,
        Arc = 1 << 3,
        Bezier = 1 << 4,
        Text = 1 << 5,
        Group = 1 << 6,
        /// <summary>Dimensions, leaders and balloons.</summary>
        Note = 1 << 7,
        /// <summary>Filled outlines (path shapes).</summary>
        Hatching = 1 << 8,
        /// <summary>Markers and images.</summary>
        IntElement = 1 << 9,
        /// <summary>Every kind.</summary>
        Shape = Line | Polyline | Circle | Arc | Bezier | Text | Group | Note | Hatching | IntElement,
        ShapeMask = Shape,
        All = Shape,

        // 選択の振る舞い
        /// <summary>With kind bits set, construction shapes pass only with this bit.</summary>
        Constructing = 1 << 12,
        /// <summary>Only shapes on the current layer.</summary>
        CurrentLayer = 1 << 13,
        /// <summary>A dragged box offers every shape it touches; the tool's IsShapeSelectable decides.</summary>
        ShapesInRect = 1 << 14,
        Entire = 1 << 15,
        Enclosed = 1 << 16,
        /// <summary>The select tool's selection is taken over when the tool is activated.</summary>
        Preselect = 1 << 17,
        OnPoint = 1 << 18,
        LeftButton = 1 << 19,
        Register = 1 << 20,
        Hit = 1 << 21,
        Edge = 1 << 22,
        Border = 1 << 23,
        Body = 1 << 24,
        BaselineCopyTool = 1 << 25,
    }
}
