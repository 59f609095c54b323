/*
 * Parses the four header blocks at the start of a jwc stream and keeps what the reader needs:
 * record counts, the form of the sheet scales, the paper size code, the window width and the
 * bounds of the string area. It also holds the tables that turn the file's pen numbers into
 * colours and its line type numbers into host line types. Read expects the stream at its start and
 * leaves it just past the fourth block, where JwcReader carries on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PreCad.Plugin;
using PreCad.Shape.Style;
using CadMath2D;

namespace ExchangeJwc
{
    internal class JwcHeader
    {
        /// <summary>
        /// Each header block occupies 200 bytes of the stream, 800 bytes in all.
        /// </summary>
        private const int JWC_HEADER_SIZE1 = 200;
        private const int JWC_HEADER_SIZE2 = 200;
        private const int JWC_HEADER_SIZE3 = 200;
        private const int JWC_HEADER_SIZE4 = 200;


        /// <summary>
        /// True when sheet scales are stored as 2-byte integers, false when they are 4-byte floats;
        /// set by ReadHeader1 and used by JwcReader.ReadLayerInfo.
        /// </summary>
        public  bool                IntScale;

        /// <summary>
        /// Marks the oldest header form, which has no window width field, so mWindowWidth keeps its
        /// default.
        /// </summary>
        private bool                mOld;
        public  int                 NumLine;
        public  int                 NumArc;
        public  int                 NumString;
        public  int                 NumRMark;
        public  int                 NumVMark;

        private int                 mWriteLayerNumber;
        private int                 mPaperSizeCode;

        /// <summary>
        /// Start and end of the string text area, parsed from hex pairs in the fourth block; their
        /// difference is the byte length JwcReader reads, and each string's offset is made relative
        /// to StringStart.
        /// </summary>
        public  int                 StringStart;
        public  int                 StringEnd;

        public class JwcLayer
        {
            public string   Name;
            public bool     Visibility;
            public JwcLayer( string name = "", bool visibility = true)
            {
                Name = name;
                Visibility = visibility;
            }
        }

        public class JwcLayerGroup
        {
            public string   Name;
            public double   Scale;
            public bool     Visibility;
            public JwcLayerGroup( string name = "", double scale = 1, bool visibility = true )
            {
                Name = name;
                Scale = scale;
                Visibility = visibility;
            }
        }

        public JwcLayer[]           JwcLayers       = Enumerable.Repeat( new JwcLayer(), 256 ).ToArray();
        public JwcLayerGroup[]      JwcLayerGroups  = Enumerable.Repeat( new JwcLayerGroup(), 16 ).ToArray();

        /// <summary>
        /// Divisor in JwcReader's coordinate scale. 518 stays only for the old header form;
        /// otherwise field 30 overwrites it, and TryParse stores 0 when that field does not parse.
        /// </summary>
        public int                  mWindowWidth    = 518;          // for old jwc
        private double              mScaleDenominator = 1;
        private readonly CadPoint   mJWCOrigin      = new CadPoint();

        /// <summary>
        /// Width by height for each entry; GetPaperSize uses indexes 0 to 4 directly and reaches 8
        /// to 14 through its larger codes.
        /// </summary>
        private readonly CadSize[]  mPaperSize      =
                        {   new CadSize(1189, 841 ),
                            new CadSize(841, 594 ),
                            new CadSize(594, 420 ),
                            new CadSize(420, 297 ),
                            new CadSize(297, 210 ),
                            new CadSize(210, 148 ),
                            new CadSize(210, 148 ),
                            new CadSize(148, 105 ),
                            new CadSize(1682, 1189 ),
                            new CadSize(2378, 1682 ),
                            new CadSize(3364, 2378 ),
                            new CadSize(4756, 3364 ),
                            new CadSize(10000, 7071 ),      // 10m  = 10000 x 7071.xとする
                            new CadSize(50000, 35355 ),     // 50m  = 50000 x 35355.5とする
                            new CadSize(100000, 70711 ) };  // 100m = 100000 x 70711.xとする
        /// <summary>
        /// Codes 0 to 4 index the table directly, codes 20, 30, 40, 50, 100, 500 and 1000 map to
        /// entries 8 to 14 in that order, and any other code falls back to entry 3. For example,
        /// code 30 gives 2378 x 1682 and code 7 gives 420 x 297.
        /// </summary>
        public  CadSize GetPaperSize()
        {
            if( mPaperSizeCode < 5 )
                return mPaperSize[mPaperSizeCode];
            else if( mPaperSizeCode == 20 )
                return mPaperSize[8];
            else if( mPaperSizeCode == 30 )
                return mPaperSize[9];
            else if( mPaperSizeCode == 40 )
                return mPaperSize[10];
            else if( mPaperSizeCode == 50 )
                return mPaperSize[11];
            else if( mPaperSizeCode == 100 )
                return mPaperSize[12];
            else if( mPaperSizeCode == 500 )
                return mPaperSize[13];
            else if( mPaperSizeCode == 1000 )
                return mPaperSize[14];
            else
                return mPaperSize[3];
        }
        /// <summary>
        /// Colours for pens 1 to 6 in order; ConvertColor subtracts one to index the array.
        /// </summary>
        public int[]   mPenColors  =
                        {   0xFF00_FFFF.ToInt(),  /* 青 */
                            0xFF00_0000.ToInt(),  /* 黒 */
                            0xFF00_FF00.ToInt(),  /* 緑 */
                            0xFFFF_FF00.ToInt(),  /* 黄 */
                            0xFFFF_00FF.ToInt(),  /* 赤紫 */
                            0xFF00_00FF.ToInt() };/* 青紫 */
        /// <summary>
        /// Pens 1 to 6 take their table colour, and every other value, including 0 and 7, becomes
        /// 0xFF00_0000; for example, pen 3 yields mPenColors[2], 0xFF00_FF00.
        /// </summary>
        public int ConvertColor( int pen )
        {
            return pen is >0 and <7 ? mPenColors[pen - 1] : 0xFF00_0000.ToInt();
        }
        /// <summary>
        /// Dash patterns for line type numbers 2 to 8, where entry i serves type i + 2; each is
        /// matched to the nearest host line type rather than used directly.
        /// </summary>
        public float[][]   mDotPattern =
                        {   new[]{ 1.25f, 1.25f },
                            new[]{ 2.5f, 2.5f },
                            new[]{ 3.75f, 1.25f },
                            new[]{ 3.75f, 1.25f, 1.25f, 1.25f },
                            new[]{ 6.25f, 2.5f, 2.5f, 2.5f },
                            new[]{ 3.25f, 1.25f, 1.25f, 1.25f, 1.25f, 1.25f },
                            new[]{ 8f, 2.5f, 1.25f, 2.5f, 1.25f, 2.5f } };
        /// <summary>
        /// Built on the first ConvertLineStyle call and reused for the rest of this header's
        /// lifetime.
        /// </summary>
        private Dictionary<int, LineType> mJtoPLineTypeTable;
        /// <summary>
        /// Types 2 to 8 use the patterns above, type 9 reuses the first pattern, and any other
        /// number, such as 0 or 1, maps to solid. For example, type 5 becomes the nearest match for
        /// { 3.75, 1.25, 1.25, 1.25 }.
        /// </summary>
        public LineType ConvertLineStyle( IImportPluginHost host, int typ )
        {
            if( mJtoPLineTypeTable == null )
            {
                mJtoPLineTypeTable = new();
                for( int i = 0; i < mDotPattern.Length; i++ )
                {
                    var type = LineTypeManager.GetNearLineType( mDotPattern[i] );
                    mJtoPLineTypeTable[i + 2] = type;
                }
                mJtoPLineTypeTable[9] = LineTypeManager.GetNearLineType( mDotPattern[0] );
            }
            return mJtoPLineTypeTable.GetValueOrDefault( typ, LineTypeManager.LineTypeSolid );
        }
        /// <summary>
        /// Pen 7 or line type 9 marks a line that JwcReader.SetLineStyle gives the
        /// ATTR_LINE_TYPE_SCALE_IGNORE flag.
        /// </summary>
        public bool IsAdditionalLine( int pen, int typ )
        {
            return pen == 7 || typ == 9;
        }


        /// <summary>
        /// The blocks must be read in this order, because each reader assumes the stream sits at
        /// the start of its own block.
        /// </summary>
        public void Read( Stream fs )
        {
            ReadHeader1( fs );
            ReadHeader2( fs );
            ReadHeader3( fs );
            ReadHeader4( fs );
        }
        private void ReadHeader1( Stream fs )
        {
            // The block starts with two 20-byte ASCII fields, a signature and then a form marker;
            // the remaining 160 bytes are skipped.
            byte[] buf = new byte[20];
            _ = fs.Read( buf, 0, 20 );
            var s1 = Encoding.ASCII.GetString( buf );
            if( s1 != "jw_cad(c)data......." )
                throw new FileFormatException( "error : not jwc file" );
            _ = fs.Read( buf, 0, 20 );
            var s2 = Encoding.ASCII.GetString( buf );
            // The form marker decides whether sheet scales are integers or floats and whether this
            // is the old form; an unknown marker aborts the import with FileFormatException.
            switch( s2 )
            {
                case "a.f.m...............":
                    IntScale = false;
                    break;
                case "a...m...............":
                    IntScale = true;
                    break;
                case "a...................":
                    IntScale = true;
                    mOld = true;
                    break;
                default:
                    throw new FileFormatException( "error : header1" );
            }
            _ = fs.Seek( 160, SeekOrigin.Current );
        }

        private void ReadHeader2( Stream fs )
        {
            var buf = new byte[JWC_HEADER_SIZE2];

            _ = fs.Read( buf, 0, JWC_HEADER_SIZE2 );
            // Shift_JIS text of comma-separated fields, decodable only after JwcReader.Read has
            // registered the code-page provider. A field that does not parse is stored as 0, while
            // too few fields throw IndexOutOfRangeException.
            var items = Encoding.GetEncoding( "Shift_JIS" ).GetString( buf ).Split( "," );
            int.TryParse( items[0], out NumLine );
            int.TryParse( items[1], out NumArc );
            int.TryParse( items[2], out NumString );
            int.TryParse( items[3], out NumRMark );
            int.TryParse( items[4], out NumVMark );
            double.TryParse( items[9], out mScaleDenominator );
            int.TryParse( items[10], out mWriteLayerNumber );
            int.TryParse( items[11], out mPaperSizeCode );
            double.TryParse( items[14], out double x );
            double.TryParse( items[15], out double y );
            mJWCOrigin.X = x;
            mJWCOrigin.Y = y;
            // Only the newer forms carry the window width, at field 30.
            if( !mOld )
                int.TryParse( items[30], out mWindowWidth );
        }
        private void ReadHeader3( Stream fs )
        {
            // The third block holds nothing this reader uses and is skipped whole.
            _ = fs.Seek( 200, SeekOrigin.Current );
        }

        private void ReadHeader4( Stream fs )
        {
            var buf = new byte[JWC_HEADER_SIZE4];

            _ = fs.Read( buf, 0, JWC_HEADER_SIZE4 );
            // The first two fields give the start and end of the string area, each written as two
            // hex numbers separated by a colon.
            var items = Encoding.GetEncoding( "Shift_JIS" ).GetString( buf ).Split( "," );
            var str1 = items[0].Split( ":" );
            var str2 = items[1].Split( ":" );
            // The pair combines as first * 16 + second, so "1A:3" gives 26 * 16 + 3 = 419; a
            // malformed field makes Convert.ToInt32 throw FormatException.
            var ss = Convert.ToInt32( str1[0], 16 ) * 16 + Convert.ToInt32( str1[1], 16 );
            var se = Convert.ToInt32( str2[0], 16 ) * 16 + Convert.ToInt32( str2[1], 16 );
            StringStart = ss;
            StringEnd = se;
        }
    }
}
