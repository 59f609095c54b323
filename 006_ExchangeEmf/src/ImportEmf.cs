using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;

namespace ExchangeEmf;

/// <summary>
/// Emfインポートプラグイン
/// </summary>
public class ImportEmf : IImportPlugin
{
    IImportPluginHost mHost;
    /// <summary>
    /// プラグイン名
    /// </summary>
    public string Name => GetType().Name;
    /// <summary>
    /// 表示名
    /// </summary>
    public string DisplayName { get; } = "Import Emf file";
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="host"></param>
    public void Initialize(IImportPluginHost host)
    {
        mHost = host;
    }
    /// <summary>
    /// 対応ファイルタイプ
    /// </summary>
    /// <returns></returns>
    public SupportFileType GetSupportFileType()
    {
        return new SupportFileType("Enhanced Metafile", ["emf"]);
    }
    /// <summary>
    /// 入力前処理
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public bool PreProcess(string path)
    {
        return true;
    }
    /// <summary>
    /// 入力後処理
    /// </summary>
    /// <param name="path"></param>
    /// <param name="isCompleted"></param>
    public void PostProcess(string path, bool isCompleted)
    {
    }
    /// <summary>
    /// ファイル入力
    /// </summary>
    /// <param name="path"></param>
    public void ImportFile(string path)
    {
        var reader = new EmfReader();
        // The offsets move the origin from the top left of the paper to its centre, with Y
        // negated. For a 210 by 297 paper they are -105 and 148.5.
        reader.PaperOffsetX = -mHost.PaperSize.Width * 0.5;
        reader.PaperOffsetY = mHost.PaperSize.Height * 0.5;

        mHost.ImportPage(null, (page) =>
        {

            // Reading inside the callback means a failure happens inside the host's page import.
            reader.Read(path);
            //Load Target Page
            Sheet sheet = mHost.CreateNewSheet(null);
            CadLayer layer = mHost.CreateNewLayer(null);
            // The new sheet and layer are added to the host lists before any shapes are placed on
            // them.
            mHost.Sheets.Add(sheet);
            mHost.Layers.Add(layer);
            foreach (CadShape shape in reader.Shapes)
            {
                mHost.AddShape(sheet, layer, shape);
            }

            //Sheet, Layerの正規化
            mHost.NormalizeSheets(SheetsNormalizeMode.None);
            mHost.NormalizeLayers(LayersNormalizeMode.None);
            // Returning true reports success to ImportPage.
            return true;
        });

    }


}
