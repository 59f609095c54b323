using System.Text;

namespace LilliCadHelper;

/// <summary>
/// Paper settings from the PAPER entry of an lcd file. Width and height are in millimetres as the
/// stock size gives them (long side first); IsPaperHorizontal tells how the paper is turned.
/// </summary>
public class LcdHeader
{
    public double PaperWidth { get; set; } = 420.0;
    public double PaperHeight { get; set; } = 297.0;
    /// <summary>
    /// Paper millimetres per drawing unit, e.g. 0.01 for 1:100.
    /// </summary>
    public double PaperScale { get; set; } = 1.0;
    public bool IsPaperHorizontal { get; set; } = true;
    /// <summary>
    /// Where the drawing origin sits on the paper: 0..8 row by row from the top left (0 top left,
    /// 4 centre, 8 bottom right).
    /// </summary>
    public int PaperOriginFlag { get; set; } = 4;
}

public class LcdLayer
{
    public string Name { get; set; } = "";
    public List<LcdShape> Shapes { get; } = new();
}

/// <summary>
/// One drawing entry as it stands in the file: its name line and the lines that follow it, up to
/// the next entry (a GROUP keeps its members). ExchangeLilliCad.LcdReaderBase parses it.
/// </summary>
public class LcdShape
{
    public LcdShape(IReadOnlyList<string> lines)
    {
        Lines = lines;
    }

    public IReadOnlyList<string> Lines { get; }

    /// <summary>
    /// The entry name, e.g. LINE or GROUP.
    /// </summary>
    public string Name => Lines[0];

    /// <summary>
    /// A reader over the entry's lines, starting at the name line.
    /// </summary>
    public StreamReader OpenReader()
    {
        var text = string.Join("\n", Lines) + "\n";
        return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), Encoding.UTF8);
    }
}

/// <summary>
/// Reads the structure of a LilliCad text drawing (lcd): the paper header, the layers and the
/// entries of each layer. A first line starting with '#' is a comment; then
/// <code>
/// PAPER
/// width height scale horizontal(0/1) origin(0..8)
/// LAYER
/// layer name
/// (entries: a name line such as LINE or CIRCLE, then its data lines)
/// LAYER
/// ...
/// </code>
/// The entries are kept as text; LcdToPreCadConverter turns them into shapes once the paper
/// origin and scale are known. The file is Shift-JIS (or UTF-8 with a byte order mark): the caller
/// registers the code-page encodings first.
/// </summary>
public class LcdReader
{
    const string PaperEntry = "PAPER";
    const string LayerEntry = "LAYER";
    const string GroupEntry = "GROUP";

    /// <summary>
    /// The names that start a drawing entry (the names LcdReaderBase parses).
    /// </summary>
    static readonly HashSet<string> EntryNames = new()
    {
        "LINE", "POLYGON", "SPLINE", "SPLINELOOP", "TEXT", "RECT", "CIRCLE", "ELLIPSE", "ARC",
        "MARK", "SIZE", "RADIUS", "DIAMETER", "ANGLE", "LABEL", "BALLOON", GroupEntry, "BITMAP",
    };

    private string[] mLines = Array.Empty<string>();
    private int mPos;

    public LcdHeader Header { get; private set; } = new();
    public List<LcdLayer> Layers { get; } = new();

    public void Read(string path)
    {
        mLines = File.ReadAllLines(path, Encoding.GetEncoding("shift_jis"));
        mPos = 0;
        Header = new LcdHeader();
        Layers.Clear();

        if (mLines.Length > 0 && mLines[0].StartsWith('#'))
        {
            mPos++;
        }
        if (NextDataLine() != PaperEntry)
        {
            throw new FileFormatException("Not a LilliCad file: PAPER is missing");
        }
        var t = SplitTokens(NextDataLine());
        if (t.Length < 5)
        {
            throw new FileFormatException("PAPER needs width, height, scale, orientation and origin");
        }
        Header.PaperWidth = double.Parse(t[0]);
        Header.PaperHeight = double.Parse(t[1]);
        Header.PaperScale = double.Parse(t[2]);
        Header.IsPaperHorizontal = int.Parse(t[3]) != 0;
        Header.PaperOriginFlag = int.Parse(t[4]);

        LcdLayer? layer = null;
        while (mPos < mLines.Length)
        {
            var line = mLines[mPos];
            if (line == LayerEntry)
            {
                mPos++;
                layer = new LcdLayer() { Name = mPos < mLines.Length ? mLines[mPos++].Trim() : "" };
                Layers.Add(layer);
            }
            else if (EntryNames.Contains(line))
            {
                // Entries stand only inside a layer.
                if (layer == null)
                {
                    throw new FileFormatException($"{line} before the first LAYER (line {mPos + 1})");
                }
                int start = mPos;
                SkipEntry();
                layer.Shapes.Add(new LcdShape(mLines[start..mPos]));
            }
            else if (string.IsNullOrWhiteSpace(line))
            {
                mPos++;
            }
            else
            {
                throw new FileFormatException($"Unknown entry \"{line}\" (line {mPos + 1})");
            }
        }
    }

    /// <summary>
    /// Moves past the entry whose name line is at mPos: its data lines run up to the next name
    /// line, and a GROUP also takes as many entries as its first data line counts.
    /// </summary>
    private void SkipEntry()
    {
        var name = mLines[mPos++];
        int members = 0;
        if (name == GroupEntry)
        {
            var t = SplitTokens(NextDataLine());
            members = t.Length > 0 ? int.Parse(t[0]) : 0;
        }
        while (mPos < mLines.Length && !EntryNames.Contains(mLines[mPos]) && mLines[mPos] != LayerEntry)
        {
            mPos++;
        }
        for (int i = 0; i < members && mPos < mLines.Length && EntryNames.Contains(mLines[mPos]); i++)
        {
            SkipEntry();
        }
    }

    /// <summary>
    /// The next line that is not blank, trimmed; the end of the file is a format error.
    /// </summary>
    private string NextDataLine()
    {
        while (mPos < mLines.Length)
        {
            var line = mLines[mPos++].Trim();
            if (line.Length > 0)
            {
                return line;
            }
        }
        throw new FileFormatException("Unexpectedly reached the end of the file");
    }

    private static string[] SplitTokens(string line)
    {
        return line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
    }
}
