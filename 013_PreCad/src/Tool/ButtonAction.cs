namespace PreCad.Tool;

/// <summary>
/// Mouse button stage passed to tools; Cancel aborts the current operation.
/// </summary>
public enum ButtonAction
{
    None,
    Down,
    Move,
    Up,
    DoubleClick,
    Cancel
}
