namespace HpglHelper;

/// <summary>
/// A point of the plot in millimetres, measured from the plotter origin (the lower left corner of
/// the paper), X to the right and Y upwards.
/// </summary>
public readonly struct HpglPoint
{
    public double X { get; }
    public double Y { get; }

    public HpglPoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public override string ToString() => $"({X}, {Y})";
}
