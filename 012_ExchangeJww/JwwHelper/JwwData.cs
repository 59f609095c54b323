using System.Collections.Generic;

namespace JwwHelper
{
    /// <summary>
    /// One record of a drawing (Jw_cad's CData): the attributes every shape has. Coordinates of
    /// the records are real-size millimetres of their layer group (the drawing is at 1/scale on
    /// the paper, the paper centre at 0,0), text sizes are paper millimetres.
    /// </summary>
    public abstract class JwwData
    {
        /// <summary>曲線属性番号: records of one curve share a number (0 = none).</summary>
        public int m_lGroup;
        /// <summary>線種番号: 1 solid, 2 to 9 the header's line types (9 the auxiliary type), 11 to 15 random lines, 16 to 19 double-length types.</summary>
        public int m_nPenStyle = 1;
        /// <summary>線色番号: 1 to 9 the header's pens (0 background), 100 on the SXF colours 100 + n.</summary>
        public int m_nPenColor = 2;
        /// <summary>線色幅: the line width in 1/100 mm for this record, 0 = the pen's width (Ver.3.51 on).</summary>
        public int m_nPenWidth;
        /// <summary>レイヤ番号 0 to 15.</summary>
        public int m_nLayer;
        /// <summary>レイヤグループ番号 0 to 15.</summary>
        public int m_nGLayer;
        /// <summary>属性フラグ.</summary>
        public int m_sFlg;

        /// <summary>
        /// The MFC class name the record is stored under.
        /// </summary>
        internal abstract string ClassName { get; }

        internal virtual void Serialize(JwwArchive ar)
        {
            ar.DWord(ref m_lGroup);
            ar.Byte(ref m_nPenStyle);
            ar.Word(ref m_nPenColor);
            if (ar.Version >= 351) ar.Word(ref m_nPenWidth);
            ar.Word(ref m_nLayer);
            ar.Word(ref m_nGLayer);
            ar.Word(ref m_sFlg);
        }

        /// <summary>
        /// The record stored under an MFC class name, null for a name no record has.
        /// </summary>
        internal static JwwData? Create(string className) => className switch
        {
            "CDataSen" => new JwwSen(),
            "CDataEnko" => new JwwEnko(),
            "CDataTen" => new JwwTen(),
            "CDataMoji" => new JwwMoji(),
            "CDataSolid" => new JwwSolid(),
            "CDataBlock" => new JwwBlock(),
            "CDataSunpou" => new JwwSunpou(),
            "CDataList" => new JwwDataList(),
            _ => null,
        };
    }

    /// <summary>
    /// 線: a line from start to end.
    /// </summary>
    public class JwwSen : JwwData
    {
        public double m_start_x, m_start_y, m_end_x, m_end_y;

        internal override string ClassName => "CDataSen";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            ar.Double(ref m_start_x);
            ar.Double(ref m_start_y);
            ar.Double(ref m_end_x);
            ar.Double(ref m_end_y);
        }
    }

    /// <summary>
    /// 円弧: a circle, arc, ellipse or elliptic arc. The point at parameter angle t is the centre
    /// plus (r cos t, r·flatness sin t) turned by the tilt; the arc runs counter-clockwise from
    /// the start angle through the sweep. Angles are radians.
    /// </summary>
    public class JwwEnko : JwwData
    {
        /// <summary>The centre.</summary>
        public double m_start_x, m_start_y;
        /// <summary>半径.</summary>
        public double m_dHankei;
        /// <summary>開始角.</summary>
        public double m_radKaishiKaku;
        /// <summary>円弧角 (the sweep).</summary>
        public double m_radEnkoKaku;
        /// <summary>傾き角 (the ellipse's tilt).</summary>
        public double m_radKatamukiKaku;
        /// <summary>扁平率 (minor to major radius, 1 for a circle).</summary>
        public double m_dHenpeiRitsu = 1;
        /// <summary>全円フラグ: not 0 for a whole circle or ellipse.</summary>
        public int m_bZenEnFlg;

        internal override string ClassName => "CDataEnko";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            ar.Double(ref m_start_x);
            ar.Double(ref m_start_y);
            ar.Double(ref m_dHankei);
            ar.Double(ref m_radKaishiKaku);
            ar.Double(ref m_radEnkoKaku);
            ar.Double(ref m_radKatamukiKaku);
            ar.Double(ref m_dHenpeiRitsu);
            ar.DWord(ref m_bZenEnFlg);
        }
    }

    /// <summary>
    /// 点: a point. A record with line type 100 is a symbol point and also holds its code,
    /// rotation and magnification.
    /// </summary>
    public class JwwTen : JwwData
    {
        public double m_start_x, m_start_y;
        /// <summary>仮点: not 0 for a temporary point, which is not printed.</summary>
        public int m_bKariten;
        public int m_nCode;
        public double m_radKaitenKaku;
        public double m_dBairitsu = 1;

        internal override string ClassName => "CDataTen";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            ar.Double(ref m_start_x);
            ar.Double(ref m_start_y);
            ar.DWord(ref m_bKariten);
            if (m_nPenStyle == 100)
            {
                ar.DWord(ref m_nCode);
                ar.Double(ref m_radKaitenKaku);
                ar.Double(ref m_dBairitsu);
            }
        }
    }

    /// <summary>
    /// 文字: one line of text from its bottom-left corner (start) to the end of its base line.
    /// A text starting with "^@BM" places an image instead: "^@BM" path "," width "," height,
    /// the start being the image's bottom-left corner.
    /// </summary>
    public class JwwMoji : JwwData
    {
        /// <summary>Added to the text kind of an italic text.</summary>
        public const int MojiShuItalic = 10000;
        /// <summary>Added to the text kind of a bold text.</summary>
        public const int MojiShuBold = 20000;
        /// <summary>The start of the text of an image record.</summary>
        public const string ImagePrefix = "^@BM";

        public double m_start_x, m_start_y, m_end_x, m_end_y;
        /// <summary>文字種: 1 to 10 the header's text kinds, 11 a free size; plus the italic and bold marks.</summary>
        public int m_nMojiShu = 11;
        /// <summary>文字幅, 文字高さ and 文字間隔 (paper mm).</summary>
        public double m_dSizeX, m_dSizeY, m_dKankaku;
        /// <summary>角度 (degrees).</summary>
        public double m_degKakudo;
        /// <summary>書体: a name starting with "@" writes the text vertically.</summary>
        public string m_strFontName = "";
        public string m_string = "";

        internal override string ClassName => "CDataMoji";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            ar.Double(ref m_start_x);
            ar.Double(ref m_start_y);
            ar.Double(ref m_end_x);
            ar.Double(ref m_end_y);
            ar.DWord(ref m_nMojiShu);
            ar.Double(ref m_dSizeX);
            ar.Double(ref m_dSizeY);
            ar.Double(ref m_dKankaku);
            ar.Double(ref m_degKakudo);
            ar.String(ref m_strFontName);
            ar.String(ref m_string);
        }
    }

    /// <summary>
    /// ソリッド: a filled quadrilateral start, end, point 2, point 3 (a triangle repeats point 2).
    /// Colour 10 is a colour of its own (m_Color, a COLORREF 0x00BBGGRR).
    /// </summary>
    public class JwwSolid : JwwData
    {
        /// <summary>The pen colour number of a solid that has its own colour.</summary>
        public const int OwnColor = 10;

        public double m_start_x, m_start_y, m_end_x, m_end_y;
        public double m_DPoint2_x, m_DPoint2_y, m_DPoint3_x, m_DPoint3_y;
        public uint m_Color;

        internal override string ClassName => "CDataSolid";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            ar.Double(ref m_start_x);
            ar.Double(ref m_start_y);
            ar.Double(ref m_end_x);
            ar.Double(ref m_end_y);
            ar.Double(ref m_DPoint2_x);
            ar.Double(ref m_DPoint2_y);
            ar.Double(ref m_DPoint3_x);
            ar.Double(ref m_DPoint3_y);
            if (m_nPenColor == OwnColor) ar.DWord(ref m_Color);
        }
    }

    /// <summary>
    /// ブロック: an insertion of the block definition numbered m_nNumber: its records magnified,
    /// then turned, then moved to the base point.
    /// </summary>
    public class JwwBlock : JwwData
    {
        public double m_DPKijunTen_x, m_DPKijunTen_y;
        public double m_dBairitsuX = 1, m_dBairitsuY = 1;
        public double m_radKaitenKaku;
        public int m_nNumber;

        internal override string ClassName => "CDataBlock";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            ar.Double(ref m_DPKijunTen_x);
            ar.Double(ref m_DPKijunTen_y);
            ar.Double(ref m_dBairitsuX);
            ar.Double(ref m_dBairitsuY);
            ar.Double(ref m_radKaitenKaku);
            ar.DWord(ref m_nNumber);
        }
    }

    /// <summary>
    /// 寸法: a dimension line and its text; from Ver.4.20 also the SXF parts (extension lines and
    /// points), which are stored whatever the SXF mode.
    /// </summary>
    public class JwwSunpou : JwwData
    {
        public JwwSen m_Sen = new();
        public JwwMoji m_Moji = new();
        public int m_bSxfMode;
        public JwwSen m_SenHo1 = new(), m_SenHo2 = new();
        public JwwTen m_Ten1 = new(), m_Ten2 = new(), m_Ten3 = new(), m_Ten4 = new();
        public JwwTen m_TenHo1 = new(), m_TenHo2 = new();

        internal override string ClassName => "CDataSunpou";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            // The parts are serialized in place, without object tags.
            m_Sen.Serialize(ar);
            m_Moji.Serialize(ar);
            if (ar.Version >= 420)
            {
                ar.Word(ref m_bSxfMode);
                m_SenHo1.Serialize(ar);
                m_SenHo2.Serialize(ar);
                m_Ten1.Serialize(ar);
                m_Ten2.Serialize(ar);
                m_Ten3.Serialize(ar);
                m_Ten4.Serialize(ar);
                m_TenHo1.Serialize(ar);
                m_TenHo2.Serialize(ar);
            }
        }
    }

    /// <summary>
    /// ブロック定義: a named block whose records (in the block's own coordinates, 0,0 being the
    /// base point) the insertions with the same number place.
    /// </summary>
    public class JwwDataList : JwwData
    {
        public int m_nNumber;
        /// <summary>参照フラグ: not 0 while an insertion uses the block.</summary>
        public int m_bReffered;
        /// <summary>作成時間 (seconds since 1970).</summary>
        public uint m_time;
        public string m_strName = "";
        public List<JwwData> m_DataList = new();

        internal override string ClassName => "CDataList";

        internal override void Serialize(JwwArchive ar)
        {
            base.Serialize(ar);
            ar.DWord(ref m_nNumber);
            ar.DWord(ref m_bReffered);
            ar.DWord(ref m_time);
            ar.String(ref m_strName);
            ar.ObList(m_DataList);
        }
    }
}
