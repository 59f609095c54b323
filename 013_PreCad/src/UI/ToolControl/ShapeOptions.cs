using PreCad.ViewModel;

namespace PreCad.UI.ToolControl
{
    /// <summary>
    /// A set of option items shared by several tools. DrawController.AddShapeOptions calls
    /// InitOptions, which adds the items the subclass was built to show.
    /// </summary>
    public abstract class ShapeOptions
    {
        internal abstract void InitOptions(DrawController dc);
    }
}
