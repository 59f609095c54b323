/*
 * Export plugin that writes the document as an .emf file through EmfWriter. Initialize must run
 * first because the other methods use the host. PreProcess must run before ExportFile so that
 * ExportEmfType holds the type picked in the dialog; otherwise ExportEmfType keeps the enum's
 * default value.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Setting;
using PreCad.Shape;
using PreCad.Utility;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;

namespace ExchangeEmf;

/// <summary>
/// Emf出力プラグイン
/// </summary>
public class ExportEmf : IExportPlugin
{
    IExportPluginHost mHost;
    /// <summary>
    /// プラグイン名
    /// </summary>
    public string Name => GetType().Name;
    /// <summary>
    /// 表示名
    /// </summary>
    public string DisplayName { get; } = "Export Emf file";
    /// <summary>
    /// 対応ファイルの取得
    /// </summary>
    /// <returns></returns>
    public SupportFileType GetSupportFileType()
    {
        return new SupportFileType("Enhanced Metafile", ["emf"]);
    }
    /// <summary>
    /// 出力形式
    /// </summary>
    public EmfType ExportEmfType
    {
        get;
        set;
    }
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="host"></param>
    public void Initialize(IExportPluginHost host)
    {
        mHost = host;

    }
    /// <summary>
    /// 出力前処理
    /// </summary>
    /// <returns></returns>
    public bool PreProcess(string path)
    {
        var dlg = new EmfExportDialog();
        var moduleSetting = mHost.GetModuleSetting();
        // The last chosen type is read from the module setting. EmfPlusDual is passed as the
        // default both for a missing setting and to IntToEnum.
        int emfType = moduleSetting.GetInt("ExportEmfType", (int)EmfType.EmfPlusDual);
        dlg.ExportEmfType = emfType.IntToEnum(EmfType.EmfPlusDual);
        // If the dialog is cancelled, this returns false and leaves ExportEmfType and the stored
        // setting unchanged.
        if (mHost.OpenDialog(dlg) == false)
        {
            return false;
        }
        this.ExportEmfType = dlg.ExportEmfType;
        // The choice is stored so the dialog starts with it on the next export.
        moduleSetting.PutInt("ExportEmfType", (int)this.ExportEmfType);
        return true;
    }

    /// <summary>
    /// 出力後処理
    /// </summary>
    public void PostProcess(string path, bool isCompleted)
    {
    }
    /// <summary>
    /// ファイル出力
    /// </summary>
    /// <param name="path"></param>
    public void ExportFile(string path)
    {
        var writer = new EmfWriter(mHost);
        writer.Write(path, this.ExportEmfType);
    }

}
