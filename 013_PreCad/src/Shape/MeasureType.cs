/*
 * What a measurement quantifies: length, area or angle, valued 0 to 2.
 */
namespace PreCad.Shape;

public enum MeasureType
{
    Length = 0,
    Area = 1,
    Angle = 2,
}
