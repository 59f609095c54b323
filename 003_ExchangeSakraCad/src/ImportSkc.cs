/*
 * Brings an .skc file into the PreCad host. After Initialize stores the host, ImportFile has
 * SkcReader load the file into it. It then normalizes the host's sheets and layers.
 */
using PreCad;
using PreCad.Plugin;
using PreCad.Document;

using SakraCadHelper;

namespace ExchangeSakraCad
{
    public class ImportSkc : IImportPlugin
    {
        private IImportPluginHost? mHost;

        public string Name
        {
            get { return this.GetType().Name; }
        }

        public string DisplayName
        {
            get { return "Import Skc file"; }
        }

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("SakraCad file", new string[] { "skc" });
        }

        public void Initialize(IImportPluginHost host)
        {
            this.mHost = host;
        }

        public void ImportFile(string path)
        {
            // Initialize must have run first, because mHost is passed in unchecked.
            SkcReader reader = new SkcReader(mHost!);
            reader.Read(path);

            // Normalization runs only after Read, so it covers the sheets and layers the reader
            // just added.
            mHost!.NormalizeSheets(SheetsNormalizeMode.AddSuffixNumber);
            // Layers that share a name are merged into one.
            mHost!.NormalizeLayers(LayersNormalizeMode.Unification);
        }

        public bool PreProcess(string path)
        {
            // Returns true for every path, so the import always proceeds.
            return true;
        }

        public void PostProcess(string path, bool isCompleted)
        {
        }


    }
}
