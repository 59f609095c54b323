/*
 * Leader basis choices with fixed values: Above, Under, Over and Free.
 */
namespace PreCad.Shape.Style;

public enum LeaderBasis
{
    Above = 0,
    Under = 1,
    Over = 2,
    Free = 3,
}
