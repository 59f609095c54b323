/*
 * Exposes .skc export to the PreCad plugin host. The host hands over its interface through
 * Initialize, and ExportFile then builds a SkcWriter on that stored host to write the file at the
 * given path.
 */
using PreCad;
using PreCad.Plugin;
using PreCad.Document;

using SakraCadHelper;

namespace ExchangeSakraCad
{
    public class ExportSkc : IExportPlugin
    {
        private IExportPluginHost? mHost;

        public string Name
        {
            get { return this.GetType().Name; }
        }

        public string DisplayName
        {
            get { return "Export Skc file"; }
        }

        public void Initialize(IExportPluginHost host)
        {
            this.mHost = host;
        }

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("SakraCad file", new string[] { "skc" });
        }

        public void ExportFile(string path)
        {
            // Initialize must have run first; the null-forgiving operator only silences the
            // compiler, so mHost is not checked here.
            SkcWriter writer = new SkcWriter(mHost!);
            writer.Write(path);
        }

        public bool PreProcess(string path)
        {
            // Returns true for every path, so the export proceeds.
            return true;
        }

        public void PostProcess(string path, bool isCompleted)
        {
        }


    }
}
