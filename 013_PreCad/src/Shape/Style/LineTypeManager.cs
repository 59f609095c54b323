/*
 * Holds the fixed catalog of named line types and matches raw dash/gap length arrays against it.
 * GetLineType looks a type up by its Name. GetNearLineType and GetNearLinePattern match in the two
 * directions: each cuts a pattern to its shortest repeating period with GetSinglePattern and keeps
 * only candidates whose period has the same number of values. Each candidate is scored with
 * Correlation3, which scales one pattern to the other's total length and tries every dash-aligned
 * rotation. The lowest score wins.
 */
using CadMath2D;
using PreCad.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using PreCad.Utility;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 線種クラスの簡易スタイル
    /// </summary>
    public static class LineTypeManager
    {
        /// <summary>
        /// 線種
        /// </summary>
        public static readonly LineType LineTypeSolid            = new SolidLineType("solid", Resources.LineTypeName_Solid);
        /// <summary>
        /// Each array lists dash and gap lengths in turn, starting with a dash. The matching code
        /// treats even indexes as dashes and odd ones as gaps, and rotates only by whole pairs, so
        /// a new pattern should keep an even count and open with a dash.
        /// </summary>
        public static readonly LineType LineTypeDashed           = new DashLineType("dashed", Resources.LineTypeName_Dashed, [12, 3]);
        public static readonly LineType LineTypeDashSpaced       = new DashLineType("dash_space",Resources.LineTypeName_DashSpace, [12, 12]);
        public static readonly LineType LineTypeCenter           = new DashLineType("center", Resources.LineTypeName_Center, [24, 3, 7, 3]);
        public static readonly LineType LineTypePhantom          = new DashLineType("phantom", Resources.LineTypeName_Phantom, [24, 3, 7, 3, 7, 3]);
        public static readonly LineType LineTypeLongDashDot      = new DashLineType("long-dash_dot", Resources.LineTypeName_LongDashDot, [24, 3, 0.5f, 3]);
        public static readonly LineType LineTypeLongDash2Dot     = new DashLineType("long-dash_2dot", Resources.LineTypeName_LongDash2Dot, [24, 3, 0.5f, 3, 0.5f, 3]);
        public static readonly LineType LineTypeLongDash3Dot     = new DashLineType("long-dash_3dot", Resources.LineTypeName_LongDash3Dot, [24, 3, 0.5f, 3, 0.5f, 3, 0.5f, 3]);
        public static readonly LineType LineTypeDot              = new DashLineType("dot", Resources.LineTypeName_Dot, [0.5f, 3]);
        public static readonly LineType LineTypeDashDot          = new DashLineType("dash_dot", Resources.LineTypeName_DashDot, [12, 3, 0.5f, 3]);
        public static readonly LineType LineType2DashDot         = new DashLineType("2dash_dot", Resources.LineTypeName_2DashDot, [12, 3, 12, 3, 0.5f, 3]);
        public static readonly LineType LineTypeDash2Dot         = new DashLineType("dash_2dot", Resources.LineTypeName_Dash2Dot, [12, 3, 0.5f, 3, 0.5f, 3]);
        public static readonly LineType LineType2Dash2Dot        = new DashLineType("2dash_2dot", Resources.LineTypeName_2Dash2Dot, [12f, 3f, 12f, 3f, 0.5f, 3f, 0.5f, 3f]);
        public static readonly LineType LineTypeDash3Dot         = new DashLineType("dash_3dot", Resources.LineTypeName_Dash3Dot, [12f, 3f, 0.5f, 3f, 0.5f, 3f, 0.5f, 3f]);
        public static readonly LineType LineType2Dash3Dot        = new DashLineType("2dash_3dot", Resources.LineTypeName_2Dash3Dot, [12f, 3f, 12f, 3f, 0.5f, 3f, 0.5f, 3f, 0.5f, 3f]);

        /// <summary>
        /// Static field initializers run in textual order, so this list must stay below the fields
        /// it collects or its entries would be null. Its order is also the order GetLineType
        /// searches and the order that breaks ties in nearest matching.
        /// </summary>
        public static readonly List<LineType> LineTypeList = new List<LineType>
        {
            LineTypeSolid,
            LineTypeDashed,
            LineTypeCenter,
            LineTypePhantom,
            LineTypeDashSpaced,
            LineTypeDot,
            LineTypeLongDashDot,
            LineTypeLongDash2Dot,
            LineTypeLongDash3Dot,
            LineTypeDashDot,
            LineType2DashDot,
            LineTypeDash2Dot,
            LineType2Dash2Dot,
            LineTypeDash3Dot,
            LineType2Dash3Dot,
        };

        /// <summary>
        /// These two are kept out of LineTypeList, so GetLineType and the nearest-type matching
        /// never return them; UiLineTypeManager appends them for its own list.
        /// </summary>
        internal static readonly LineType ConstructionLineType = new ConstructionLineType();
        internal static readonly LineType ByLayerLineType = new ByLayerLineType();

        /// <summary>
        /// 線種検索
        /// </summary>
        /// <param name="name">線種名</param>
        /// <returns></returns>
        public static LineType? GetLineType(string name)
        {
            // Name is compared with string equality, so case matters; the first match is returned,
            // or null when nothing matches.
            return LineTypeList.Find(a => a.Name == name);
        }

        /// <summary>
        /// ライン実行値から線種を求める
        /// </summary>
        /// <param name="pat">線種実行値</param>
        /// <returns>線種</returns>
        /// <remarks>
        /// 線種判定はとても簡易的なロジック。
        /// 細かな判定を行う場合はこのクラスを使用せず、２Ｄ描画処理で対応するほうがいい
        /// </remarks>
        public static LineType GetNearLineType(IReadOnlyList<float> pat)
        {
            // Solid is the fallback both for input under two values and when no catalog pattern
            // has the same period length, since the loop below then never runs.
            var rt = LineTypeSolid;
            if (pat.Count < 2)
            {
                return rt;
            }

            //入力値サイズ削減
            float[] singlePat = GetSinglePattern(pat);

            //比較用線種リスト
            var typeList = GetSameSizeLineTypeList(singlePat);

            double distance = double.MaxValue;
            for (int i = 0; i < typeList.Count; i++)
            {
                var (_, empty) = typeList[i];

                // Example: input [24,6] scores 0 against dashed [12,3], 7.2+7.2 = 14.4 against
                // [12,12] and 2.3+2.3 = 4.6 against dot [0.5,3], so dashed is returned. On an
                // equal score the strict comparison keeps the earlier list entry.
                double a = Correlation3(singlePat, empty, 1);
                if (distance > a)
                {
                    distance = a;
                    rt = typeList[i].Item1;
                }
            }
            return rt;
        }

        /// <summary>
        /// Works in the opposite direction to GetNearLineType: returns the index in patterns of the
        /// raw pattern closest to t's, or -1 when t is not a dash type, its pattern has fewer than
        /// two values, or no entry reduces to the same period length.
        /// </summary>
        public static int GetNearLinePattern(LineType t, IReadOnlyList<IReadOnlyList<float>> patterns)
        {
            int rt = -1;
            if (t is not DashLineType dt)
            {
                return rt;
            }

            if (dt.Pattern.Length < 2)
            {
                return rt;
            }

            //入力値サイズ削減
            float[] singlePat = GetSinglePattern(dt.Pattern);

            //比較用線種リスト
            List<(float[], int)> typeList = new List<(float[], int)>();
            for (int i = 0; i < patterns.Count; i++)
            {
                float[] a = GetSinglePattern(patterns[i]);
                // Only equal period lengths are compared, because Correlation3 walks both arrays
                // by the length of its first one.
                if (a.Length == singlePat.Length)
                {
                    typeList.Add((a, i));
                }
            }

            double distance = double.MaxValue;
            for (int i = 0; i < typeList.Count; i++)
            {
                var (emp, _) = typeList[i];

                double a = Correlation3(singlePat, emp, 1);
                if (distance > a)
                {
                    distance = a;
                    // Item2 is the index in the caller's patterns, not the position in the
                    // filtered list.
                    rt = typeList[i].Item2;
                }
            }
            return rt;
        }


        /// <summary>
        /// ライン実行値の単一パターン抽出
        /// </summary>
        /// <param name="pat"></param>
        /// <returns></returns>
        /// <remarks>
        /// [12,3] or [12,3,0.5,3] などの２つの値で繰り返しパターンは
        /// 入り切れ、切れ入りはない場合は抽出できるがそれ以外は対応していない
        /// </remarks>
        static private float[] GetSinglePattern(IReadOnlyList<float> pat)
        {
            //入力の余剰部分削除
            int size = pat.Count;
            //対象ラインの繰り返しパターンを検索
            int patSize = size;
            // Tries even shifts 2, 4, ... below the length and takes the first under which every
            // value matches the value that far ahead, wrapping round. Example: [12,3,12,3] matches
            // under shift 2, so its period is 2; [24,3,7,3] fails at once (24 against 7).
            for (int i = 2; i < size; i += 2)
            {
                bool hit = true;
                for (int j = 0; j < size; j++)
                {
                    // Relative tolerance of 15% against pat[j]: 12 against 13.5 gives 0.125 and
                    // passes, while 12 against 14 gives about 0.167 and fails.
                    hit = Math.Abs((pat[j] - pat[(j + i) % size]) / pat[j]) < 0.15;
                    if (!hit)
                    {
                        break;
                    }
                }
                if (hit)
                {
                    // The smallest matching shift wins, so [12,3,12,3,12,3] gives [12,3]. When no
                    // shift matches, or a two-value input skips the loop, patSize stays the full
                    // length.
                    patSize = i;
                    break;
                }
            }

            // Only the first period is copied; everything after it is dropped.
            float[] rt = new float[patSize];
            for (int i = 0; i < patSize; i++)
            {
                rt[i] = pat[i];
            }
            return rt;
        }

        /// <summary>
        /// ライン実行値のサイズが同じ線種リストを作る
        /// </summary>
        /// <param name="pat">線種比較パターン</param>
        /// <returns>比較用線種リスト</returns>
        static private List<(DashLineType, float[])> GetSameSizeLineTypeList(IReadOnlyList<float> pat)
        {
            // Reduces every dash type in LineTypeList on each call and keeps, in list order, those
            // whose period has as many values as pat. For a period of two these are
            // LineTypeDashed, LineTypeDashSpaced and LineTypeDot.
            List<(DashLineType, float[])> rt = new List<(DashLineType, float[])>();
            foreach (var item in LineTypeList)
            {
                if (item is DashLineType d)
                {
                    float[] singlePat = GetSinglePattern(d.Pattern);
                    if (singlePat.Length == pat.Count)
                    {
                        rt.Add((d, singlePat));
                    }
                }
            }
            return rt;
        }
        static private void NormalizePattern(float[] pat)
        {
            float sum = pat.Sum();
            for (int i = 0; i < pat.Length; i++)
            {
                pat[i] /= sum;
            }
        }

        static private void FillPat(float[] dst, IReadOnlyList<float> src, int size)
        {
            int n = src.Count;
            for (int i = 0; i < size; i++)
            {
                dst[i] = src[i % n];
            }
        }

        /// <summary>
        /// Scores how far p1 is from p2 as a sum of absolute differences, where smaller is closer.
        /// p1 is first scaled to p2's total length, so overall size does not count; scale
        /// multiplies on top, and both callers pass 1.
        /// </summary>
        static private double Correlation3(float[] p1, float[] p2, float scale)
        {
            float eps = 1f;
            float min = float.MaxValue;
            int size = p1.Length;

            float sp = 0;
            float se = 0;
            // Steps by pairs over p1's length; eps is 1, so gaps weigh the same as dashes.
            for (int i = 0; i < size; i += 2)
            {
                sp += p1[i];
                sp += p1[i + 1] * eps;
                se += p2[i];
                se += p2[i + 1] * eps;
            }
            // Example: p1 [24,6] totals 30 and p2 [12,3] totals 15, so ss is 0.5 and p1 becomes
            // [12,3].
            float ss = se / sp;


            // Rotates p2 by whole pairs only, so dashes line up with dashes; [12,3,0.5,3] is also
            // compared as [0.5,3,12,3].
            for (int i = 0; i < size; i += 2)
            {
                float sum = 0;
                for (int j = 0; j < size; j += 2)
                {
                    sum += Math.Abs(p1[j] * scale * ss - p2[(j + i) % size]);
                    sum += Math.Abs(p1[j + 1] * scale * ss - p2[(j + i + 1) % size]) * eps;
                }
                if (min > sum)
                {
                    min = sum;
                }
            }

            // The best rotation's sum, in p2's length units; 0 means the same shape up to scale
            // and rotation.
            return min;
        }

        /// <summary>
        /// カブ相似度比較
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        /// <remarks>線種の相似度比較のためだけに作成したもので使用は非推奨</remarks>
        static private double Correlation2(float[] p1, float[] p2, int size)
        {
            //線種比較用の方形波を作る
            int GetWave(float[] p, float x)
            {
                float sum = 0;
                for (int i = 0; i < p.Length - 1; i++)
                {
                    sum += p[i];
                    if (x < sum)
                    {
                        return 1 - 2 * (i & 1);
                    }
                }
                return 0;
            }


            float max = float.MinValue;

            //方形波を生成するときの分解キザミ幅
            int size2 = size * 8;

            //作業用データ
            float[] pc = new float[size];

            for (int i = 0; i < size; i += 2)
            {
                //作業用ラインバッファにライン実行値のコピー
                //実行値を１ブロックをシフトして方形波パターンにしているのでコピーが必要
                for (int j = 0; j < size; j++)
                {
                    pc[j] = p2[(j + i) % size];
                }

                //方形波データを作って相関値（類感度）を求める
                float sum = 0;
                for (int j = 0; j < size2; j++)
                {
                    float x1 = (float)j / size2;


                    float wx = GetWave(pc, x1);
                    float wy = GetWave(p1, x1);
                    sum += wx * wy;
                }
                if (max < sum)
                {
                    max = sum;
                }
            }

            return max;
        }
    }
}
