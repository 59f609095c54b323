/*
 * Holds the table of stock paper sizes and maps arbitrary sizes onto it, either by a near-exact
 * match in either orientation or by closest fit. Serialization stores only the dimensions. Reading
 * passes them back through GetPaperSize, which restores the stock name when the size matches.
 */
using PreCad.Document.Serialize.ParSerialize;

namespace PreCad.Document;

public static class PaperSizeManager
{
    public static PaperSize PapaerSize_Letter = new("Letter", 279, 216);
    public static PaperSize PapaerSize_A4 = new("A4", 297, 210);
    public static PaperSize PapaerSize_A3 = new("A3", 420, 297);
    public static PaperSize PapaerSize_A2 = new("A2", 594, 420);
    public static PaperSize PapaerSize_A1 = new("A1", 841, 594);
    public static PaperSize PapaerSize_A0 = new("A0", 1189, 841);
    public static PaperSize PapaerSize_2A = new("2A", 1682, 1189);
    public static PaperSize PapaerSize_3A = new("3A", 2378, 1682);
    public static PaperSize PapaerSize_4A = new("4A", 3364, 2378);
    public static PaperSize PapaerSize_5A = new("5A", 4756, 3364);

    /// <summary>
    /// Search order for every lookup here: earlier entries win both match and tie cases, and
    /// Papers[0] is the fallback of GetNearStockPaperSize.
    /// </summary>
    public static PaperSize[] Papers { get; } = new PaperSize[]
    {
            PapaerSize_Letter, PapaerSize_A4, PapaerSize_A3, PapaerSize_A2, PapaerSize_A1, PapaerSize_A0,
            PapaerSize_2A, PapaerSize_3A, PapaerSize_4A, PapaerSize_5A
    };

    /// <summary>
    /// A direct match returns the stock instance itself. A swapped match returns a new size with
    /// the stock name and its height and width passed in exchanged order. Anything else becomes an
    /// unnamed size with the given sides. The second query runs only when the first did not report
    /// a swapped match.
    /// </summary>
    public static PaperSize GetPaperSize(CadMath2D.CadSize s)
    {
        if (QueryStockPaperSize(s) is { } x && x.Item2) return new PaperSize(x.Item1.Name, x.Item1.Height, x.Item1.Width);
        if (QueryStockPaperSize(s) is { } y && !y.Item2) return y.Item1;
        return new PaperSize("", s.Width, s.Height);
    }

    /// <summary>
    /// Each side must lie within 0.5 of the stock side, and the flag is true when the match needed
    /// width and height swapped. For a stock GetSize of 297 by 210, an input of 210.2 by 296.8
    /// fails the direct test and passes the swapped one with differences of 0.2.
    /// </summary>
    public static Tuple<PaperSize, bool>? QueryStockPaperSize(CadMath2D.CadSize s)
    {
        foreach (var v in Papers)
        {
            var w = Math.Abs(v.GetSize().Width - s.Width);
            var h = Math.Abs(v.GetSize().Height - s.Height);
            if (w < 0.5 && h < 0.5) return new Tuple<PaperSize, bool>(v, false);
            w = Math.Abs(v.GetSize().Width - s.Height);
            h = Math.Abs(v.GetSize().Height - s.Width);
            if (w < 0.5 && h < 0.5) return new Tuple<PaperSize, bool>(v, true);
        }
        return null;
    }

    /// <summary>
    /// Picks the stock size with the smallest sum of side differences, compared as given and
    /// rotated; a rotated match comes back portrait, as GetPaperSize does. Papers[0] is kept when
    /// nothing beats it.
    /// </summary>
    public static PaperSize GetNearStockPaperSize(CadMath2D.CadSize s)
    {
        var areaDiff = Double.MaxValue;
        var result = Papers[0];
        foreach (var v in Papers)
        {
            var w = Math.Abs(v.GetSize().Width - s.Width);
            var h = Math.Abs(v.GetSize().Height - s.Height);
            var d = w + h;
            if (d < areaDiff)
            {
                areaDiff = d;
                result = v;
            }
            d = Math.Abs(v.GetSize().Width - s.Height) + Math.Abs(v.GetSize().Height - s.Width);
            if (d < areaDiff)
            {
                areaDiff = d;
                result = new PaperSize(v.Name, v.Height, v.Width);
            }
        }
        return result;
    }

    #region replace

    internal static void Write(ParSerializeWriter w, string tag, PaperSize paperSize)
    {
        w.WriteBody(tag, it =>
        {
            it.WriteSize("size", paperSize.GetSize());
        }, false, false);
    }

    internal static PaperSize Read(ParSerializeReader r)
    {
        CadMath2D.CadSize? size = null;
        r.ReadTags(new()
        {
                { "size", x => size = x.ReadSize() }
        });
        // A body with no size tag falls back to A3.
        if (size is not null) return GetPaperSize(size);
        return PapaerSize_A3;
    }

    #endregion

}
