using System.Globalization;
using System.Text;

namespace SakraCadHelper;

/// <summary>
/// The lines of an .skc file and a cursor over them. The format is line based: an entry starts
/// with its keyword alone on a line, numbers follow on data lines separated by spaces or tabs
/// (invariant culture; colours in hexadecimal), and a string is a line with its line count
/// followed by that many lines, each behind one marker character ('>') that is not part of the
/// text. Blank lines between data lines are ignored.
/// </summary>
internal class SkcFileReader
{
    private readonly string[] mLines;
    private int mPos;

    public SkcFileReader(string[] lines)
    {
        mLines = lines;
    }

    /// <summary>
    /// Line number (1-origin) of the line read last, for error messages.
    /// </summary>
    public int LineNumber => mPos;

    public bool IsEnd
    {
        get
        {
            SkipBlank();
            return mPos >= mLines.Length;
        }
    }

    private void SkipBlank()
    {
        while (mPos < mLines.Length && string.IsNullOrWhiteSpace(mLines[mPos]))
        {
            mPos++;
        }
    }

    /// <summary>
    /// The next line that is not blank, trimmed; the end of the file is a format error.
    /// </summary>
    public string ReadLine()
    {
        SkipBlank();
        if (mPos >= mLines.Length)
        {
            throw new InvalidDataException("Unexpectedly reached the end of the SakraCad file");
        }
        return mLines[mPos++].Trim();
    }

    /// <summary>
    /// The next non-blank line without moving past it; null at the end of the file.
    /// </summary>
    public string? PeekLine()
    {
        SkipBlank();
        return mPos < mLines.Length ? mLines[mPos].Trim() : null;
    }

    public SkcTokens ReadTokens()
    {
        var line = ReadLine();
        return new SkcTokens(line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries), this);
    }

    public string ReadString()
    {
        int n = ReadTokens().Int();
        var sb = new StringBuilder();
        for (int i = 0; i < n; i++)
        {
            if (mPos >= mLines.Length)
            {
                throw new InvalidDataException("Unexpectedly reached the end of the SakraCad file");
            }
            var line = mLines[mPos++];
            if (i > 0)
            {
                sb.Append('\n');
            }
            // The first character only marks the line.
            sb.Append(line.Length > 0 ? line[1..] : "");
        }
        return sb.ToString();
    }

    public InvalidDataException Error(string message)
    {
        return new InvalidDataException($"{message} (line {LineNumber})");
    }
}

/// <summary>
/// The values of one data line, read from left to right.
/// </summary>
internal class SkcTokens
{
    private readonly string[] mTokens;
    private readonly SkcFileReader mReader;
    private int mPos;

    public SkcTokens(string[] tokens, SkcFileReader reader)
    {
        mTokens = tokens;
        mReader = reader;
    }

    public bool HasMore => mPos < mTokens.Length;

    public string Next()
    {
        if (mPos >= mTokens.Length)
        {
            throw mReader.Error("Too few values");
        }
        return mTokens[mPos++];
    }

    /// <summary>
    /// Moves past the next value when it is the given one.
    /// </summary>
    public bool NextIs(string token)
    {
        if (mPos < mTokens.Length && mTokens[mPos] == token)
        {
            mPos++;
            return true;
        }
        return false;
    }

    public double Double()
    {
        var s = Next();
        if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
        {
            throw mReader.Error($"\"{s}\" is not a number");
        }
        return v;
    }

    public int Int()
    {
        var s = Next();
        if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
        {
            throw mReader.Error($"\"{s}\" is not an integer");
        }
        return v;
    }

    public bool Bool() => Int() != 0;

    public int Color()
    {
        var s = Next();
        if (!int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
        {
            throw mReader.Error($"\"{s}\" is not a colour");
        }
        return v;
    }

    public SkcPoint Point() => new SkcPoint(Double(), Double());
}

/// <summary>
/// Writes the line format that SkcFileReader reads.
/// </summary>
internal class SkcFileWriter
{
    private readonly TextWriter mWriter;
    private readonly List<string> mTokens = new();

    public SkcFileWriter(TextWriter writer)
    {
        mWriter = writer;
    }

    public void WriteLine(string line)
    {
        mWriter.WriteLine(line);
    }

    public SkcFileWriter Add(double v)
    {
        mTokens.Add(v.ToString("R", CultureInfo.InvariantCulture));
        return this;
    }

    public SkcFileWriter Add(int v)
    {
        mTokens.Add(v.ToString(CultureInfo.InvariantCulture));
        return this;
    }

    public SkcFileWriter Add(bool v) => Add(v ? 1 : 0);

    public SkcFileWriter Add(string token)
    {
        mTokens.Add(token);
        return this;
    }

    public SkcFileWriter AddColor(int c)
    {
        mTokens.Add(c.ToString("X8", CultureInfo.InvariantCulture));
        return this;
    }

    public SkcFileWriter Add(SkcPoint p) => Add(p.X).Add(p.Y);

    /// <summary>
    /// Writes the values added since the last EndLine as one data line.
    /// </summary>
    public void EndLine()
    {
        mWriter.WriteLine(string.Join(' ', mTokens));
        mTokens.Clear();
    }

    public void WriteString(string? s)
    {
        if (string.IsNullOrEmpty(s))
        {
            mWriter.WriteLine("0");
            return;
        }
        var lines = s.Replace("\r\n", "\n").Split('\n');
        mWriter.WriteLine(lines.Length.ToString(CultureInfo.InvariantCulture));
        foreach (var line in lines)
        {
            mWriter.WriteLine(">" + line);
        }
    }
}
