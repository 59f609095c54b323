/*
 * Import plugin entry point for SFC files. Inside the host's page callback, SfcReader builds the
 * sheets, layers and shapes from the file. Afterwards, sheet and layer names that clash are made
 * unique.
 */
using PreCad.Document;
using PreCad.Plugin;
using System.Text;

namespace ExchangeSfc;
public class ImportSfc : IImportPlugin
{
    private IImportPluginHost mHost = null!;

    public string Name => GetType().Name;
    public string DisplayName => "Import SXF(SFC) lcd file";

    public void Initialize(IImportPluginHost host)
    {
        mHost = host;
    }

    public SupportFileType GetSupportFileType()
    {
        return new SupportFileType("SXF(SFC) file", new[] { "sfc" });
    }

    public void ImportFile(string path)
    {
        // Makes code-page encodings available through Encoding.GetEncoding, which .NET Core does
        // not provide by default. It is registered before the reader runs.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        mHost.ImportPage(null, page =>
        {
            var reader = new SfcReader(mHost);
            reader.Read(path);

            // Gives sheets and layers that share a name ascending bracketed numbers once everything
            // is in place.
            mHost.NormalizeSheets(SheetsNormalizeMode.AddSuffixNumber);
            mHost.NormalizeLayers(LayersNormalizeMode.AddSuffixNumber);
            return true;
        });
    }

    public bool PreProcess(string path)
    {
        return true;
    }

    public void PostProcess(string path, bool isCompleted)
    {
    }
}
