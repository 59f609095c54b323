/*
 * Imports a jww file as a page. PreProcess shows an options dialog and saves the choices in the
 * host's module settings. ImportFile then runs a JwwReader inside the host's page import; the
 * reader loads those same settings, and the host normalizes sheets and layers afterwards.
 * Initialize must be called first to set the host.
 */
using PreCad;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Setting;
using System.Windows;
using System.Xaml;

namespace ExchangeJww
{
    public class ImportJww : IImportPlugin
    {
        IImportPluginHost mHost = null!;

        public string Name => GetType().Name;
        public string DisplayName => "Import jww file";
        public string Description => Properties.Resources.Description;

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("jww file", new[] { "jww" });
        }

        public void Initialize(IImportPluginHost host)
        {
            this.mHost = host;
        }

        public void ImportFile(string path)
        {
            mHost.ImportPage(null, page =>
            {
                var reader = new JwwReader(mHost);
                reader.Read(path);
                // Normalizing runs only after the whole file has been read, so it covers every
                // sheet and layer the reader created.
                mHost.NormalizeSheets(SheetsNormalizeMode.Unification);
                mHost.NormalizeLayers(LayersNormalizeMode.AddSuffixNumber);
                return true;
            });
        }

        public bool PreProcess(string path)
        {
            var dlg = new ImportJwwDialog();
            var jwwOpt = new JwwReadOptions();
            var ms = mHost.GetModuleSetting();
            jwwOpt.Read(ms);
            dlg.LayerNameMatching = jwwOpt.LayerNameMatching;
            dlg.ExpandLayerGroup = jwwOpt.ExpandLayerGroup;
            // On cancel, the saved options are left unchanged and false is returned.
            if (!mHost.OpenDialog(dlg)) return false;
            jwwOpt.LayerNameMatching = dlg.LayerNameMatching;
            jwwOpt.ExpandLayerGroup = dlg.ExpandLayerGroup;
            jwwOpt.Write(ms);
            return true;
        }

        public void PostProcess(string path, bool isCompleted)
        {
        }
    }
}
