using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;

namespace ExchangeLilliCad;

/// <summary>
/// Turns the entries LilliCadHelper.LcdReader has cut out of the file into shapes, with the
/// parsers of LcdReaderBase: points are scaled by the paper scale and moved by the paper origin.
/// </summary>
internal class LcdToPreCadConverter : LcdReaderBase
{
    public LcdToPreCadConverter(IImportPluginHost host, CadPoint paperOrigin, double paperScale) : base(host)
    {
        mOriginX = paperOrigin.X;
        mOriginY = paperOrigin.Y;
        mScale = paperScale;
    }

    /// <summary>
    /// Null for an entry that gives no shape (e.g. a bitmap without data); a malformed entry
    /// throws FileFormatException.
    /// </summary>
    public CadShape? ConvertShape(LilliCadHelper.LcdShape lcdShape)
    {
        using var sr = lcdShape.OpenReader();
        return ReadShape(sr);
    }
}
