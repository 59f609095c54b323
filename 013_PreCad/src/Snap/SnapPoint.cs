using CadMath2D;

namespace PreCad.Snap;

/// <summary>
/// A point a shape offers for snapping and the kind of snap it stands for (Vertex, Center, Mid
/// ...). The point is copied, so later edits of the shape do not move it.
/// </summary>
public class SnapPoint
{
    public CadPoint Point { get; protected set; }

    public SnapFlag Flag { get; protected set; }

    public SnapPoint(CadPoint p, SnapFlag flag)
    {
        Point = p.Copy();
        Flag = flag;
    }
}
