/*
 * Exports the current document to a jww file by passing the target path to a JwwWriter built on
 * the host. Initialize must run before ExportFile, because the host field starts as a null
 * placeholder.
 */
using CadMath2D;
using PreCad;
using PreCad.Document;
using PreCad.Plugin;

namespace ExchangeJww
{
    public class ExportJww : IExportPlugin
    {
        IExportPluginHost mHost = null!;

        public string Name => GetType().Name;
        public string DisplayName => "Export jww file";
        public string Description => Properties.Resources.Description;

        public void Initialize(IExportPluginHost host)
        {
            mHost = host;
        }

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("jww file", new[] { "jww" });
        }

        public void ExportFile(string path)
        {
            JwwWriter writer = new JwwWriter(mHost);
            writer.Write(path);
        }

        /// <summary>
        /// Always accepts the path, so export asks for no prior confirmation.
        /// </summary>
        public bool PreProcess(string path)
        {
            return true;
        }

        public void PostProcess(string path, bool isCompleted)
        {
        }

    }
}
