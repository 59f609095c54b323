using System.Globalization;
using System.Text;
using SakraCadHelper.Shape;

namespace SakraCadHelper;

/// <summary>
/// Paper of the drawing in millimetres. With Horz 0 the paper stands upright and Width/Height are
/// given the other way round.
/// </summary>
public class SkcPaperInfo
{
    public double Width { get; set; } = 420.0;
    public double Height { get; set; } = 297.0;
    public int Horz { get; set; } = 1;
}

/// <summary>
/// A sheet's scale as paper length to real length, e.g. 1 : 100.
/// </summary>
public class SkcPaperScale
{
    public SkcPaperScale()
    {
    }

    public SkcPaperScale(double paper, double real)
    {
        Paper = paper;
        Real = real;
    }

    public double Paper { get; set; } = 1.0;
    public double Real { get; set; } = 1.0;

    /// <summary>
    /// Paper millimetres per real millimetre, e.g. 0.01 for 1 : 100.
    /// </summary>
    public double GetScale() => Paper / Real;

    /// <summary>
    /// The ratio for a scale: 1 : n below 1, n : 1 from 1 up.
    /// </summary>
    public static SkcPaperScale FromScale(double scale)
    {
        return scale >= 1.0 ? new SkcPaperScale(scale, 1.0) : new SkcPaperScale(1.0, 1.0 / scale);
    }
}

[Flags]
public enum SkcLayerFlags
{
    Visible = 0x01,
    Printable = 0x02,
}

[Flags]
public enum SkcSheetFlags
{
    Visible = 0x01,
    Printable = 0x02,
}

public class SkcLayer
{
    public string Name { get; set; } = "";
    public SkcLayerFlags Flag { get; set; } = SkcLayerFlags.Visible | SkcLayerFlags.Printable;
}

public class SkcSheet
{
    public string Name { get; set; } = "";
    public SkcSheetFlags Flag { get; set; } = SkcSheetFlags.Visible | SkcSheetFlags.Printable;
    public SkcPaperScale PaperScale { get; set; } = new();
    /// <summary>
    /// The shapes of the sheet by the name of their layer.
    /// </summary>
    public Dictionary<string, List<SkcShape>> LayerShapes { get; } = new();
}

/// <summary>
/// A page: its layers, and its sheets, which hold the shapes.
/// </summary>
public class SkcPage
{
    public string Name { get; set; } = "";
    public List<SkcLayer> Layers { get; } = new();
    public List<SkcSheet> Sheets { get; } = new();
}

/// <summary>
/// A SakraCad drawing (.skc). The file is text (Shift-JIS, or UTF-8 with a byte order mark):
/// <code>
/// SakraCad 1
/// PAPER
/// width height horz
/// PAGE
/// (name string)
/// LAYER
/// flag
/// (name string)
/// SHEET
/// flag paper real
/// (name string)
/// SHAPES
/// (layer name string)
/// count
/// (count shape entries)
/// </code>
/// LAYER and SHEET belong to the PAGE above them, SHAPES to the SHEET above it; a page may hold
/// several of each. The shape entries are described by the shape classes (SkcShape).
/// </summary>
public class SkcDocument
{
    const string Magic = "SakraCad";
    const int Version = 1;

    static SkcDocument()
    {
        // Shift-JIS needs the code-page encodings, which .NET does not register by itself.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    private static Encoding FileEncoding => Encoding.GetEncoding("shift_jis");

    public SkcPaperInfo PaperInfo { get; private set; } = new();
    public List<SkcPage> Pages { get; } = new();

    /// <summary>
    /// Reads the file into this document (what it held before is dropped). A file that is not a
    /// SakraCad drawing or is damaged throws InvalidDataException.
    /// </summary>
    public void Read(string path)
    {
        var r = new SkcFileReader(File.ReadAllLines(path, FileEncoding));
        PaperInfo = new SkcPaperInfo();
        Pages.Clear();

        var magic = r.IsEnd ? "" : r.ReadLine();
        if (!magic.StartsWith(Magic, StringComparison.Ordinal))
        {
            throw new InvalidDataException("Not a SakraCad file");
        }

        SkcPage? page = null;
        SkcSheet? sheet = null;
        while (!r.IsEnd)
        {
            var keyword = r.ReadLine();
            switch (keyword)
            {
                case "PAPER":
                    {
                        var t = r.ReadTokens();
                        PaperInfo.Width = t.Double();
                        PaperInfo.Height = t.Double();
                        PaperInfo.Horz = t.Int();
                        break;
                    }
                case "PAGE":
                    page = new SkcPage() { Name = r.ReadString() };
                    sheet = null;
                    Pages.Add(page);
                    break;
                case "LAYER":
                    {
                        if (page == null) throw r.Error("LAYER outside a PAGE");
                        var flag = (SkcLayerFlags)r.ReadTokens().Int();
                        page.Layers.Add(new SkcLayer() { Flag = flag, Name = r.ReadString() });
                        break;
                    }
                case "SHEET":
                    {
                        if (page == null) throw r.Error("SHEET outside a PAGE");
                        var t = r.ReadTokens();
                        sheet = new SkcSheet()
                        {
                            Flag = (SkcSheetFlags)t.Int(),
                            PaperScale = new SkcPaperScale(t.Double(), t.Double()),
                        };
                        if (sheet.PaperScale.Paper <= 0 || sheet.PaperScale.Real <= 0) throw r.Error("Bad sheet scale");
                        sheet.Name = r.ReadString();
                        page.Sheets.Add(sheet);
                        break;
                    }
                case "SHAPES":
                    {
                        if (sheet == null) throw r.Error("SHAPES outside a SHEET");
                        var layerName = r.ReadString();
                        int n = r.ReadTokens().Int();
                        if (!sheet.LayerShapes.TryGetValue(layerName, out var shapes))
                        {
                            shapes = new List<SkcShape>();
                            sheet.LayerShapes.Add(layerName, shapes);
                        }
                        for (int i = 0; i < n; i++)
                        {
                            shapes.Add(SkcShape.Read(r));
                        }
                        break;
                    }
                default:
                    throw r.Error($"Unknown entry \"{keyword}\"");
            }
        }
    }

    /// <summary>
    /// Writes the document as an .skc file.
    /// </summary>
    public void Write(string path)
    {
        using var sw = new StreamWriter(path, false, FileEncoding);
        var w = new SkcFileWriter(sw);
        w.WriteLine($"{Magic} {Version.ToString(CultureInfo.InvariantCulture)}");
        w.WriteLine("PAPER");
        w.Add(PaperInfo.Width).Add(PaperInfo.Height).Add(PaperInfo.Horz).EndLine();
        foreach (var page in Pages)
        {
            w.WriteLine("PAGE");
            w.WriteString(page.Name);
            foreach (var layer in page.Layers)
            {
                w.WriteLine("LAYER");
                w.Add((int)layer.Flag).EndLine();
                w.WriteString(layer.Name);
            }
            foreach (var sheet in page.Sheets)
            {
                w.WriteLine("SHEET");
                w.Add((int)sheet.Flag).Add(sheet.PaperScale.Paper).Add(sheet.PaperScale.Real).EndLine();
                w.WriteString(sheet.Name);
                foreach (var kv in sheet.LayerShapes)
                {
                    w.WriteLine("SHAPES");
                    w.WriteString(kv.Key);
                    w.Add(kv.Value.Count).EndLine();
                    foreach (var shape in kv.Value)
                    {
                        shape.Write(w);
                    }
                }
            }
        }
    }
}
