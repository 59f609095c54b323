/*
 * Holds the header settings of a .jww drawing, starting from the values of a new drawing, and
 * moves them to or from a JwwArchive in the file's fixed order. Field initializers and the
 * constructor set the defaults. JwwReader.Read creates a fresh header before calling Serialize, so
 * any part an older file lacks keeps these defaults. Serialize works in both directions: each
 * field is passed by ref to one archive call, and JwwReader and JwwWriter open the archive for
 * reading or for writing. The version is handled first and gates later parts at 300 and 420, and
 * the reader and writer check it again at 700 for the images.
 */
using System.Linq;

namespace JwwHelper
{
    /// <summary>
    /// The document part of a .jww file (Jw_cad's CJwwDoc), everything between the "JwwData."
    /// signature and the records, in file order. A new header holds Jw_cad's settings for a new
    /// A3 drawing at 1:1. Colours are COLORREF (0x00BBGGRR), pen and print widths 1/100 mm.
    /// </summary>
    public class JwwHeader
    {
        /// <summary>The version a new file is written as.</summary>
        public const uint CurrentVersion = 700;

        /// <summary>
        /// When reading, this is overwritten from the file before anything else is read. Setting it
        /// below 300 or 420 before writing leaves out the parts gated on those versions, and below
        /// 700 leaves out the images.
        /// </summary>
        public uint m_jwwDataVersion = CurrentVersion;
        /// <summary>ファイルメモ.</summary>
        public string m_strMemo = "";
        /// <summary>図面サイズ: 0 A0 to 4 A4, 8 2A, 9 3A, 10 4A, 11 5A, 12 10m, 13 50m, 14 100m.</summary>
        public int m_nZumen = 3;

        // レイヤグループ・レイヤ状態: 0 hidden, 1 shown only, 2 editable, 3 the one written to.
        public int m_nWriteGLay;
        /// <summary>
        /// Group 0 starts as the one written to (3) and groups 1 to 15 as editable (2). All
        /// per-group arrays must keep 16 entries, because Serialize indexes 0 to 15.
        /// </summary>
        public int[] m_anGLay = Enumerable.Range(0, 16).Select(i => i == 0 ? 3 : 2).ToArray();
        public int[] m_anWriteLay = new int[16];
        /// <summary>縮尺: the scale denominator of each group (100 for 1:100; a negative value -n for n:1).</summary>
        public double[] m_adScale = Enumerable.Repeat(1.0, 16).ToArray();
        public int[] m_anGLayProtect = new int[16];
        /// <summary>
        /// Select builds a separate inner array for each group. A shared array (Enumerable.Repeat
        /// of one array) would make a change to one group's layers show in every group. Layer 0 of
        /// each group starts at 3, the others at 2.
        /// </summary>
        public int[][] m_aanLay = Enumerable.Range(0, 16).Select(_ => Enumerable.Range(0, 16).Select(j => j == 0 ? 3 : 2).ToArray()).ToArray();
        public int[][] m_aanLayProtect = Enumerable.Range(0, 16).Select(_ => new int[16]).ToArray();

        /// <summary>
        /// Kept only so the following fields sit at their file positions; Serialize reads and
        /// writes exactly 14 entries.
        /// </summary>
        public int[] m_anDummy = new int[14];
        // 寸法関係の設定
        public int m_lnSunpou1, m_lnSunpou2, m_lnSunpou3, m_lnSunpou4, m_lnSunpou5;
        /// <summary>
        /// Serialized in its place between the 寸法 settings and m_nMaxDrawWid, like m_anDummy.
        /// </summary>
        public int m_nDummy;
        /// <summary>線描画の最大幅.</summary>
        public int m_nMaxDrawWid = 1;
        // プリンタ出力範囲の原点、倍率、90°回転出力と基準点位置
        public double m_DPPrtGenten_x, m_DPPrtGenten_y;
        public double m_dPrtBairitsu = 1;
        public int m_nPrtSet;
        // 目盛
        public int m_nMemoriMode;
        public double m_dMemoriHyoujiMin = 3;
        public double m_dMemoriX = 10, m_dMemoriY = 10;
        public double m_DpMemoriKijunTen_x, m_DpMemoriKijunTen_y;

        /// <summary>レイヤ名 [group][layer].</summary>
        public string[][] m_aStrLayName = Enumerable.Range(0, 16).Select(_ => Enumerable.Repeat("", 16).ToArray()).ToArray();
        /// <summary>レイヤグループ名.</summary>
        public string[] m_aStrGLayName = Enumerable.Repeat("", 16).ToArray();

        // 日影計算、天空図 (Ver.3.00 on), 2.5D の計算単位
        public double m_dKageLevel, m_dKageIdo = 35;
        public int m_nKage9_15JiFlg;
        public double m_dKabeKageLevel;
        /// <summary>
        /// Stored only for version 300 on. Reading an older file leaves these at 0 and 100.
        /// </summary>
        public double m_dTenkuuZuLevel, m_dTenkuuZuEnkoR = 100;
        public int m_nMMTani3D;

        // 保存時の画面倍率、範囲記憶倍率と基準点
        public double m_dBairitsu = 1, m_DPGenten_x, m_DPGenten_y;
        public double m_dHanniBairitsu = 1, m_DPHanniGenten_x, m_DPHanniGenten_y;
        /// <summary>マークジャンプ 1 to 8 (4 before Ver.3.00, without layer groups): magnification, base point, layer group.</summary>
        public double[] m_dZoomJumpBairitsu = Enumerable.Repeat(1.0, 9).ToArray();
        public double[] m_DPZoomJumpGenten_x = new double[9], m_DPZoomJumpGenten_y = new double[9];
        public int[] m_nZoomJumpGLay = new int[9];

        // 文字の描画状態 (Ver.3.00 on)
        public double m_dDm11, m_dDm12, m_dDm13;
        public int m_lnDm1;
        public double m_dDm21, m_dDm22;
        public double m_dMojiBG;
        public int m_nMojiBG;

        /// <summary>複線間隔.</summary>
        public double[] m_adFukusenSuuchi = new double[10];
        public double m_dRyoygawaFukusenTomeDe;

        /// <summary>色番号ごとの画面表示色 (0 the background), 線幅.</summary>
        public uint[] m_aPenColor = { 0xFFFFFF, 0xFFFF00, 0x000000, 0x00FF00, 0x00FFFF, 0xFF00FF, 0xFF0000, 0x008000, 0x0000FF, 0x808080 };
        /// <summary>
        /// Screen widths start at 1 for all ten pens.
        /// </summary>
        public int[] m_anPenWidth = Enumerable.Repeat(1, 10).ToArray();
        /// <summary>色番号ごとのプリンタ出力色、線幅 (1/100 mm, 0 the thinnest)、実点半径 (mm).</summary>
        public uint[] m_aPrtPenColor = new uint[10];
        public int[] m_anPrtPenWidth = new int[10];
        /// <summary>
        /// GetPointRadius in the converter takes this as a dot radius, so a default point becomes a
        /// marker 0.6 mm across.
        /// </summary>
        public double[] m_adPrtTenHankei = Enumerable.Repeat(0.3, 10).ToArray();

        /// <summary>
        /// 線種パターン by line type number: 32 bits from the most significant one, a set bit
        /// drawn; 2 to 9 the types, 11 to 15 the random lines, 16 to 19 the double-length types.
        /// </summary>
        public uint[] m_alLType = new uint[20];
        public int[] m_anTokushuSenUintDot = new int[20];
        /// <summary>The length of one bit, on screen and in print.</summary>
        public int[] m_anTokushuSenPich = new int[20];
        public int[] m_anPrtTokushuSenPich = new int[20];
        public int[] m_anRandSenWide = new int[20];
        public int[] m_anPrtRandSenWide = new int[20];

        // 描画・印刷の設定、作図時間、2.5D の視点 (Ver.2.23 on)、最終寸法 (Ver.2.25 on)
        public int m_nDrawGamenTen, m_nDrawPrtTen, m_nBitMapFirstDraw, m_nGyakuDraw, m_nGyakuSearch;
        public int m_nColorPrint, m_nLayJunPrint, m_nColJunPrint, m_nPrtRenzoku, m_nPrtKyoutuuGray, m_nPrtDispOnlyNonDraw;
        public int m_lnDrawTime;
        public int m_nEyeInit;
        /// <summary>
        /// These are int and are stored as DWORDs.
        /// </summary>
        public int m_dEye_H_Ichi_1, m_dEye_H_Ichi_2, m_dEye_H_Ichi_3;
        public double m_dEye_Z_Ichi_1, m_dEye_Y_Ichi_1, m_dEye_Z_Ichi_2, m_dEye_Y_Ichi_2, m_dEye_V_Ichi_3;
        public double m_dSenNagasaSunpou, m_dBoxSunpouX, m_dBoxSunpouY, m_dEnHankeiSunpou;
        /// <summary>ソリッドを任意色で書くフラグ、ソリッドの任意色 (Ver.2.30 on).</summary>
        public int m_nSolidNinniColor;
        public uint m_SolidColor = 0x808080;

        /// <summary>
        /// SXF 対応拡張線色 (Ver.4.20 on), colour numbers 100 + n: 1 to 16 the SXF colours, 17
        /// to 256 user-defined ones with a name.
        /// </summary>
        public uint[] m_aPenColor_SXF = new uint[257];
        public int[] m_anPenWidth_SXF = Enumerable.Repeat(1, 257).ToArray();
        public uint[] m_aPrtPenColor_SXF = new uint[257];
        public int[] m_anPrtPenWidth_SXF = new int[257];
        public double[] m_adPrtTenHankei_SXF = Enumerable.Repeat(0.3, 257).ToArray();
        /// <summary>SXF 対応拡張線種 (Ver.4.20 on).</summary>
        public uint[] m_alLType_SXF = new uint[33];
        public int[] m_anTokushuSenUintDot_SXF = new int[33];
        public int[] m_anTokushuSenPich_SXF = new int[33];
        public int[] m_anPrtTokushuSenPich_SXF = new int[33];
        public string[] m_astrUDColorName = Enumerable.Repeat("", 257).ToArray();
        public string[] m_astrUDLTypeName = Enumerable.Repeat("", 33).ToArray();
        public int[] m_anUDLTypeSegment = new int[33];
        /// <summary>
        /// Each user line type has its own array of 10 pitches, serialized in full whatever its
        /// segment count.
        /// </summary>
        public double[][] m_aadUDLTypePitch = Enumerable.Range(0, 33).Select(_ => new double[10]).ToArray();

        /// <summary>文字種 1 to 10: width, height, spacing (paper mm) and colour number.</summary>
        public double[] m_adMojiX = { 0, 2, 2.5, 3, 3.5, 4, 5, 6, 7, 8, 10 };
        public double[] m_adMojiY = { 0, 2, 2.5, 3, 3.5, 4, 5, 6, 7, 8, 10 };
        public double[] m_adMojiD = { 0, 0, 0, 0, 0, 0.5, 0.5, 0.5, 1, 1, 1 };
        public int[] m_anMojiCol = { 0, 1, 1, 2, 2, 2, 3, 3, 4, 4, 5 };
        // 書込み文字、文字位置整理、文字基準点のずれ
        public double m_dMojiSizeX = 3, m_dMojiSizeY = 3, m_dMojiKankaku;
        /// <summary>
        /// These defaults, size 3 × 3, colour 2 and 文字種 3, are the values of entry 3 in the tables
        /// above.
        /// </summary>
        public int m_nMojiColor = 2, m_nMojiShu = 3;
        public double m_dMojiSeiriGyouKan = 5, m_dMojiSeiriSuu = 10;
        public int m_nMojiKijunZureOn;
        public double[] m_adMojiKijunZureX = new double[3], m_adMojiKijunZureY = new double[3];

        /// <summary>
        /// Runs after the field initializers and fills the tables that are awkward to write inline.
        /// </summary>
        public JwwHeader()
        {
            // 点線1, 点線2, 点線3, 一点鎖1, 一点鎖2, 二点鎖1, 二点鎖2, 補助線; the double-length types
            // 16 to 19 repeat 6 to 9 at twice the pitch.
            uint[] types = { 0x88888888, 0xFFF0FFF0, 0xFF00FF00, 0xFFFFF040, 0xFFFFF1F8, 0xFFFF8410, 0xFFFF3E7C, 0xCCCCCCCC };
            // types[n - 2] maps pattern 0 to type 2 and pattern 7 to type 9. Screen and print
            // pitch are both 1.
            for (int n = 2; n <= 9; n++)
            {
                m_alLType[n] = types[n - 2];
                m_anTokushuSenUintDot[n] = 32;
                m_anTokushuSenPich[n] = 1;
                m_anPrtTokushuSenPich[n] = 1;
            }
            // The random lines get no pattern (m_alLType stays 0), only width 5 and pitch 10 on
            // screen and in print.
            for (int n = 11; n <= 15; n++)
            {
                m_anRandSenWide[n] = m_anPrtRandSenWide[n] = 5;
                m_anTokushuSenPich[n] = m_anPrtTokushuSenPich[n] = 10;
            }
            // n - 10 copies the pattern of types 6 to 9; for example, 16 takes type 6's pattern.
            // The pitch of 2 against 1 is what doubles the length.
            for (int n = 16; n <= 19; n++)
            {
                m_alLType[n] = m_alLType[n - 10];
                m_anTokushuSenUintDot[n] = 32;
                m_anTokushuSenPich[n] = m_anPrtTokushuSenPich[n] = 2;
            }
            // SXF standard colours 1 to 16 (black, red, green, blue, yellow, magenta, cyan, white,
            // deep pink, brown, orange, light green, light blue, lavender, light gray, dark gray).
            uint[] sxf = { 0x000000, 0x0000FF, 0x00FF00, 0xFF0000, 0x00FFFF, 0xFF00FF, 0xFFFF00, 0xFFFFFF,
                           0x9314FF, 0x2A2AA5, 0x00A5FF, 0x90EE90, 0xE6D8AD, 0xFAE6E6, 0xD3D3D3, 0xA9A9A9 };
            // sxf[n - 1] puts the first colour at index 1. Index 0 stays 0.
            for (int n = 1; n <= 16; n++)
            {
                m_aPenColor_SXF[n] = sxf[n - 1];
            }
        }

        /// <summary>
        /// Loads or stores the header. The version decides the parts older files lack.
        /// </summary>
        internal void Serialize(JwwArchive ar)
        {
            // Must come first: when reading, it sets m_jwwDataVersion, and v is copied only after
            // it, so the gates below see the file's version and not the default 700.
            ar.HeaderVersion(ref m_jwwDataVersion);
            uint v = m_jwwDataVersion;

            ar.String(ref m_strMemo);
            ar.DWord(ref m_nZumen);

            ar.DWord(ref m_nWriteGLay);
            // Per group, the fields are interleaved: state, written layer, scale, protect, then 16
            // layer state and protect pairs. Reordering them would misread every later field.
            for (int g = 0; g < 16; g++)
            {
                ar.DWord(ref m_anGLay[g]);
                ar.DWord(ref m_anWriteLay[g]);
                ar.Double(ref m_adScale[g]);
                ar.DWord(ref m_anGLayProtect[g]);
                for (int l = 0; l < 16; l++)
                {
                    ar.DWord(ref m_aanLay[g][l]);
                    ar.DWord(ref m_aanLayProtect[g][l]);
                }
            }
            // Always 14 DWORDs, whatever the version.
            for (int n = 0; n < 14; n++) ar.DWord(ref m_anDummy[n]);
            ar.DWord(ref m_lnSunpou1);
            ar.DWord(ref m_lnSunpou2);
            ar.DWord(ref m_lnSunpou3);
            ar.DWord(ref m_lnSunpou4);
            ar.DWord(ref m_lnSunpou5);
            ar.DWord(ref m_nDummy);
            ar.DWord(ref m_nMaxDrawWid);
            ar.Double(ref m_DPPrtGenten_x);
            ar.Double(ref m_DPPrtGenten_y);
            ar.Double(ref m_dPrtBairitsu);
            ar.DWord(ref m_nPrtSet);
            ar.DWord(ref m_nMemoriMode);
            ar.Double(ref m_dMemoriHyoujiMin);
            ar.Double(ref m_dMemoriX);
            ar.Double(ref m_dMemoriY);
            ar.Double(ref m_DpMemoriKijunTen_x);
            ar.Double(ref m_DpMemoriKijunTen_y);

            // Names come in their own pass, group-major, after the dimension and scale settings,
            // not inside the state loop above.
            for (int g = 0; g < 16; g++)
                for (int l = 0; l < 16; l++)
                    ar.String(ref m_aStrLayName[g][l]);
            for (int g = 0; g < 16; g++) ar.String(ref m_aStrGLayName[g]);

            ar.Double(ref m_dKageLevel);
            ar.Double(ref m_dKageIdo);
            ar.DWord(ref m_nKage9_15JiFlg);
            ar.Double(ref m_dKabeKageLevel);
            // Files below version 300 go straight from the wall-shadow level to m_nMMTani3D.
            if (v >= 300)
            {
                ar.Double(ref m_dTenkuuZuLevel);
                ar.Double(ref m_dTenkuuZuEnkoR);
            }
            ar.DWord(ref m_nMMTani3D);

            ar.Double(ref m_dBairitsu);
            ar.Double(ref m_DPGenten_x);
            ar.Double(ref m_DPGenten_y);
            ar.Double(ref m_dHanniBairitsu);
            ar.Double(ref m_DPHanniGenten_x);
            ar.Double(ref m_DPHanniGenten_y);
            // For example, v = 250 gives jumps 1 to 4, each with magnification and base point
            // only. v = 700 gives 1 to 8, each followed by its layer group.
            int jumps = v >= 300 ? 8 : 4;
            for (int n = 1; n <= jumps; n++)
            {
                ar.Double(ref m_dZoomJumpBairitsu[n]);
                ar.Double(ref m_DPZoomJumpGenten_x[n]);
                ar.Double(ref m_DPZoomJumpGenten_y[n]);
                if (v >= 300) ar.DWord(ref m_nZoomJumpGLay[n]);
            }
            // The text drawing state exists only from version 300 on.
            if (v >= 300)
            {
                ar.Double(ref m_dDm11);
                ar.Double(ref m_dDm12);
                ar.Double(ref m_dDm13);
                ar.DWord(ref m_lnDm1);
                ar.Double(ref m_dDm21);
                ar.Double(ref m_dDm22);
                ar.Double(ref m_dMojiBG);
                ar.DWord(ref m_nMojiBG);
            }
            for (int n = 0; n < 10; n++) ar.Double(ref m_adFukusenSuuchi[n]);
            ar.Double(ref m_dRyoygawaFukusenTomeDe);

            // Screen pens are stored as colour and width pairs. Print pens below add the point
            // radius as a third value.
            for (int n = 0; n < 10; n++)
            {
                ar.DWord(ref m_aPenColor[n]);
                ar.DWord(ref m_anPenWidth[n]);
            }
            for (int n = 0; n < 10; n++)
            {
                ar.DWord(ref m_aPrtPenColor[n]);
                ar.DWord(ref m_anPrtPenWidth[n]);
                ar.Double(ref m_adPrtTenHankei[n]);
            }
            for (int n = 2; n <= 9; n++) LineTypeEntry(ar, n);
            // Order here: pattern, screen random width, screen pitch, print random width, print
            // pitch. No UintDot is stored for these types.
            for (int n = 11; n <= 15; n++)
            {
                ar.DWord(ref m_alLType[n]);
                ar.DWord(ref m_anRandSenWide[n]);
                ar.DWord(ref m_anTokushuSenPich[n]);
                ar.DWord(ref m_anPrtRandSenWide[n]);
                ar.DWord(ref m_anPrtTokushuSenPich[n]);
            }
            for (int n = 16; n <= 19; n++) LineTypeEntry(ar, n);

            ar.DWord(ref m_nDrawGamenTen);
            ar.DWord(ref m_nDrawPrtTen);
            ar.DWord(ref m_nBitMapFirstDraw);
            ar.DWord(ref m_nGyakuDraw);
            ar.DWord(ref m_nGyakuSearch);
            ar.DWord(ref m_nColorPrint);
            ar.DWord(ref m_nLayJunPrint);
            ar.DWord(ref m_nColJunPrint);
            ar.DWord(ref m_nPrtRenzoku);
            ar.DWord(ref m_nPrtKyoutuuGray);
            ar.DWord(ref m_nPrtDispOnlyNonDraw);
            ar.DWord(ref m_lnDrawTime);
            ar.DWord(ref m_nEyeInit);
            // These fields are ints, so they go as DWORDs even amid the doubles.
            ar.DWord(ref m_dEye_H_Ichi_1);
            ar.DWord(ref m_dEye_H_Ichi_2);
            ar.DWord(ref m_dEye_H_Ichi_3);
            ar.Double(ref m_dEye_Z_Ichi_1);
            ar.Double(ref m_dEye_Y_Ichi_1);
            ar.Double(ref m_dEye_Z_Ichi_2);
            ar.Double(ref m_dEye_Y_Ichi_2);
            ar.Double(ref m_dEye_V_Ichi_3);
            ar.Double(ref m_dSenNagasaSunpou);
            ar.Double(ref m_dBoxSunpouX);
            ar.Double(ref m_dBoxSunpouY);
            ar.Double(ref m_dEnHankeiSunpou);
            ar.DWord(ref m_nSolidNinniColor);
            ar.DWord(ref m_SolidColor);

            // When an older file is read, this block is skipped and the SXF tables keep their
            // constructor values; the converter's colours for pens 100 and up then come from those
            // defaults.
            if (v >= 420)
            {
                // Inclusive bound: 257 entries, index 0 included, matching the array length.
                for (int n = 0; n <= 256; n++)
                {
                    ar.DWord(ref m_aPenColor_SXF[n]);
                    ar.DWord(ref m_anPenWidth_SXF[n]);
                }
                for (int n = 0; n <= 256; n++)
                {
                    ar.DWord(ref m_aPrtPenColor_SXF[n]);
                    ar.DWord(ref m_anPrtPenWidth_SXF[n]);
                    ar.Double(ref m_adPrtTenHankei_SXF[n]);
                }
                // 33 entries, 0 to 32 inclusive.
                for (int n = 0; n <= 32; n++)
                {
                    ar.DWord(ref m_alLType_SXF[n]);
                    ar.DWord(ref m_anTokushuSenUintDot_SXF[n]);
                    ar.DWord(ref m_anTokushuSenPich_SXF[n]);
                    ar.DWord(ref m_anPrtTokushuSenPich_SXF[n]);
                }
                for (int n = 0; n <= 256; n++) ar.String(ref m_astrUDColorName[n]);
                // Each user line type stores its name, its segment count and then always 10
                // pitches.
                for (int n = 0; n <= 32; n++)
                {
                    ar.String(ref m_astrUDLTypeName[n]);
                    ar.DWord(ref m_anUDLTypeSegment[n]);
                    for (int j = 0; j < 10; j++) ar.Double(ref m_aadUDLTypePitch[n][j]);
                }
            }

            // Starts at 1, so index 0 of each text table is never stored.
            for (int n = 1; n <= 10; n++)
            {
                ar.Double(ref m_adMojiX[n]);
                ar.Double(ref m_adMojiY[n]);
                ar.Double(ref m_adMojiD[n]);
                ar.DWord(ref m_anMojiCol[n]);
            }
            ar.Double(ref m_dMojiSizeX);
            ar.Double(ref m_dMojiSizeY);
            ar.Double(ref m_dMojiKankaku);
            ar.DWord(ref m_nMojiColor);
            ar.DWord(ref m_nMojiShu);
            ar.Double(ref m_dMojiSeiriGyouKan);
            ar.Double(ref m_dMojiSeiriSuu);
            ar.DWord(ref m_nMojiKijunZureOn);
            // All three X offsets come before all three Y offsets.
            for (int n = 0; n < 3; n++) ar.Double(ref m_adMojiKijunZureX[n]);
            for (int n = 0; n < 3; n++) ar.Double(ref m_adMojiKijunZureY[n]);
        }

        /// <summary>
        /// Shared layout for types 2 to 9 and 16 to 19: pattern, UintDot, screen pitch, print
        /// pitch.
        /// </summary>
        private void LineTypeEntry(JwwArchive ar, int n)
        {
            ar.DWord(ref m_alLType[n]);
            ar.DWord(ref m_anTokushuSenUintDot[n]);
            ar.DWord(ref m_anTokushuSenPich[n]);
            ar.DWord(ref m_anPrtTokushuSenPich[n]);
        }
    }
}
