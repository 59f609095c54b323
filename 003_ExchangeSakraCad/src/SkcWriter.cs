using PreCad.Document;
using PreCad.Plugin;
using SakraCadHelper;
using SakraCadHelper.Shape;

namespace ExchangeSakraCad
{
    /// <summary>
    /// Writes the whole drawing as an .skc file: every page with its layers and sheets, the shapes
    /// of each sheet by layer (the counterpart of SkcReader).
    /// </summary>
    internal class SkcWriter
    {
        IExportPluginHost mHost;

        public SkcWriter(IExportPluginHost host)
        {
            mHost = host;
        }

        public void Write(string path)
        {
            SkcDocument skc_document = new();

            // The program's paper is given landscape or upright; SakraCad keeps the long side
            // first and marks an upright paper with Horz 0, which SkcReader turns back.
            var size = mHost.PaperSize.GetSize();
            if (size.Width >= size.Height)
            {
                skc_document.PaperInfo.Width = size.Width;
                skc_document.PaperInfo.Height = size.Height;
                skc_document.PaperInfo.Horz = 1;
            }
            else
            {
                skc_document.PaperInfo.Width = size.Height;
                skc_document.PaperInfo.Height = size.Width;
                skc_document.PaperInfo.Horz = 0;
            }

            // EnumPage makes each page current in turn, so Sheets and Layers are that page's.
            mHost.EnumPage((page, index) =>
            {
                SkcPage skc_page = new() { Name = page.Title ?? "" };

                foreach (CadLayer layer in mHost.Layers)
                {
                    skc_page.Layers.Add(new SkcLayer()
                    {
                        Name = layer.Name,
                        Flag = (layer.Printable ? SkcLayerFlags.Printable : 0) | (layer.Visible ? SkcLayerFlags.Visible : 0),
                    });
                }

                foreach (Sheet sheet in mHost.Sheets)
                {
                    double scale = sheet.GetScale();
                    SkcSheet skc_sheet = new()
                    {
                        Name = sheet.Name,
                        Flag = (sheet.Printable ? SkcSheetFlags.Printable : 0) | (sheet.Visible ? SkcSheetFlags.Visible : 0),
                        PaperScale = SkcPaperScale.FromScale(scale),
                    };

                    // Shapes are written in the units of their sheet, as SkcReader reads them.
                    PreCadToSkcConverter converter = new(mHost);
                    converter.Scale = scale;

                    foreach (CadLayer layer in mHost.Layers)
                    {
                        var shapes = mHost.GetShapes(sheet, layer);
                        if (shapes.Count == 0) continue;

                        var d = mHost.GetDrawContext(sheet, layer);
                        // Layers of the same name share one list, as SkcReader gives a name's
                        // shapes to the first layer of that name.
                        if (!skc_sheet.LayerShapes.TryGetValue(layer.Name, out var skc_shapes))
                        {
                            skc_shapes = new List<SkcShape>();
                            skc_sheet.LayerShapes.Add(layer.Name, skc_shapes);
                        }
                        foreach (var shape in shapes)
                        {
                            skc_shapes.AddRange(converter.Convert(d, shape));
                        }
                    }
                    skc_page.Sheets.Add(skc_sheet);
                }

                skc_document.Pages.Add(skc_page);
                return true;
            });

            skc_document.Write(path);
        }
    }
}
