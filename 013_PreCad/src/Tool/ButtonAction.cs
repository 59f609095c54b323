namespace PreCad.Tool;

/// <summary>
/// Mouse button stage passed to tools; Cancel aborts the current operation. RButtonUp is the
/// right button's release, for plug-ins that take it as a confirming click.
/// </summary>
public enum ButtonAction
{
    None,
    Down,
    Move,
    Up,
    DoubleClick,
    Cancel,
    RButtonUp
}
