/*
 * Imports a SakraCad document into a PreCad import host. It sets the paper size first, then walks
 * each page, creating its layers and then its sheets. Shapes are converted sheet by sheet and
 * filed under a layer looked up by name. Layers must be added before any sheet's shapes, because
 * shape placement searches mHost.Layers.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using SakraCadHelper;
using SakraCadHelper.Shape;
using System.Linq;

namespace ExchangeSakraCad
{
    internal class SkcReader
    {
        IImportPluginHost mHost;

        public SkcReader(IImportPluginHost host)
        {
            mHost = host;
        }

        public void Read(string path)
        {
            // PreCadの用紙を設定しておく
            SkcDocument skc_document = new();
            skc_document.Read(path);
            double Width;
            double Height;
            // A nonzero Horz keeps the stored width and height, and zero swaps them. For example,
            // Width 297 and Height 210 with Horz 0 give a 210 by 297 paper.
            if (skc_document.PaperInfo.Horz != 0)
            {
                Width = skc_document.PaperInfo.Width;
                Height = skc_document.PaperInfo.Height;
            }
            else
            {
                Height = skc_document.PaperInfo.Width;
                Width = skc_document.PaperInfo.Height;
            }
            mHost.SetPaperSize(new CadSize(Width, Height), true);

            foreach (SkcPage skc_page in skc_document.Pages)
            {
                // The callback fills the page the host supplies and returns true once every layer
                // and sheet is processed.
                mHost.ImportPage(null, (page) =>
                {
                    // ページ情報
                    page.Title = skc_page.Name;

                    // レイヤー情報
                    foreach (SkcLayer skc_layer in skc_page.Layers)
                    {
                        CadLayer layer = mHost.CreateNewLayer(skc_layer.Name);
                        // Each property comes from one bit of the flag word, so printable and
                        // visible are set independently.
                        layer.Printable = (skc_layer.Flag & SkcLayerFlags.Printable) != 0;
                        layer.Visible = (skc_layer.Flag & SkcLayerFlags.Visible) != 0;
                        mHost.Layers.Add(layer);
                    }

                    // シート
                    foreach (SkcSheet skc_sheet in skc_page.Sheets)
                    {
                        Sheet sheet = mHost.CreateNewSheet(skc_sheet.Name);
                        sheet.Printable = (skc_sheet.Flag & SkcSheetFlags.Printable) != 0;
                        sheet.Visible = (skc_sheet.Flag & SkcSheetFlags.Visible) != 0;
                        double scale = skc_sheet.PaperScale.GetScale();
                        sheet.SetScale(scale, true);
                        mHost.Sheets.Add(sheet);

                        // A fresh converter is made per sheet so its Scale always matches this
                        // sheet's scale.
                        SkcToPreCadConverter converter = new(mHost);
                        converter.Scale = scale;

                        // 図形
                        foreach (var kv in skc_sheet.LayerShapes)
                        {
                            string layerName = kv.Key;
                            // The first layer in mHost.Layers with a matching name is used, and
                            // shapes whose layer name has no match are dropped.
                            CadLayer? layer = mHost.Layers.FirstOrDefault(x => x?.Name == layerName, null);
                            if (layer is null) continue;

                            // 変換
                            foreach (var skc_shape in kv.Value)
                            {
                                PreCad.Shape.CadShape? shape = converter.Convert(skc_shape);
                                // Shapes the converter cannot map come back as null and are
                                // skipped.
                                if (shape is null) continue;

                                mHost.AddShape(sheet, layer, shape);
                            }
                        }
                    }

                    return true;
                });
            }
        }
    }
}
