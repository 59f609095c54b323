namespace PreCad.Plugin
{
    /// <summary>
    /// Host handed to an IEditPastePlugin; the paste plug-ins need only the common copy/paste
    /// services.
    /// </summary>
    public interface IEditPastePluginHost : IEditCopyPastePluginHost
    {
    }
}
