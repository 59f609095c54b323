/*
 * Reads a Shift-JIS text file line by line and counts physical lines so that errors can cite them.
 */
using System;
using System.IO;
using System.Text;

namespace Scripting.JwOpt4;

internal class JwOptReader : IDisposable
{
    private StreamReader mReader;

    public int LineCount { get; private set; }

    public JwOptReader(string path)
    {
        mReader = new StreamReader(path, Encoding.GetEncoding("SHIFT_JIS"));
        LineCount = 0;
    }

    public void Close()
    {
        mReader.Close();
    }

    public void Dispose()
    {
        mReader.Dispose();
    }

    public string? Read(bool skipComment = true)
    {
        // With skipComment false the raw line is returned untrimmed, even when it is blank or
        // starts with '#'.
        if (!skipComment)
        {
            string text = mReader.ReadLine();
            if (text == null)
            {
                return null;
            }

            LineCount++;
            return text;
        }

        return Skip();
    }

    /// <summary>
    /// Returns the next trimmed line that is neither blank nor starts with '#', or null at end of
    /// file. Skipped lines still advance LineCount, so it holds the number of the returned line.
    /// </summary>
    private string? Skip()
    {
        string text = null;
        do
        {
            text = mReader.ReadLine();
            if (text == null)
            {
                break;
            }

            LineCount++;
            text = text.Trim();
        }
        while (string.IsNullOrWhiteSpace(text) || text[0] == '#');
        return text;
    }
}
