/*
 * Import plugin for jwc files. The host calls Initialize to hand over its interface, PreProcess to
 * show the option dialog and save the choices, and ImportFile to read the file into a page through
 * JwcReader. The options travel only through module settings: PreProcess writes them and JwcReader
 * reads them back, so the dialog's choices reach the reader only when PreProcess has run first.
 */
using System.IO;
using System.Linq;
using System.Windows;
using PreCad.Document;
using PreCad.Plugin;

namespace ExchangeJwc
{
    public class ImportJWC : IImportPlugin
    {
        /// <summary>
        /// Set by Initialize; PreProcess and ImportFile dereference it, so Initialize must be
        /// called before either.
        /// </summary>
        private IImportPluginHost mHost;

        public string Name => GetType().Name;

        public string DisplayName => "Import jwc file";

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType( "jwc file", new[] { "jwc" } );
        }
        public void Initialize( IImportPluginHost host )
        {
            mHost = host;
        }
        public void ImportFile( string path )
        {
            // Reading runs inside the callback the host invokes for the new page, and returning
            // true reports success to the host.
            mHost.ImportPage( null, page =>
            {
                using var fs = File.OpenRead( path );
                var reader = new JwcReader( mHost );
                reader.Read( fs );
                fs.Close();
                // Normalisation runs after the reader has added, renamed, merged and removed
                // sheets and layers, so it sees only the final set.
                mHost.NormalizeSheets( SheetsNormalizeMode.AddSuffixNumber );
                mHost.NormalizeLayers( LayersNormalizeMode.AddSuffixNumber );
                return true;
            } );
        }
        public bool PreProcess( string path )
        {
            // The dialog is seeded from the saved settings, so it opens with the previous choices.
            var dlg = new ImportJwcDialog();
            var opt = new JwcReadOptions();
            var ms = mHost.GetModuleSetting();
            opt.Read( ms );
            dlg.LayerNameMatching = opt.LayerNameMatching;
            dlg.ExpandLayerGroup = opt.ExpandLayerGroup;

            // Cancelling returns false and leaves the stored settings untouched.
            if( !mHost.OpenDialog( dlg ) )
                return false;
            opt.LayerNameMatching = dlg.LayerNameMatching;
            opt.ExpandLayerGroup = dlg.ExpandLayerGroup;
            opt.Write( ms );

            return true;
        }
        public void PostProcess( string path, bool isCompleted ) { }
    }
}
