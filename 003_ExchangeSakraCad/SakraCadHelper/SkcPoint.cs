namespace SakraCadHelper;

/// <summary>
/// A point in SakraCad coordinates: millimetres from the lower left corner of the paper, Y up.
/// </summary>
public class SkcPoint
{
    public SkcPoint()
    {
    }

    public SkcPoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; set; }
    public double Y { get; set; }
}
