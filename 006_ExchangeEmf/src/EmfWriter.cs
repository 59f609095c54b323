/*
 * Writes the host's drawing to an .emf file. The host renders into a Metafile framed on the paper
 * centred at the origin, and its bytes are copied out through Win32 enhanced-metafile calls.
 */
using PreCad.Plugin;
using PreCad.Utility;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace ExchangeEmf;

/// <summary>
/// EMF出力
/// </summary>
internal class EmfWriter
{
    IExportPluginHost mHost;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="host"></param>
    public EmfWriter(IExportPluginHost host)
    {
        this.mHost = host;
    }
    /// <summary>
    /// エンハンスドメタファイルにて出力
    /// </summary>
    /// <param name="path"></param>
    /// <param name="emfType"></param>
    public void Write(string path, EmfType emfType)
    {//Metafileの作成
        double wPaper = mHost.PaperSize.Width;
        double hPaper = mHost.PaperSize.Height;
        // For a 420 by 297 paper the frame runs from (-210, -148.5) to (210, 148.5).
        var rect = new CadMath2D.CadRect(-wPaper / 2, -hPaper / 2, wPaper / 2, hPaper / 2);
        Metafile meta = mHost.CreateMetafile(rect, 96, Color.Transparent, false, emfType);
        //出力はEnhMetafile Win32API関数でのみ可能
        nint hEmf = meta.GetHenhmetafile();//enhmetafileを取得
        //Get Size
        uint size = Win32.GetEnhMetaFileBits(hEmf, 0, null);
        byte[] buf = new byte[size];
        //read data
        _ = Win32.GetEnhMetaFileBits(hEmf, size, buf);
        using System.IO.FileStream fs = System.IO.File.Create(path);
        fs.Write(buf, 0, (int)size);
        _ = Win32.DeleteEnhMetaFile(hEmf);
    }
}
