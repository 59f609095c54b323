/*
 * Holds the print paper size, centre and scale, and derives from them the document area that lands
 * on the printed page.
 */
using PreCad.Document.Serialize.ParSerialize;

namespace PreCad.Document;

public class PrintInfo
{
    public CadMath2D.CadPoint PrintCenter { get; set; } = new(0, 0);
    public CadMath2D.CadSize PrintPaperSize { get; set; } = new(100, 100);
    public double PrintScale { get; set; } = 1;

    public void Set(PrintInfo src)
    {
        PrintPaperSize = src.PrintPaperSize;
        PrintCenter = src.PrintCenter;
        PrintScale = src.PrintScale;
    }

    /// <summary>
    /// Half of each paper side is scaled and laid around the centre. A 100 by 100 paper at scale 2,
    /// centred at the origin, gives the rectangle from -100,-100 to 100,100.
    /// </summary>
    public CadMath2D.CadRect GetPrintArea()
    {
        var w = PrintPaperSize.Width / 2 * PrintScale;
        var h = PrintPaperSize.Height / 2 * PrintScale;
        return new CadMath2D.CadRect(PrintCenter.X - w, PrintCenter.Y - h, PrintCenter.X + w, PrintCenter.Y + h);
    }

    /// <summary>
    /// PageSettings.Bounds is in hundredths of an inch, so multiplying by 25.4 / 100 yields
    /// millimetres. A bound of 850 by 1100 becomes 215.9 by 279.4.
    /// </summary>
    public void SetPrintPaperSize(System.Drawing.Printing.PageSettings page)
    {
        System.Drawing.Rectangle v = page.Bounds;
        PrintPaperSize = new CadMath2D.CadSize(v.Width * 25.4 / 100.0, v.Height * 25.4 / 100.0);
    }

    public void SetPrintPaperSize()
    {
        PrintPaperSize = PaperSizeManager.PapaerSize_A4.GetSize();
    }

    #region replace

    internal void Write(ParSerializeWriter w, string tag)
        => w.WriteBody(tag, _ =>
        {
            w.WriteSize("printPaperSize", PrintPaperSize);
            w.WritePoint("printCenter", PrintCenter);
            w.WriteDouble("printScale", PrintScale);
        }, true, false);

    internal void Read(ParSerializeReader r)
        => r.ReadTags(new()
        {
                {"printPaperSize", x=>PrintPaperSize = r.ReadSize() },
                {"printCenter", x=>r.ReadPoint(PrintCenter) },
                {"printScale", x=>PrintScale = r.ReadDouble() }
        });

    #endregion
}
