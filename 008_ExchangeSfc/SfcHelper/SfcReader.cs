/*
 * Reads an ISO 10303-21 text file, decoded with code page 932, into an SxfDocument. It first cuts
 * out the bodies of the SXF feature comments along with the line each starts on, then matches each
 * body as "#id = name(arguments)". ArgumentParser splits the argument text into strings and nested
 * lists, and FeatureArgs hands those out in file order as strings, numbers or counted lists; a
 * shortfall or bad value raises InvalidDataException with the line. Table features are appended to
 * the document's numbered maps. Geometric features wait in mPending until a sheet, symbol or
 * composite-curve definition takes them, and whatever is left at the end goes to the sheet.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SfcHelper;

/// <summary>
/// Reads an SXF feature comment file (.sfc) into an SxfDocument.
/// </summary>
/// <remarks>
/// The file is ISO 10303-21 text in Shift-JIS whose data section holds one feature per comment:
/// <code>
/// /*SXF
/// #120 = line_feature('1','2','1','3','10.000000','20.000000','110.000000','20.000000')
/// SXF*/
/// </code>
/// Every argument is a quoted value; lists are written in parentheses. A composite definition is
/// written after its members: the geometric features since the previous definition belong to the
/// next sfig_org_feature or composite_curve_org_feature, and those before the
/// drawing_sheet_feature (or left at the end of the file) are the sheet's own shapes.
/// </remarks>
public class SfcReader
{
    /// <summary>
    /// The Shift-JIS code page; its encoding needs the code-page provider, which the caller
    /// registers (Encoding.RegisterProvider(CodePagesEncodingProvider.Instance)).
    /// </summary>
    private const int ShiftJisCodePage = 932;

    /// <summary>
    /// Matches the closer's "SXF", any version digits and trailing whitespace at the very end of a
    /// body. For example, "#120 = line_feature(...)SXF3" loses its final "SXF3". Line breaks are
    /// removed before this runs, so the closer sits directly after the feature.
    /// </summary>
    private static readonly Regex CloserRegex = new(@"SXF\d*\s*$");
    /// <summary>
    /// Group 1 is the id digits and group 2 the feature name. Group 3 runs greedily to the last ")"
    /// before an optional semicolon, so nested lists stay inside it. For example, "#7 =
    /// width_feature('0.13')" gives 7, "width_feature" and "'0.13'".
    /// </summary>
    private static readonly Regex FeatureRegex = new(@"^\s*#(\d+)\s*=\s*([A-Za-z_][A-Za-z0-9_]*)\s*\((.*)\)\s*;?\s*$", RegexOptions.Singleline);

    /// <summary>
    /// The predefined colours by name (pre_defined_colour_feature).
    /// </summary>
    private static readonly Dictionary<string, (int r, int g, int b)> PredefinedColors = new(StringComparer.OrdinalIgnoreCase)
    {
        ["black"] = (0, 0, 0),
        ["red"] = (255, 0, 0),
        ["green"] = (0, 255, 0),
        ["blue"] = (0, 0, 255),
        ["yellow"] = (255, 255, 0),
        ["magenta"] = (255, 0, 255),
        ["cyan"] = (0, 255, 255),
        ["white"] = (255, 255, 255),
        ["deeppink"] = (192, 0, 128),
        ["brown"] = (192, 128, 64),
        ["orange"] = (255, 128, 0),
        ["lightgreen"] = (128, 192, 128),
        ["lightblue"] = (0, 128, 255),
        ["lavender"] = (128, 64, 255),
        ["lightgray"] = (192, 192, 192),
        ["darkgray"] = (128, 128, 128),
    };

    /// <summary>
    /// The predefined line types by name (pre_defined_font_feature): dash and gap lengths in mm.
    /// </summary>
    private static readonly Dictionary<string, double[]> PredefinedLineTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["continuous"] = [],
        ["dashed"] = [6, 1.5],
        ["dashed spaced"] = [6, 6],
        ["long dashed dotted"] = [12, 1.5, 0.25, 1.5],
        ["long dashed double-dotted"] = [12, 1.5, 0.25, 1.5, 0.25, 1.5],
        ["long dashed triplicate-dotted"] = [12, 1.5, 0.25, 1.5, 0.25, 1.5, 0.25, 1.5],
        ["dotted"] = [0.25, 1.5],
        ["chain"] = [12, 1.5, 3.5, 1.5],
        ["chain double dash"] = [12, 1.5, 3.5, 1.5, 3.5, 1.5],
        ["dashed dotted"] = [6, 1.5, 0.25, 1.5],
        ["double-dashed dotted"] = [6, 1.5, 6, 1.5, 0.25, 1.5],
        ["dashed double-dotted"] = [6, 1.5, 0.25, 1.5, 0.25, 1.5],
        ["double-dashed double-dotted"] = [6, 1.5, 6, 1.5, 0.25, 1.5, 0.25, 1.5],
        ["dashed triplicate-dotted"] = [6, 1.5, 0.25, 1.5, 0.25, 1.5, 0.25, 1.5],
        ["double-dashed triplicate-dotted"] = [6, 1.5, 6, 1.5, 0.25, 1.5, 0.25, 1.5, 0.25, 1.5],
    };

    /// <summary>
    /// The document every Read clears and refills; it is owned by the caller and kept for the
    /// reader's lifetime.
    /// </summary>
    private readonly SxfDocument mDoc;

    /// <summary>
    /// Geometric features read since the last composite definition: the members of the next one.
    /// </summary>
    private readonly List<SxfShape> mPending = new();

    /// <summary>
    /// One reader may be reused for several files, because Read resets both the document and the
    /// pending list.
    /// </summary>
    public SfcReader(SxfDocument doc)
    {
        mDoc = doc;
    }

    /// <summary>
    /// Replaces the document's contents with the file's. Throws InvalidDataException when the file
    /// is not an SFC file or a feature cannot be read.
    /// </summary>
    public void Read(string path)
    {
        // Without the code-page provider registered, Encoding.GetEncoding(932) throws before the
        // file is read.
        string text = File.ReadAllText(path, Encoding.GetEncoding(ShiftJisCodePage));
        // A leading BOM, spaces, tabs and line breaks are skipped before the ordinal header check.
        // The check runs before Clear, so a rejected file leaves the current document as it was.
        if (!text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith("ISO-10303-21", StringComparison.Ordinal))
        {
            throw new InvalidDataException($"{Path.GetFileName(path)} is not an SXF (SFC) file.");
        }

        mDoc.Clear();
        // Clearing the pending list matters after an earlier Read that threw part way, which can
        // leave unclaimed shapes behind.
        mPending.Clear();
        // The comments are produced lazily, so a malformed comment throws only when it is reached.
        // By then, the features before it are already in the document.
        foreach (var (body, line) in EnumFeatureComments(text))
        {
            ReadFeature(body, line);
        }
        // Shapes after the last definition (a file that writes its sheet first) are the sheet's.
        mDoc.Shapes.AddRange(mPending);
        mPending.Clear();
    }

    /// <summary>
    /// The bodies of the /*SXF ... SXF*/ comments (and the /*SXF3 ... SXF3*/ ones of version 3)
    /// with the line they start on. Line breaks are not part of the text (ISO 10303-21), so a
    /// feature may be wrapped anywhere.
    /// </summary>
    private static IEnumerable<(string body, int line)> EnumFeatureComments(string text)
    {
        int pos = 0;
        // Lines are counted as the scan moves on, up to lineCounted.
        int line = 1;
        // Index up to which characters have been checked for '\n'. Openers only move forward, so
        // each character is counted once and the scan stays linear in the file length.
        int lineCounted = 0;
        while (true)
        {
            int start = text.IndexOf("/*SXF", pos, StringComparison.Ordinal);
            if (start < 0)
            {
                yield break;
            }
            // The line number is one more than the count of '\n' characters before the opener.
            for (; lineCounted < start; lineCounted++)
            {
                if (text[lineCounted] == '\n') line++;
            }
            int bodyStart = start + "/*SXF".Length;
            // The opener may carry a version digit ("/*SXF3").
            while (bodyStart < text.Length && char.IsAsciiDigit(text[bodyStart]))
            {
                bodyStart++;
            }
            int end = text.IndexOf("*/", bodyStart, StringComparison.Ordinal);
            if (end < 0)
            {
                // Only an opener with no closer anywhere after it ends up here.
                throw new InvalidDataException($"Line {line}: feature comment not closed.");
            }
            // CR and LF are removed rather than replaced with spaces, so a number or name wrapped
            // across lines joins back into one token.
            string body = text[bodyStart..end].Replace("\r", "").Replace("\n", "");
            // Drop the closer's "SXF" / "SXF3".
            body = CloserRegex.Replace(body, "");
            // The line reported is where the opener is, which can come before the line the feature
            // text itself starts on.
            yield return (body, line);
            pos = end + 2;
        }
    }

    private void ReadFeature(string body, int line)
    {
        // A body that is blank or holds anything other than a single feature fails the match and
        // stops the read.
        var m = FeatureRegex.Match(body);
        if (!m.Success)
        {
            throw new InvalidDataException($"Line {line}: not a feature: {body.Trim()}");
        }
        // An id with more digits than int can hold makes int.Parse throw OverflowException.
        int id = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        // The name is lowercased, so the switch cases below match any capitalisation in the file.
        string name = m.Groups[2].Value.ToLowerInvariant();
        // The arguments are parsed once here. Each case then takes them from FeatureArgs strictly
        // in the order the feature lists them.
        ReadFeature(id, name, new FeatureArgs(ArgumentParser.Parse(m.Groups[3].Value, line), name, line));
    }

    private void ReadFeature(int id, string name, FeatureArgs a)
    {
        var table = mDoc.Table;
        switch (name)
        {
            // Tables: each numbers its entries from 1 in file order.
            case "layer_feature":
                // Keys run 1..n because entries are added only here after Clear, so Count + 1 is
                // the next number. For example, the third layer_feature gets key 3, which is the
                // number shapes use to refer to it. The name is read before the flag.
                table.LayerMap[table.LayerMap.Count + 1] = new SxfLayer { Name = a.Str(), Flag = a.Int() };
                break;
            case "pre_defined_font_feature":
            {
                var type = new SxfLineType();
                // The name is trimmed before lookup. An unknown name gives an empty pitch, drawn
                // like "continuous", but it still takes its number so later entries keep theirs.
                if (PredefinedLineTypes.TryGetValue(a.Str().Trim(), out var pitch))
                {
                    type.Pitch.AddRange(pitch);
                }
                table.LineTypeMap[table.LineTypeMap.Count + 1] = type;
                break;
            }
            case "user_defined_font_feature":
            {
                var type = new SxfLineType();
                // The line type's name is read only to move past it.
                a.Str();
                // The segment count says how many lengths follow, either as one list or as that
                // many values in a row.
                int segment = a.Int();
                type.Pitch.AddRange(a.DblList(segment));
                table.LineTypeMap[table.LineTypeMap.Count + 1] = type;
                break;
            }
            case "pre_defined_colour_feature":
            {
                // An unknown name is taken as black.
                PredefinedColors.TryGetValue(a.Str().Trim(), out var c);
                // A failed lookup leaves the default tuple (0, 0, 0).
                table.ColorMap[table.ColorMap.Count + 1] = new SxfColor { Red = c.r, Green = c.g, Blue = c.b };
                break;
            }
            case "user_defined_colour_feature":
                // Object initializers run left to right, so Red, Green and Blue take the first,
                // second and third values.
                table.ColorMap[table.ColorMap.Count + 1] = new SxfColor { Red = a.Int(), Green = a.Int(), Blue = a.Int() };
                break;
            case "width_feature":
                table.LineWidthMap[table.LineWidthMap.Count + 1] = new SxfLineWidth { Width = a.Dbl() };
                break;
            case "text_font_feature":
                table.TextFontMap[table.TextFontMap.Count + 1] = new SxfTextFont { Name = a.Str() };
                break;

            // Definitions: they take the features read since the previous one.
            case "drawing_sheet_feature":
                // A second sheet feature overwrites these fields and appends its pending shapes to
                // the same list.
                mDoc.Sheet.Name = a.Str();
                mDoc.Sheet.PaperType = a.Int();
                mDoc.Sheet.Orient = a.Int();
                mDoc.Sheet.Width = a.Dbl();
                mDoc.Sheet.Height = a.Dbl();
                // Shapes written before the sheet belong to the sheet itself.
                mDoc.Shapes.AddRange(mPending);
                mPending.Clear();
                break;
            case "sfig_org_feature":
            {
                // The symbol definition takes every geometric feature since the previous
                // definition as its members.
                var org = new SxfSfigOrg { Name = a.Str(), Flag = a.Int() };
                org.Shapes.AddRange(mPending);
                mPending.Clear();
                mDoc.AddSfigOrg(org);
                break;
            }
            case "composite_curve_org_feature":
            {
                // The four ints are read in the order colour, line type, width, flag.
                var curve = new SxfCcurveOrg { Color = a.Int(), LineType = a.Int(), LineWidth = a.Int(), Flag = a.Int() };
                curve.Shapes.AddRange(mPending);
                mPending.Clear();
                // This is the only place the feature id is kept: the curve is handed over with it.
                mDoc.AddCompositeCurve(id, curve);
                break;
            }

            default:
                // The arguments of a feature that gives no shape are never read, so they are not
                // checked.
                var shape = ReadShape(name, a);
                // Features this reader does not convert (attributes, clothoids, symbols ...) are
                // skipped.
                if (shape != null)
                {
                    mPending.Add(shape);
                }
                break;
        }
    }

    /// <summary>
    /// Each case reads in the feature's argument order. Object initializers and tuple literals
    /// evaluate left to right, so the order the properties are written here is the file order.
    /// Reordering them moves values into the wrong fields. The feature names not listed here give
    /// null.
    /// </summary>
    private static SxfShape? ReadShape(string name, FeatureArgs a)
    {
        switch (name)
        {
            case "point_marker_feature":
                return new SxfPointMarker
                {
                    Layer = a.Int(), Color = a.Int(), StartX = a.Dbl(), StartY = a.Dbl(),
                    MarkerCode = a.Int(), RotateAngle = a.Dbl(), Scale = a.Dbl(),
                };
            case "line_feature":
                return new SxfLineShape
                {
                    Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int(),
                    StartX = a.Dbl(), StartY = a.Dbl(), EndX = a.Dbl(), EndY = a.Dbl(),
                };
            case "polyline_feature":
            {
                // Layer, colour, line type and width come first, then the vertex count and the two
                // coordinate lists.
                var s = new SxfPolylineShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                ReadVertices(a, s.VertexX, s.VertexY);
                return s;
            }
            case "circle_feature":
                return new SxfCircleShape
                {
                    Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int(),
                    CenterX = a.Dbl(), CenterY = a.Dbl(), Radius = a.Dbl(),
                };
            case "arc_feature":
                return new SxfArcShape
                {
                    Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int(),
                    CenterX = a.Dbl(), CenterY = a.Dbl(), Radius = a.Dbl(),
                    Direction = a.Int(), StartAngle = a.Dbl(), EndAngle = a.Dbl(),
                };
            case "ellipse_feature":
                return new SxfEllipseShape
                {
                    Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int(),
                    CenterX = a.Dbl(), CenterY = a.Dbl(), RadiusX = a.Dbl(), RadiusY = a.Dbl(),
                    RotateAngle = a.Dbl(),
                };
            case "ellipse_arc_feature":
                return new SxfEllipseArcShape
                {
                    Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int(),
                    CenterX = a.Dbl(), CenterY = a.Dbl(), RadiusX = a.Dbl(), RadiusY = a.Dbl(),
                    Direction = a.Int(), RotateAngle = a.Dbl(), StartAngle = a.Dbl(), EndAngle = a.Dbl(),
                };
            case "text_string_feature":
                return new SxfTextShape
                {
                    Layer = a.Int(), Color = a.Int(), Font = a.Int(), Str = a.Str(),
                    TextX = a.Dbl(), TextY = a.Dbl(), Height = a.Dbl(), Width = a.Dbl(), Spc = a.Dbl(),
                    Angle = a.Dbl(), Slant = a.Dbl(), BPnt = a.Int(), Direct = a.Int(),
                };
            case "spline_feature":
            {
                var s = new SxfSplineShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                // The open/close flag is read only to reach the vertex count.
                a.Int(); // open_close
                ReadVertices(a, s.VertexX, s.VertexY);
                return s;
            }
            case "linear_dim_feature":
            {
                var s = new SxfLinearDimShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                (s.SunX1, s.SunY1, s.SunX2, s.SunY2) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag2 = a.Int();
                (s.Ho1X0, s.Ho1Y0, s.Ho1X1, s.Ho1Y1, s.Ho1X2, s.Ho1Y2) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag3 = a.Int();
                (s.Ho2X0, s.Ho2Y0, s.Ho2X1, s.Ho2Y1, s.Ho2X2, s.Ho2Y2) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                (s.Arr1Code1, s.Arr1Code2, s.Arr1X, s.Arr1Y, s.Arr1R) = (a.Int(), a.Int(), a.Dbl(), a.Dbl(), a.Dbl());
                (s.Arr2Code1, s.Arr2Code2, s.Arr2X, s.Arr2Y, s.Arr2R) = (a.Int(), a.Int(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag4 = a.Int();
                // The text fields come last, after the arrow codes and the flag.
                ReadDimensionText(a, s);
                return s;
            }
            case "angular_dim_feature":
            {
                var s = new SxfAngularDimShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                (s.SunX, s.SunY, s.SunRadius, s.SunAngle0, s.SunAngle1) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag2 = a.Int();
                (s.Ho1X0, s.Ho1Y0, s.Ho1X1, s.Ho1Y1, s.Ho1X2, s.Ho1Y2) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag3 = a.Int();
                (s.Ho2X0, s.Ho2Y0, s.Ho2X1, s.Ho2Y1, s.Ho2X2, s.Ho2Y2) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                (s.Arr1Code1, s.Arr1Code2, s.Arr1X, s.Arr1Y, s.Arr1R) = (a.Int(), a.Int(), a.Dbl(), a.Dbl(), a.Dbl());
                (s.Arr2Code1, s.Arr2Code2, s.Arr2X, s.Arr2Y, s.Arr2R) = (a.Int(), a.Int(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag4 = a.Int();
                ReadDimensionText(a, s);
                return s;
            }
            case "radius_dim_feature":
            {
                var s = new SxfRadiusDimShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                (s.SunX1, s.SunY1, s.SunX2, s.SunY2) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                (s.ArrCode1, s.ArrCode2, s.ArrX, s.ArrY, s.ArrR) = (a.Int(), a.Int(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag = a.Int();
                ReadDimensionText(a, s);
                return s;
            }
            case "diameter_dim_feature":
            {
                var s = new SxfDiameterDimShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                (s.SunX1, s.SunY1, s.SunX2, s.SunY2) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
                (s.Arr1Code1, s.Arr1Code2, s.Arr1X, s.Arr1Y, s.Arr1R) = (a.Int(), a.Int(), a.Dbl(), a.Dbl(), a.Dbl());
                (s.Arr2Code1, s.Arr2Code2, s.Arr2X, s.Arr2Y, s.Arr2R) = (a.Int(), a.Int(), a.Dbl(), a.Dbl(), a.Dbl());
                s.Flag = a.Int();
                ReadDimensionText(a, s);
                return s;
            }
            case "label_feature":
            {
                var s = new SxfLabelShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                ReadVertices(a, s.VertexX, s.VertexY);
                (s.ArrCode, s.ArrR) = (a.Int(), a.Dbl());
                a.Int(); // flg (text shown): not kept
                ReadDimensionText(a, s);
                return s;
            }
            case "balloon_feature":
            {
                var s = new SxfBalloonShape { Layer = a.Int(), Color = a.Int(), LineType = a.Int(), LineWidth = a.Int() };
                ReadVertices(a, s.VertexX, s.VertexY);
                // center_x, center_y: not kept (the balloon's circle follows from the vertices and
                // Radius).
                a.Dbl();
                a.Dbl();
                s.Radius = a.Dbl();
                (s.ArrCode, s.ArrR) = (a.Int(), a.Dbl());
                ReadDimensionText(a, s);
                return s;
            }
            case "sfig_locate_feature":
                // A symbol placement has no colour, line type or width. Its name is the one given
                // by an sfig_org_feature.
                return new SxfSfiglocShape
                {
                    Layer = a.Int(), Name = a.Str(), X = a.Dbl(), Y = a.Dbl(), Angle = a.Dbl(),
                    RatioX = a.Dbl(), RatioY = a.Dbl(),
                };
            case "fill_area_style_colour_feature":
            {
                var s = new SxfFillAreaStyleColorShape { Layer = a.Int(), Color = a.Int() };
                ReadBoundary(a, s);
                return s;
            }
            case "fill_area_style_hatching_feature":
            {
                var s = new SxfFillAreaStyleHatchingShape { Layer = a.Int() };
                // The number of hatching patterns, which also sets how many values each list must
                // hold.
                int n = a.Int();
                // IsList peeks at the next value without consuming it, and so decides which of the
                // two layouts follows.
                if (a.IsList())
                {
                    // One list per field, n values each.
                    var color = a.IntList(n);
                    var type = a.IntList(n);
                    var width = a.IntList(n);
                    var x = a.DblList(n);
                    var y = a.DblList(n);
                    var spacing = a.DblList(n);
                    var angle = a.DblList(n);
                    for (int i = 0; i < n; i++)
                    {
                        s.HatchingPatternList.Add(new SxfHatchingPattern
                        {
                            Color = color[i], LineType = type[i], LineWidth = width[i], StartX = x[i],
                            StartY = y[i], Spacing = spacing[i], Angle = angle[i],
                        });
                    }
                }
                else
                {
                    // The seven fields of each pattern in turn.
                    for (int i = 0; i < n; i++)
                    {
                        s.HatchingPatternList.Add(new SxfHatchingPattern
                        {
                            Color = a.Int(), LineType = a.Int(), LineWidth = a.Int(), StartX = a.Dbl(),
                            StartY = a.Dbl(), Spacing = a.Dbl(), Angle = a.Dbl(),
                        });
                    }
                }
                // The boundary ids follow the patterns.
                ReadBoundary(a, s);
                return s;
            }
            case "fill_area_style_tiles_feature":
            {
                var s = new SxfFillAreaStyleTilesShape
                {
                    Layer = a.Int(), Name = a.Str(), Color = a.Int(), PatternX = a.Dbl(), PatternY = a.Dbl(),
                    PatternVector1 = a.Dbl(), PatternVector1Angle = a.Dbl(),
                    PatternVector2 = a.Dbl(), PatternVector2Angle = a.Dbl(),
                    PatternScaleX = a.Dbl(), PatternScaleY = a.Dbl(), PatternAngle = a.Dbl(),
                };
                // The boundary comes after all eleven tile values.
                ReadBoundary(a, s);
                return s;
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// A vertex count followed by the X list and the Y list.
    /// </summary>
    private static void ReadVertices(FeatureArgs a, List<double> xs, List<double> ys)
    {
        // The count comes first. Each coordinate list may be one list or n values in a row, and
        // values are appended to the lists given.
        int n = a.Int();
        xs.AddRange(a.DblList(n));
        ys.AddRange(a.DblList(n));
    }

    /// <summary>
    /// font, str, text_x, text_y, height, width, spc, angle, slant, b_pnt, direct.
    /// </summary>
    private static void ReadDimensionText(FeatureArgs a, SxfDimensionTextShape s)
    {
        // Eleven values in a fixed order. The spacing, slant and direction are still read so the
        // position stays right for any values after them.
        s.Font = a.Int();
        s.Str = a.Str();
        (s.TextX, s.TextY, s.Height, s.Width) = (a.Dbl(), a.Dbl(), a.Dbl(), a.Dbl());
        a.Dbl(); // spc
        s.Angle = a.Dbl();
        a.Dbl(); // slant
        s.BPnt = a.Int();
        a.Int(); // direct
    }

    /// <summary>
    /// out_id, then the number of holes and their ids.
    /// </summary>
    private static void ReadBoundary(FeatureArgs a, SxfFillAreaShape s)
    {
        // The outer boundary id, then the hole count and that many hole ids.
        s.OutId = a.Int();
        int n = a.Int();
        s.InId.AddRange(a.IntList(n));
    }

    /// <summary>
    /// The arguments of one feature, read in order. A value is a string; a list is a List of
    /// values.
    /// </summary>
    private sealed class FeatureArgs
    {
        /// <summary>
        /// Top-level values: each is a string, or a List&lt;object&gt; for a parenthesised list.
        /// </summary>
        private readonly List<object> mValues;
        private readonly string mName;
        private readonly int mLine;
        /// <summary>
        /// Index of the next value to hand out; it is only moved forward by Next.
        /// </summary>
        private int mPos;

        public FeatureArgs(List<object> values, string name, int line)
        {
            mValues = values;
            mName = name;
            mLine = line;
        }

        /// <summary>
        /// False at the end, so a caller that branches on it sees a missing value as not a list.
        /// </summary>
        public bool IsList() => mPos < mValues.Count && mValues[mPos] is List<object>;

        private object Next()
        {
            // Every reader goes through this, so running out of values always reports the feature
            // name and line.
            if (mPos >= mValues.Count)
            {
                throw new InvalidDataException($"Line {mLine}: {mName} has too few values.");
            }
            return mValues[mPos++];
        }

        public string Str()
        {
            // A list where a single value is expected is rejected, rather than turned into text.
            return Next() as string ?? throw Error("a value", "a list");
        }

        /// <summary>
        /// Numbers arrive as strings with their quotes already removed, so '10.000000' parses as
        /// 10.
        /// </summary>
        public double Dbl() => ToDouble(Str());

        public int Int() => ToInt(Str());

        /// <summary>
        /// A list of count numbers: written as one list, or as count values in a row.
        /// </summary>
        public List<double> DblList(int count) => List(count).Select(ToDouble).ToList();

        public List<int> IntList(int count) => List(count).Select(ToInt).ToList();

        /// <summary>
        /// Given a list, the whole list is returned even if it holds more than count values; it
        /// throws only when it has fewer. Given values in a row, exactly count are taken.
        /// </summary>
        private List<string> List(int count)
        {
            if (IsList())
            {
                var list = (List<object>)Next();
                if (list.Count < count)
                {
                    throw new InvalidDataException($"Line {mLine}: {mName} has {list.Count} values where {count} are counted.");
                }
                // Lists inside this list are not accepted: every element must be a single value.
                return list.Select(v => v as string ?? throw Error("a value", "a list")).ToList();
            }
            var values = new List<string>();
            for (int i = 0; i < count; i++)
            {
                values.Add(Str());
            }
            return values;
        }

        private double ToDouble(string s)
        {
            // With the invariant culture the decimal point is '.', and NumberStyles.Float also
            // accepts a sign, an exponent and surrounding whitespace.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                return d;
            }
            throw Error("a number", $"'{s}'");
        }

        private int ToInt(string s)
        {
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                return i;
            }
            // An integer written as a real ("1.0").
            return (int)Math.Round(ToDouble(s));
        }

        private InvalidDataException Error(string expected, string found)
        {
            // Next has already moved past the failing value, so mPos is its 1-based position. For
            // example, a bad first value is reported as "value 1".
            return new InvalidDataException($"Line {mLine}: {mName} value {mPos}: {expected} expected, {found} found.");
        }
    }

    /// <summary>
    /// Splits an argument list into values: 'quoted' strings ('' = one quote), bare tokens and
    /// parenthesised lists.
    /// </summary>
    private static class ArgumentParser
    {
        /// <summary>
        /// The input is the text between the feature's outer parentheses. Anything left after the
        /// top-level list, such as a stray ')', is an error.
        /// </summary>
        public static List<object> Parse(string s, int line)
        {
            int pos = 0;
            var values = ParseList(s, ref pos, line, false);
            SkipSpace(s, ref pos);
            if (pos < s.Length)
            {
                throw new InvalidDataException($"Line {line}: unexpected '{s[pos]}' in the values.");
            }
            return values;
        }

        /// <summary>
        /// With nested set, the list ends at a ')' that is left for the caller to consume. At the
        /// top level it ends only at the end of the text.
        /// </summary>
        private static List<object> ParseList(string s, ref int pos, int line, bool nested)
        {
            var values = new List<object>();
            SkipSpace(s, ref pos);
            // An empty input or "()" gives an empty list.
            if (pos >= s.Length || s[pos] == ')')
            {
                return values;
            }
            while (true)
            {
                SkipSpace(s, ref pos);
                if (pos >= s.Length)
                {
                    // This is reached after a trailing comma, as in "'1',".
                    throw new InvalidDataException($"Line {line}: the values end too early.");
                }
                if (s[pos] == '\'')
                {
                    values.Add(ParseString(s, ref pos, line));
                }
                else if (s[pos] == '(')
                {
                    pos++;
                    values.Add(ParseList(s, ref pos, line, true));
                    SkipSpace(s, ref pos);
                    // The nested list stopped without its ')', for example at the end of the text.
                    if (pos >= s.Length || s[pos] != ')')
                    {
                        throw new InvalidDataException($"Line {line}: ')' missing.");
                    }
                    pos++;
                }
                else
                {
                    // An unquoted token runs to the next ',' or ')', and only its ends are
                    // trimmed.
                    int start = pos;
                    while (pos < s.Length && s[pos] != ',' && s[pos] != ')')
                    {
                        pos++;
                    }
                    values.Add(s[start..pos].Trim());
                }
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',')
                {
                    pos++;
                    continue;
                }
                // A top-level ')' falls through to the error below.
                if (pos >= s.Length || (nested && s[pos] == ')'))
                {
                    return values;
                }
                throw new InvalidDataException($"Line {line}: unexpected '{s[pos]}' in the values.");
            }
        }

        /// <summary>
        /// Starts on the opening quote and returns with pos just past the closing one. A doubled
        /// quote stands for one quote: 'it''s' gives it's. Spaces inside the quotes are kept.
        /// </summary>
        private static string ParseString(string s, ref int pos, int line)
        {
            var sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= s.Length)
                {
                    throw new InvalidDataException($"Line {line}: string not closed.");
                }
                if (s[pos] == '\'')
                {
                    // A quote followed by another quote is an escaped quote rather than the end of
                    // the string.
                    if (pos + 1 < s.Length && s[pos + 1] == '\'')
                    {
                        sb.Append('\'');
                        pos += 2;
                        continue;
                    }
                    pos++;
                    return sb.ToString();
                }
                sb.Append(s[pos++]);
            }
        }

        private static void SkipSpace(string s, ref int pos)
        {
            // char.IsWhiteSpace also skips Unicode spaces, such as the full-width space code page
            // 932 can hold.
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
        }
    }
}
