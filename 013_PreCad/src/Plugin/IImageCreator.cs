/*
 * Renders a given document rectangle at a chosen dpi and background colour, either to a Bitmap or
 * to a Metafile of the requested EMF type.
 */
namespace PreCad.Plugin;

public interface IImageCreator
{
    System.Drawing.Bitmap CreateBitmap(CadMath2D.CadRect rect, int dpi, System.Drawing.Color background,
        bool blackAndWhite, bool smoothing);

    System.Drawing.Imaging.Metafile
        CreateMetafile(CadMath2D.CadRect rect, int dpi, System.Drawing.Color background, bool blackAndWhite,
            System.Drawing.Imaging.EmfType emfType);
}
