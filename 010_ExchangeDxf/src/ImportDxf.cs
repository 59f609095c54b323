using PreCad.Document;
using PreCad.Plugin;
using System.Globalization;
using System.Text;

namespace ExchangeDxf;
public class ImportDxf : IImportPlugin
{
    private IImportPluginHost mHost = null!;

    public string Name => GetType().Name;
    public string DisplayName => "Import DXF file";

    public void Initialize(IImportPluginHost host)
    {
        mHost = host;
    }

    public SupportFileType GetSupportFileType()
    {
        return new SupportFileType("DXF file", new[] { "dxf" });
    }

    public void ImportFile(string path)
    {
        // Files older than AutoCAD 2007 are read as Shift_JIS, which .NET leaves out by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        mHost.ImportPage(null, page =>
        {
            var reader = new DxfReader(mHost);

            // IsUtf8 reads through its reader, so the file is opened again for parsing in the
            // encoding it decided.
            bool isUtf8;
            using (var sr = new StreamReader(path, Encoding.GetEncoding(932)))
            {
                isUtf8 = reader.IsUtf8(sr);
            }

            // DXF numbers always use '.', whatever the user's culture.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                using var sr = new StreamReader(path, isUtf8 ? Encoding.UTF8 : Encoding.GetEncoding(932));
                // DXF coordinates are in drawing units: the sheet scale is chosen so the extents
                // fit the paper (the writer divides by the sheet scale in the same way).
                reader.Read(sr, true);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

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
