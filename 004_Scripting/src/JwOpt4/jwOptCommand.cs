/*
 * Holds one tokenized parameter line together with its source line number, so errors can name that
 * line. A missing code is an error, while a missing value reads as 0.0.
 */
using CadMath2D;
using System;
using System.Collections.Generic;

namespace Scripting.JwOpt4;

internal class JwOptCommand
{
    public readonly IReadOnlyList<string> ParamList;

    public readonly int LineCount;

    public JwOptCommand(IReadOnlyList<string> paramList, int lineCount)
    {
        ParamList = paramList;
        LineCount = lineCount;
    }

    /// <summary>
    /// A missing or non-integer token throws, with the line number in the message.
    /// </summary>
    public int GetCode(int pos)
    {
        if (pos >= ParamList.Count)
        {
            throw new Exception($"parameter index error.'{pos}'[{LineCount}]");
        }

        if (!int.TryParse(ParamList[pos], out int result))
        {
            throw new Exception($"parameter error.'{ParamList[pos]}'[{LineCount}]");
        }

        return result;
    }

    /// <summary>
    /// A missing position gives 0.0, but a token that is present and not a number throws.
    /// </summary>
    public double GetValue(int pos)
    {
        if (pos >= ParamList.Count)
        {
            return 0.0;
        }

        if (!double.TryParse(ParamList[pos], out double result))
        {
            throw new Exception($"parameter error.'{ParamList[pos]}'[{LineCount}]");
        }

        return result;
    }

    public CadPoint GetPoint(int pos)
    {
        return new CadPoint(GetValue(pos), GetValue(pos + 1));
    }

    /// <summary>
    /// Empty lines and lines not starting with a number count as comments.
    /// </summary>
    public bool IsCommentOrNull()
    {
        if (ParamList.Count == 0)
        {
            return true;
        }

        double result;
        return !double.TryParse(ParamList[0], out result);
    }
}
