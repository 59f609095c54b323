/*
 * Helpers shared by the jww conversion code. Extension methods store line, fill and text styling
 * on a shape as numbered attributes. A table maps jww paper size codes to sizes in both
 * directions. A decoder turns a 32-bit jww line pattern into alternating dash and gap lengths.
 */
using JwwHelper;
using PreCad.Setting;
using PreCad.Shape.Style;
using CadMath2D;
using System.Diagnostics;

namespace ExchangeJww
{
    static class Extensions
    {
        public static void SetLineColor(this PreCad.Shape.CadShape s, int color)
        {
            s.SetAttribute(101, color);
        }

        public static void SetLineWidth(this PreCad.Shape.CadShape s, float width)
        {
            s.SetAttribute(102, width);
        }

        public static void SetLineType(this PreCad.Shape.CadShape s, string name)
        {
            s.SetAttribute(103, name);
        }

        public static void SetFillColor(this PreCad.Shape.CadShape s, int color)
        {
            // The fill is stored as a FillSolid object that wraps the color, while the other
            // setters store the raw value.
            var fi = new FillSolid(color);
            s.SetAttribute(2001, fi);
        }

        public static void SetTextColor(this PreCad.Shape.CadShape s, int color)
        {
            s.SetAttribute(301, color);
        }
    }

    internal class Helper
    {
        //用紙サイズコードからサイズ取得
        private static readonly CadSize[] mPaperSize =
        {
            new (1189.0,  841.0), //A0 横
			new ( 841.0,  594.0), //A1 横
			new ( 594.0,  420.0), //A2 横
			new ( 420.0,  297.0), //A3 横
			new ( 297.0,  210.0), //A4 横
			new ( 210.0,  148.0), //A5 横
			new ( 210.0,  148.0), //A5 横
			new ( 148.0,  105.0), //A6 横
			new (1682.0, 1189.0),
			new (2378.0, 1682.0),
			new (3364.0, 2378.0),
			new (4756.0, 3364.0),
			new (10000.0, 7071.0), //超大１０Ｍ
			new (50000.0, 35355.0), //超大５０Ｍ
			new (100000.0, 70711.0), //超大１００Ｍ
        };

        //用紙サイズコードからサイズ取得
        public static CadSize GetPaperSize(int code)
        {
            // Codes 0 to 14 index the table directly; codes of 15 and above fall back to entry 3.
            if (code < 15) return mPaperSize[code];
            return mPaperSize[3];   //A3 横
        }

        //幅と高さから最も近い用紙サイズコード取得
        public static int GetPaperSizeCode(double width, double height)
        {
            // Picks the entry with the smallest squared distance to the given size; for example,
            // 300 by 200 is nearest to entry 4 (297 by 210, distance 9 + 100 = 109). On equal
            // distances the earlier entry is kept.
            double d_min = double.MaxValue;
            var index = 0;
            for (var i = 0; i < mPaperSize.Length; i++)
            {
                var dx = mPaperSize[i].Width - width;
                var dy = mPaperSize[i].Height - height;
                var d = dx * dx + dy * dy;
                if (d_min > d)
                {
                    d_min = d;
                    index = i;
                }
            }
            // Entries 5 to 7 are reported as code 4, so this method never returns 5, 6 or 7.
            if (index >= 5 && index <= 7) index = 4;
            return index;
        }

        //JWWの線種パターンを線種配列に
        public static float[]? CreateDotPattern(uint jwwLinePattern, float pitch)
        {
            // A zero pattern or a non-positive pitch returns null.
            if (jwwLinePattern == 0 || pitch <= 0.0F) return null;

            var list1 = new System.Collections.Generic.List<int>();
            var list2 = new System.Collections.Generic.List<int>();
            uint mask = 0x80000000;
            int length1 = 0; //塗りの長さ
            int length2 = 0; //空きの長さ
            // Scans the bits from most to least significant, recording each run of set bits in
            // list1 and each run of clear bits in list2; for example, 0xF000000F gives list1 = [4,
            // 4] and list2 = [24].
            for (var i = 0; i < 32; i++)
            {
                var t = mask & jwwLinePattern;
                if (length1 > 0) //線有りパターン
                {
                    if (t != 0) //未完了の線有りパターンを継続
                    {
                        length1++;
                    }
                    else //塗りの終了
                    {
                        list1.Add(length1);
                        length1 = 0;
                        length2 = 1;
                    }
                }
                else if (length2 > 0) //線無しパターン
                {
                    if (t == 0) //未完了の線無しパターンを継続
                    {
                        length2++;
                    }
                    else //空きの終了
                    {
                        list2.Add(length2);
                        length2 = 0;
                        length1 = 1;
                    }
                }
                else //まだ何も確定していないパターン
                {
                    if (t != 0)
                    {
                        length1 = 1;
                    }
                    else
                    {
                        length2 = 1;
                    }
                }
                mask >>= 1;
            }

            //残りの塗りを出力
            if (length1 > 0)
            {
                list1.Add(length1);
            }
            //残りの空きを出力
            if (length2 > 0)
            {
                list2.Add(length2);
            }

            // The pattern repeats, so when one list has an extra run, its last run is the same
            // kind as its first and is merged into it: [4, 4] and [24] become [8] and [24].
            if (list1.Count > list2.Count) //先頭=1
            {
                list1[0] += list1[^1];
                list1.RemoveAt(list1.Count - 1);
            }
            else if (list1.Count < list2.Count) //先頭=0
            {
                list2[0] += list2[^1];
                list2.RemoveAt(list2.Count - 1);
            }

            Debug.Assert(list1.Count == list2.Count);

            // After merging, both lists have equal length, so this needs at least one dash and gap
            // pair. An all-set pattern merges its single run away and returns null.
            if (list1.Count + list2.Count > 1) //PreCAD未採用=1
            {
                // Dashes fill the even slots and gaps the odd slots, each run multiplied by pitch:
                // [8] and [24] at pitch 0.5 give [4, 12].
                var dotPattern = new float[list1.Count + list2.Count];
                for (var i = 0; i < list1.Count; i++)
                {
                    var a = list1[i];
                    dotPattern[i * 2] = a * pitch;
                }
                for (var i = 0; i < list2.Count; i++)
                {
                    var a = list2[i];
                    dotPattern[i * 2 + 1] = a * pitch;
                }
                return dotPattern;
            }
            return null;
        }
    }
}
