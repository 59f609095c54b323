using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PreCad.CopyPaste;
using PreCad.Tool;

namespace ExchangeEmf;

/// <summary>
/// Emfペーストプラグイン
/// </summary>
public class PasteEmf : IEditPastePlugin
{
    IEditPastePluginHost mHost;
    /// <summary>
    /// サポート形式
    /// </summary>
    public SupportClipboardFormat[] SupportFomats
    {
        get
        {
            return
            [
                new SupportClipboardFormat(
                    DataFormats.EnhancedMetafile,
                    "EMF",  ExchangeEmf.Properties.Resources.Paste_Desc_Emf),
                new SupportClipboardFormat(
                    "image/x-emf",
                    "image/x-emf",  ExchangeEmf.Properties.Resources.Paste_Desc_Emf),
            ];
        }
    }
    /// <summary>
    /// プラグイン名
    /// </summary>
    public string Name => GetType().Name;
    /// <summary>
    /// 表示名
    /// </summary>
    public string DisplayName
    {
        get
        {
            return "Paste EMF";
        }
    }
    /// <summary>
    /// サポート形式摘要
    /// </summary>
    public string SupportFormatsSummary
    {
        get
        {
            return "Paste EMF";
        }
    }

    /// <summary>
    /// クリップボードId
    /// </summary>
    /// <param name="formatName"></param>
    public int GetClipboardId(string formatName)
    {//formatNameから対応するcfIdを返す
        if (formatName == DataFormats.EnhancedMetafile)
        {
            // Clipboard format 14 is the standard Windows id for enhanced metafiles.
            return 14;
        }
        else if (formatName == "image/x-emf")
        {
            // Registering a name that already exists returns the same id, so calling this again is
            // harmless.
            return PreCad.Utility.ClipboardUtility.RegisterClipboardFormat("image/x-emf");
        }
        // Zero means the format name is not one this plugin handles.
        return 0;
    }
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="host"></param>
    public void Initialize(IEditPastePluginHost host)
    {
        mHost = host;
    }

    /// <summary>
    /// 貼り付け
    /// Both formats hold the metafile's bytes (the host reads an EMF handle's bits), read into
    /// shapes as an .emf file is; each becomes a new shape on the current layer. The paste reference
    /// is the centre of their extent; null when the clipboard held nothing.
    /// </summary>
    /// <param name="supportFomatIndex"></param>
    /// <param name="stream"></param>
    /// <param name="modifyCommands"></param>
    /// <returns></returns>
    public CadPoint? OnPaste(int supportFomatIndex, Stream stream, List<ModifyCommand> modifyCommands)
    {
        if (stream.Length == 0)
        {
            return null;
        }
        CadRect? rect = null;
        foreach (var shape in ReadEmf(stream))
        {
            modifyCommands.Add(new NewShapeCommand(shape));
            var extent = shape.GetCachedExtent(mHost.DrawContext).Copy();
            if (rect == null)
            {
                rect = extent;
            }
            else
            {
                rect.Spread(extent);
            }
        }
        return rect?.Center();
    }

    private List<CadShape> ReadEmf(Stream stream)
    {
        var reader = new EmfReader();
        reader.ReadFromStream(stream);
        return reader.Shapes;
    }
}
