/*
 * Writes the archive index text file that PreCadIndexReader parses. It emits a filetype line, a
 * fileinfo block with the version string and app info, a contents block with one page entry per
 * document page, and a settings block. The settings block carries the current page index, paper
 * size, grid and print info. The document is stored at construction and read only when Write runs.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Snap;
using PreCad.Utility;
using System.IO;

namespace PreCad.Document.Serialize;

internal class PreCadIndexWriter : PreCadArchive
{
    private CadDocument mDocument;

    private readonly string appInfo = "precad for windows version " + SystemUtility.GetAppVersion();

    public PreCadIndexWriter(CadDocument document)
    {
        mDocument = document;
    }

    public void Write(string filePathName)
    {
        using StreamWriter textWriter = new StreamWriter(filePathName, append: false);
        ParSerializeWriter w = new ParSerializeWriter(textWriter);
        // Must come first, because the reader compares its first line with this marker.
        w.WriteString("filetype", "precad_archive");
        w.Ln();
        w.WriteBody("fileinfo", delegate(ParSerializeWriter x)
        {
            // No fileversion tag is written, so the reader takes Version from the major part of
            // this string, which is 2.
            x.WriteString("version", (PreCadFileConst.PRECAD_ARCHIVE_VERSION_STRING));
            w.WriteString("appinfo", appInfo);
        });
        var pages = mDocument.PageManager.Pages;
        w.WriteBody("contents", delegate (ParSerializeWriter x) {
            w.WriteBody("pages", delegate(ParSerializeWriter a)
            {
                foreach (CadPage page in pages)
                {
                    w.WriteBody("page", delegate(ParSerializeWriter b)
                    {
                        page.Write(w);
                    }, newLine: true, newLine2: false);
                }
            }, newLine: true, newLine2: false);
        });
        w.WriteBody("settings", delegate(ParSerializeWriter x)
        {
            // Position of the current page in the written list, or -1 when there is none or it is
            // not in the list. The tag is then omitted and the reader falls back to 0.
            int num = ((mDocument.PageManager.CurrentPage != null) ? pages.IndexOf(mDocument.PageManager.CurrentPage) : (-1));
            if (num >= 0)
            {
                w.WriteInt("pageIndex", num);
            }

            w.Ln();
            PaperSizeManager.Write(w, "paper", mDocument.PaperSize);
            w.Ln();
            mDocument.Grid.Write(x, "grid");
            w.Ln();
            mDocument.PrintInfo.Write(w, "printInfo");
        });
    }
}
