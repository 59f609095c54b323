/*
 * Tolerance display layouts for dimensions, each carrying a Description attribute.
 */
using System.ComponentModel;

namespace PreCad.Shape;

public enum DimensionToleranceType
{
    [Description("None")]
    None = 0,

    [Description("One line")]
    OneLine = 1,

    [Description("Two lines")]
    TwoLines = 2,
}
