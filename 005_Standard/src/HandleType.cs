namespace Standard
{
    /// <summary>
    /// What a stretch handle does when StretchTool drags (StretchHandle.Flag): MoveExtent handles lie
    /// inside the box and are moved to the cursor, MoveBase drives the offset of a shape that lies wholly
    /// inside the box, None is carried along with it, Fixed stays where it is.
    /// Not PreCad.Tool.HandleType, which is the drawn shape of a handle.
    /// </summary>
    internal enum HandleType
    {
        None,
        Fixed,
        MoveExtent,
        MoveBase,
    }
}
