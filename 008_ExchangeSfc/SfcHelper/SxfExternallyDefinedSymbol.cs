namespace SfcHelper;

/// <summary>
/// The externally defined symbols that fill_area_style_tiles_feature repeats as its tile, as line
/// segments in a 1 x 1 mm cell whose origin is the tile's placement point.
/// </summary>
public static class SxfExternallyDefinedSymbol
{
    /// <summary>
    /// Segments as x0, y0, x1, y1 in the unit cell.
    /// </summary>
    private static readonly Dictionary<string, double[]> Symbols = new(StringComparer.OrdinalIgnoreCase)
    {
        // A horizontal stroke.
        ["dash"] = [0, 0, 0.5, 0],
        // A plus.
        ["cross"] = [0.25, 0.5, 0.75, 0.5, 0.5, 0.25, 0.5, 0.75],
        // A diagonal cross.
        ["x"] = [0.25, 0.25, 0.75, 0.75, 0.25, 0.75, 0.75, 0.25],
        // The outline of a square.
        ["square"] = [0.25, 0.25, 0.75, 0.25, 0.75, 0.25, 0.75, 0.75, 0.75, 0.75, 0.25, 0.75, 0.25, 0.75, 0.25, 0.25],
        // Two courses of bricks: the bed joints and the staggered head joints.
        ["brick"] = [0, 0, 1, 0, 0, 0.5, 1, 0.5, 0, 0, 0, 0.5, 0.5, 0.5, 0.5, 1],
    };

    /// <summary>
    /// The segments of the symbol called name, scaled by ratioX and ratioY and then turned by
    /// angleDeg (degrees, counter-clockwise) about the cell origin: flat x0, y0, x1, y1 quadruples.
    /// Empty for a name that is not defined.
    /// </summary>
    public static double[] GetExternallyDefinedSymbol(string name, double ratioX, double ratioY, double angleDeg)
    {
        if (!Symbols.TryGetValue(name.Trim(), out var segments))
        {
            return [];
        }
        double rad = angleDeg * Math.PI / 180;
        double cos = Math.Cos(rad);
        double sin = Math.Sin(rad);
        var result = new double[segments.Length];
        for (int i = 0; i < segments.Length; i += 2)
        {
            double x = segments[i] * ratioX;
            double y = segments[i + 1] * ratioY;
            result[i] = x * cos - y * sin;
            result[i + 1] = x * sin + y * cos;
        }
        return result;
    }
}
