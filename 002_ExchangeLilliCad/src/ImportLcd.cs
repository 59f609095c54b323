/*
 * Imports a LilliCad lcd file into a PreCad document through the plugin host. Initialize must run
 * first to store the host. ImportFile then registers code-page encodings and asks the host to
 * import a page, and inside that callback LcdReader2 parses the file. LcdReader2 creates one sheet
 * sized and scaled from the file header. It then creates one host layer per file layer, converts
 * each shape with LcdToPreCadConverter and adds the non-null results.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using System.Text;

namespace ExchangeLilliCad
{
    public class ImportLcd : IImportPlugin
    {
        private IImportPluginHost? mHost;

        #region <--IImportPlugin Interface-->
        public string Name
        {
            get { return GetType().Name; }
        }

        public string DisplayName => "Import LilliCad lcd file";

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("LilliCad file", new string[] { "lcd" });
        }

        public void Initialize(IImportPluginHost host)
        {
            mHost = host;
        }

        public void ImportFile(string path)
        {
            //シフトJIS文字扱えるエンコーディングの登録
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // mHost is null until Initialize has been called, so ImportFile depends on that call
            // order.
            mHost!.ImportPage(null, (page) =>
            {
                var reader = new LcdReader2(mHost);
                reader.Read(path);
                // None keeps the sheet and layers exactly as the reader created them.
                mHost.NormalizeSheets(SheetsNormalizeMode.None);
                mHost.NormalizeLayers(LayersNormalizeMode.None);
                return true;
            });
        }

        public bool PreProcess(string path)
        {
            return true;
        }

        public void PostProcess(string path, bool isCompleted)
        {
        }


        #endregion <--IImportPlugin Interface-->
    }

    internal class LcdReader2
    {
        private IImportPluginHost? mHost;
        public LcdReader2(IImportPluginHost host)
        {
            mHost = host;
        }
        public void Read(string path)
        {
            var lcd = new LilliCadHelper.LcdReader();
            lcd.Read(path);

            //簡易シート管理を行う
            var sheet = mHost!.CreateNewSheet(null);
            mHost.Sheets.Add(sheet);
            mHost!.SetPaperSize(new CadSize(lcd.Header.PaperWidth, lcd.Header.PaperHeight), forceStockPaperSize: true);
            sheet.SetScale(lcd.Header.PaperScale, true);

            // The converter is built once with the header's paper-origin offset and scale, so
            // every shape in every layer is converted against the same origin.
            var converter = new LcdToPreCadConverter(mHost, GetPaperOrigin(lcd.Header), lcd.Header.PaperScale);

            //レイヤーの取り込み
            foreach (var lcd_layer in lcd.Layers)
            {
                var layer = mHost.CreateNewLayer(lcd_layer.Name);
                mHost.Layers.Add(layer);

                //図形の取り込み
                foreach (var lcd_shape in lcd_layer.Shapes)
                {
                    var shape = converter.ConvertShape(lcd_shape);
                    // When the converter returns null the shape is skipped without error, while
                    // its layer has already been created and added.
                    if (shape != null) mHost.AddShape(sheet, layer, shape);
                }
            }
        }

        /// <summary>
        /// 用紙原点のオフセットを計算して返す。
        /// </summary>
        private CadPoint GetPaperOrigin(LilliCadHelper.LcdHeader header)
        {
            double w, h;
            // Width and height are swapped when the paper is not horizontal, so w and h below
            // follow the page orientation.
            if (header.IsPaperHorizontal)
            {
                w = header.PaperWidth;
                h = header.PaperHeight;
            }
            else
            {
                w = header.PaperHeight;
                h = header.PaperWidth;
            }

            CadPoint point;
            // The flag picks one of nine positions on a 3x3 grid. Flags 0-2 use +h/2, 3-5 use 0
            // and 6-8 use -h/2 for y, and x runs -w/2, 0, +w/2 within each group. For example,
            // flag 0 with w=420 and h=297 gives (-210, 148.5). Any other flag value yields (0, 0).
            switch (header.PaperOriginFlag)
            {
                case 0:
                    point = new CadPoint(-w / 2.0, h / 2.0);
                    break;
                case 1:
                    point = new CadPoint(0.0, h / 2.0);
                    break;
                case 2:
                    point = new CadPoint(w / 2.0, h / 2.0);
                    break;
                case 3:
                    point = new CadPoint(-w / 2.0, 0);
                    break;
                case 4:
                    point = new CadPoint(0.0, 0);
                    break;
                case 5:
                    point = new CadPoint(w / 2.0, 0);
                    break;
                case 6:
                    point = new CadPoint(-w / 2.0, -h / 2.0);
                    break;
                case 7:
                    point = new CadPoint(0.0, -h / 2.0);
                    break;
                case 8:
                    point = new CadPoint(w / 2.0, -h / 2.0);
                    break;
                default:
                    point = new CadPoint(0.0, 0.0);
                    break;
            }
            return point;
        }
    }
}
