/*
 * Static helpers for option scripts: token splitting, a check for edits already queued on a shape,
 * and mapping of text anchor codes.
 */
using PreCad.Document;
using PreCad.Tool;
using PreCad.Shape;
using PreCad.Utility;
using CadMath2D;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Scripting.JwOpt4;

internal static class JwOptHelper
{
    /// <summary>
    /// Only numbers, identifiers and a token running from a quote to the end of the line survive;
    /// other characters such as commas or '=' are dropped. For example, x1=-2.5,3 "a b gives x1,
    /// -2.5, 3 and "a b.
    /// </summary>
    public static List<string> Split(string s)
    {
        MatchCollection matchCollection = Regex.Matches(s, "[+-]?[.]?[0-9.]+|[A-Z_a-z][A-Z_a-z0-9]*|\".*");
        List<string> list = new List<string>();
        for (int i = 0; i < matchCollection.Count; i++)
        {
            list.Add(matchCollection[i].Value);
        }

        return list;
    }

    /// <summary>
    /// True when some queued ModifyShapeCommand already targets s, compared with ==.
    /// </summary>
    public static bool IsContains(IList<ModifyCommand> modifyCommands, ShapePosition s)
    {
        foreach (ModifyCommand modifyCommand in modifyCommands)
        {
            if (modifyCommand is ModifyShapeCommand modifyShapeCommand && modifyShapeCommand.Target == s)
            {
                return true;
            }
        }

        return false;
    }

    public static ShapeBasis GetTextBasis(int code)
    {
        // The hundreds digit picks the anchor, e.g. code 512 gives Center; 0 and 9 fall to
        // BottomRight.
        return ((code / 100) % 10) switch
        {
            1 => ShapeBasis.TopLeft,
            2 => ShapeBasis.TopCenter,
            3 => ShapeBasis.TopRight,
            4 => ShapeBasis.CenterLeft,
            5 => ShapeBasis.Center,
            6 => ShapeBasis.CenterRight,
            7 => ShapeBasis.BottomLeft,
            8 => ShapeBasis.BottomCenter,
            _ => ShapeBasis.BottomRight, 
        };
    }
}
