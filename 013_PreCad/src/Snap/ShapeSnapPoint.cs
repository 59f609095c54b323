using System.Collections.Generic;
using CadMath2D;
using PreCad.Shape;

namespace PreCad.Snap;

/// <summary>
/// The result of a snap search: the point the cursor goes to, the snap kinds that produced it
/// (SnapFlag.None when nothing snapped and the point is the cursor itself) and the shape it lies
/// on, if any. The shape is what the "from" snaps (OrthoFrom, TangentFrom) start from when this
/// point becomes the anchor.
/// </summary>
public class ShapeSnapPoint : SnapPoint
{
    /// <summary>
    /// The shape the point was found on; null for grid and angle snaps and for no snap.
    /// </summary>
    public CadShape? Shape { get; }

    /// <summary>
    /// No snap, at the origin.
    /// </summary>
    public ShapeSnapPoint() : base(new CadPoint(), SnapFlag.None)
    {
    }

    public ShapeSnapPoint(CadPoint p, SnapFlag flag, CadShape? shape = null) : base(p, flag)
    {
        Shape = shape;
    }

    /// <summary>
    /// A copy with its own point; the shape is shared.
    /// </summary>
    public ShapeSnapPoint Copy()
    {
        return new ShapeSnapPoint(Point, Flag, Shape);
    }

    /// <summary>
    /// Text shown beside the cursor: the names of the snap kinds, e.g. "Vertex" or "Cross,
    /// Ortho"; empty when nothing snapped.
    /// </summary>
    public string GetLabel()
    {
        var names = new List<string>();
        foreach (SnapFlag f in System.Enum.GetValues(typeof(SnapFlag)))
        {
            if (f == SnapFlag.None || !Flag.HasFlag(f))
            {
                continue;
            }
            names.Add(f == SnapFlag.Angle ? Properties.Resources.SnapName_Angle : f.ToString());
        }
        return string.Join(", ", names);
    }
}
