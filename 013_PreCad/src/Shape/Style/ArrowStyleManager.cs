/*
 * Lists ten selectable arrow styles, all at size 3, and the offered sizes. GetArrowStyle maps a
 * list index to a style, so GetArrowStyle(10) or GetArrowStyle(-1) both yield ArrowStyles[0].
 */
namespace PreCad.Shape.Style;

public class ArrowStyleManager
{
    /// <summary>
    /// readonly fixes only the array reference; elements can still be reassigned.
    /// </summary>
    public static readonly ArrowStyle[] ArrowStyles = 
    {
        new (ArrowType.None, 3),
        new (ArrowType.OpenArrow, 3),
        new (ArrowType.UnfilledArrow, 3),
        new (ArrowType.FilledArrow, 3),
        new (ArrowType.Circle, 3),
        new (ArrowType.FilledCircle, 3),
        new (ArrowType.Box, 3),
        new (ArrowType.FilledBox, 3),
        new(ArrowType.Slash, 3),
        new(ArrowType.Integral, 3),
    };
    public static readonly float[] ArrowSizes =
    {
        1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 15,
    };
    public static ArrowStyle GetArrowStyle(int i) {
        // Any index outside 0..Length-1 falls back to the first entry instead of throwing.
        if (i < 0 || i>=ArrowStyles.Length ) {
            return ArrowStyles [0];
        } else {
            return ArrowStyles[i];
        }
    }
}
