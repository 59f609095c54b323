namespace PreCad.Plugin
{
    /// <summary>
    /// Host handed to an IEditCopyPlugin; the copy plug-ins need only the common copy/paste
    /// services.
    /// </summary>
    public interface IEditCopyPluginHost : IEditCopyPastePluginHost
    {
    }
}
