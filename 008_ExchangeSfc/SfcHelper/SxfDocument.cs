namespace SfcHelper;

/// <summary>
/// The contents of one SXF drawing as SfcReader reads them from an .sfc file: the sheet, the
/// definition tables, the shapes placed on the sheet, and the composite figures and composite
/// curves that shapes refer to by name or id.
/// </summary>
public class SxfDocument
{
    private readonly Dictionary<string, SxfSfigOrg> mSfigOrgMap = new();
    private readonly Dictionary<int, SxfCcurveOrg> mCompositeCurveMap = new();

    public SxfSheet Sheet { get; } = new();
    public SxfTable Table { get; } = new();

    /// <summary>
    /// The shapes of the sheet itself, in file order (members of composite figures and composite
    /// curves are held by those).
    /// </summary>
    public List<SxfShape> Shapes { get; } = new();

    /// <summary>
    /// The composite figure definition of that name, or null.
    /// </summary>
    public SxfSfigOrg? GetSfigOrg(string name)
    {
        return mSfigOrgMap.TryGetValue(name, out var org) ? org : null;
    }

    /// <summary>
    /// The composite curve whose feature has that instance id (the "#id" of the file), or null.
    /// </summary>
    public SxfCcurveOrg? GetCompositCurve(int id)
    {
        return mCompositeCurveMap.TryGetValue(id, out var curve) ? curve : null;
    }

    internal void AddSfigOrg(SxfSfigOrg org)
    {
        // A later definition of the same name replaces the earlier one.
        mSfigOrgMap[org.Name] = org;
    }

    internal void AddCompositeCurve(int id, SxfCcurveOrg curve)
    {
        mCompositeCurveMap[id] = curve;
    }

    internal void Clear()
    {
        Sheet.Name = "";
        Sheet.PaperType = 3;
        Sheet.Orient = 1;
        Sheet.Width = 0;
        Sheet.Height = 0;
        Table.Clear();
        Shapes.Clear();
        mSfigOrgMap.Clear();
        mCompositeCurveMap.Clear();
    }
}

/// <summary>
/// drawing_sheet_feature: the sheet's name and paper.
/// </summary>
public class SxfSheet
{
    public string Name { get; set; } = "";

    /// <summary>
    /// 0..4 = A0..A4, 9 = free size (Width x Height).
    /// </summary>
    public int PaperType { get; set; } = 3;

    /// <summary>
    /// 0 = portrait, 1 = landscape.
    /// </summary>
    public int Orient { get; set; } = 1;

    /// <summary>
    /// Paper width and height in millimetres for the free size.
    /// </summary>
    public double Width { get; set; }
    public double Height { get; set; }
}

/// <summary>
/// The definition tables. Each table numbers its entries from 1 in file order (predefined and
/// user-defined entries of one table share the numbering); shapes refer to them by that number.
/// </summary>
public class SxfTable
{
    public Dictionary<int, SxfLayer> LayerMap { get; } = new();
    public Dictionary<int, SxfColor> ColorMap { get; } = new();
    public Dictionary<int, SxfLineWidth> LineWidthMap { get; } = new();
    public Dictionary<int, SxfLineType> LineTypeMap { get; } = new();
    public Dictionary<int, SxfTextFont> TextFontMap { get; } = new();

    internal void Clear()
    {
        LayerMap.Clear();
        ColorMap.Clear();
        LineWidthMap.Clear();
        LineTypeMap.Clear();
        TextFontMap.Clear();
    }
}

/// <summary>
/// layer_feature.
/// </summary>
public class SxfLayer
{
    public string Name { get; set; } = "";

    /// <summary>
    /// 1 = shown, 0 = hidden.
    /// </summary>
    public int Flag { get; set; }
}

/// <summary>
/// pre_defined_colour_feature / user_defined_colour_feature: components 0..255.
/// </summary>
public class SxfColor
{
    public int Red { get; set; }
    public int Green { get; set; }
    public int Blue { get; set; }
}

/// <summary>
/// width_feature: line width in millimetres.
/// </summary>
public class SxfLineWidth
{
    public double Width { get; set; }
}

/// <summary>
/// pre_defined_font_feature / user_defined_font_feature: a line type as alternating dash and gap
/// lengths in millimetres (empty = continuous).
/// </summary>
public class SxfLineType
{
    public List<double> Pitch { get; } = new();
}

/// <summary>
/// text_font_feature.
/// </summary>
public class SxfTextFont
{
    public string Name { get; set; } = "";
}
