namespace PreCad.Plugin
{
    /// <summary>
    /// Host handed to an IImportPartsPlugin; parts are built without touching the document, so
    /// only the common plug-in services are offered.
    /// </summary>
    public interface IImportPartsPluginHost : IPluginHost
    {
    }
}
