/*
 * Turns a parsed SXF document into host objects: one main sheet sized from the paper settings, one
 * layer per layer-table entry, and shapes shifted by minus half the paper size. A placed figure
 * whose definition has flag 1 or 2 becomes its own sheet instead of shapes. Layer ids go through a
 * map that is filled before any shape is converted, and shapes whose id is not in it are dropped.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using SfcHelper;

namespace ExchangeSfc;
internal class SfcReader
{
    private readonly IImportPluginHost mHost;
    /// <summary>
    /// Cleared at the start of each Read, so a reused reader keeps no layers from an earlier file.
    /// </summary>
    private Dictionary<int, CadLayer> mIdToLayerMap = new();
    private CadPoint mOriginOffset;

    public SfcReader(IImportPluginHost host)
    {
        mHost = host;
    }

    public void Read(string path)
    {
        mIdToLayerMap.Clear();

        var doc = new SxfDocument();
        var reader = new SfcHelper.SfcReader(doc);
        reader.Read(path);

        var sheet = mHost.CreateNewSheet(doc.Sheet.Name);
        mHost.Sheets.Add(sheet);
        sheet.SetScale(1.0, true);
        var (sheetWidth, sheetHeight) = GetPaperSize(doc);
        mHost.SetPaperSize(new CadSize(sheetWidth, sheetHeight), true);

        foreach (var pair in doc.Table.LayerMap)
        {
            // Only a Flag value of 1 makes the layer visible; any other value hides it.
            var layer = new CadLayer() {
                Name = pair.Value.Name,
                Visible = pair.Value.Flag == 1,
            };

            mIdToLayerMap[pair.Key] = layer;
            mHost.Layers.Add(layer);
        }

        var cv = new SfcToPreCadConverter(mHost, doc);

        // For a 420 x 297 paper the offset is (-210, -148.5). It applies to every shape, including
        // those on figure sheets.
        mOriginOffset = new CadPoint(-sheetWidth / 2d, -sheetHeight / 2d);
        foreach (var shape1 in doc.Shapes)
        {
            // When AddSheet declines (no definition found, or a different flag), the placement is
            // converted like any ordinary shape.
            if (shape1 is SxfSfiglocShape sfigLoc && AddSheet(doc, cv, sfigLoc))
            {
                continue;
            }

            foreach (var shape2 in cv.ConvertShape(shape1))
            {
                if (mIdToLayerMap.TryGetValue(shape2.Layer, out var preLayer))
                {
                    shape2.Shape.Offset(mOriginOffset);
                    mHost.AddShape(sheet, preLayer, shape2.Shape);
                }
            }
        }
    }

    private bool AddSheet(SxfDocument doc, SfcToPreCadConverter cv, SxfSfiglocShape sfigLoc)
    {
        var sfigOrg = doc.GetSfigOrg(sfigLoc.Name);
        if (sfigOrg == null) return false;

        if (sfigOrg.Flag != 1 && sfigOrg.Flag != 2) return false;

        double angleRadian = CadMath.DegToRad(sfigLoc.Angle);
        var targetSheet = mHost.CreateNewSheet(sfigOrg.Name);
        // The sheet scale uses RatioX alone, while the shapes themselves are scaled by both ratios
        // below.
        targetSheet.SetScale(sfigLoc.RatioX, true);
        mHost.Sheets.Add(targetSheet);

        var sfigOrgOffset = new CadPoint();
        foreach (var shape in sfigOrg.Shapes)
        {
            foreach (var convertedShape in cv.ConvertShape(shape))
            {
                if (mIdToLayerMap.TryGetValue(convertedShape.Layer, out var preLayer))
                {
                    // Each shape is scaled and rotated by the placement angle, then moved to the
                    // placement point plus the paper offset.
                    var offset = mOriginOffset + new CadPoint(sfigLoc.X, sfigLoc.Y);
                    var mtx = new TransformMatrix();
                    var cadShape = convertedShape.Shape;
                    cadShape.Offset(-sfigOrgOffset);
                    mtx.Scale(sfigLoc.RatioX, sfigLoc.RatioY);
                    mtx.Rotate(angleRadian);
                    cadShape.TransformWithParameter(mtx, false);
                    mHost.AddShape(targetSheet, preLayer, cadShape);
                    cadShape.Offset(offset + sfigOrgOffset);
                }
            }
        }

        return true;
    }

    private (double width, double height) GetPaperSize(SxfDocument doc)
    {
        // Paper types 0 to 4 map to fixed sizes, type 9 takes the document's own width and height,
        // and any other type falls back to 420 x 297. Unless Orient is 1 the pair is swapped, so
        // type 3 with Orient 0 yields (297, 420).
        var (w, h) = (doc.Sheet.PaperType) switch
        {
            0 => (1189, 841),
            1 => (841, 594),
            2 => (594, 420),
            3 => (420, 297),
            4 => (297, 210),
            9 => (doc.Sheet.Width, doc.Sheet.Height),
            _ => (420, 297),
        };

        (w, h) = (doc.Sheet.Orient == 1) ? (w, h) : (h, w);
        return (w, h);
    }
}
