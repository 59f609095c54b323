/*
 * Groups tools into categories, from NONE at 0 to UNCATEGORIZED at 8.
 */
namespace PreCad.Tool;

public enum ToolCategory
{
    NONE = 0,
    LINE = 1,
    CIRCLE = 2,
    TEXT = 3,
    DIMENSION = 4,
    TRANSFORM = 5,
    COPY = 6,
    MEASURE = 7,
    UNCATEGORIZED = 8,
}
