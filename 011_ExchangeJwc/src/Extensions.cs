/*
 * Extension helpers that write style values onto a CadShape as attributes under fixed integer
 * keys, read the line and text colours back as nullable ints, and bit-cast uint colour literals to
 * the int form that colours are stored in.
 */
using PreCad.Shape;

namespace ExchangeJwc
{
    internal static class Extensions
    {
        public static void SetLineColor( this CadShape s, int color )
        {
            // Each setter declares its own key constant, and the matching getter repeats the same
            // value, so a key change has to be made in both places.
            const int ATTR_LINE_COLOR = 101;
            s.SetAttribute( ATTR_LINE_COLOR, color );
        }
        public static void SetLineWidth( this CadShape s, float width )
        {
            const int ATTR_LINE_WIDTH = 102;
            s.SetAttribute( ATTR_LINE_WIDTH, width );
        }
        public static void SetLineType( this CadShape s, string name )
        {
            const int ATTR_LINE_TYPE = 103;
            s.SetAttribute( ATTR_LINE_TYPE, name );
        }
        public static void SetFillColor( this CadShape s, int color )
        {
            const int ATTR_FILLSTYLE = 2001;
            // Fill is stored as a FillSolid style object built from the colour, not as the raw
            // int, so whoever reads this attribute gets the style object.
            var fillStyle = new PreCad.Shape.Style.FillSolid( color );
            s.SetAttribute( ATTR_FILLSTYLE, fillStyle );
        }
        public static void SetTextColor( this CadShape s, int color )
        {
            const int ATTR_TEXT_COLOR = 301;
            s.SetAttribute( ATTR_TEXT_COLOR, color );
        }
        
        public static int? GetLineColor( this CadShape s )
        {
            const int ATTR_LINE_COLOR = 101;
            var color = s.GetAttribute( ATTR_LINE_COLOR );
            // Returns null when the attribute is absent or holds anything other than a boxed int,
            // for example a float stored under the same key.
            return color is int ? (int)color : null;
        }
        public static int? GetTextColor( this CadShape s )
        {
            const int ATTR_TEXT_COLOR = 301;
            var color = s.GetAttribute( ATTR_TEXT_COLOR );
            return color is int ? (int)color : null;
        }

        /// <summary>
        /// Reinterprets the bits of an ARGB literal such as 0xFF00_0000 as the signed int that
        /// colours are stored in.
        /// </summary>
        public static int ToInt( this uint value )
        {
            // unchecked makes values above int.MaxValue wrap instead of throwing in a checked
            // context: 0xFF00_0000 (4278190080) becomes -16777216.
            return unchecked( (int)value );
        }
    }
}
