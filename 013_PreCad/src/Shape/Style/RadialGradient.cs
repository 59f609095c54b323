/*
 * Provides a radial gradient fill whose centre X, Y is a fraction of the fill extent, so (0.5,
 * 0.5) is its middle. CreateGradientBrush grows a circle from that centre to the farthest corner
 * of the extent and maps the stops onto it with a GDI+ path gradient. Transform rotates the centre
 * about the middle and clamps it to the unit square. Read and Write store the stops, plus the
 * centre when it is not the default.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Document.Serialize.ParSerialize;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using PreCad.Utility;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 円形グラデーション
    /// </summary>
    public partial class RadialGradient : Gradient
    {
        // Properies
        /// <summary>
        /// グラデーションの中心X
        /// </summary>
        public float X { get; set; }
        
        /// <summary>
        /// グラデーションの中心Y
        /// </summary>
        public float Y { get; set; }

        // Constructiors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="gs">グラデーションストップリスト</param>
        /// <param name="x">中心X座標</param>
        /// <param name="y">中心Ｙ座標</param>
        public RadialGradient(IReadOnlyList<GradientStop> gs, float x = 0.5f, float y = 0.5f) : base(gs)
        {
            X = x;
            Y = y;
        }

        // Methods

        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object? obj)
        {
            // Stops are compared in order, and the centre by exact float equality.
            return obj is RadialGradient r &&
                    StopList.SequenceEqual(r.StopList)
                   && X == r.X && Y == r.Y;
        }
        public override int GetHashCode()
        {
            int h = HashCode.Combine(X, Y);
            foreach (GradientStop s in StopList)
            {
                h = (h * 31) + s.GetHashCode();
            }
            return h;
        }
        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string g = String.Join(" ", StopList);
            return $"({g}), ({X}, {Y})";
        }
        public override FillColor Copy()
        {
            return new RadialGradient(StopList, X, Y);
        }

        public override void Transform(Matrix2D m)
        {
            var dv = m.Decomposition();
            if (dv == null)
            {
                return;
            }

            //スケール＆鏡像は無視する
            var v = new CadPoint(X - 0.5, Y - 0.5);
            // The centre's offset from (0.5, 0.5) is turned into a length and an angle so it can
            // be rotated about the middle of the extent.
            double len = v.Hypot();
            double ang = v.GetAngle() + dv.AngleRad;
            // Mirroring reflects the angle: an offset at angle 0 under Mx < 0 becomes π, moving
            // the centre to the opposite side.
            if (CadMath.FloatLT(dv.Mx, 0))
            {
                ang = Math.PI - ang;
            }
            if (CadMath.FloatLT(dv.My, 0))
            {
                ang = Math.PI * 2 - ang;
            }

            // Example: centre (1, 0.5) under a 90° rotation has an offset of length 0.5 at angle
            // 0, which turns to π/2 and lands at (0.5, 1).
            v = CadPoint.Pole(len, ang);
            v.X += 0.5;
            v.Y += 0.5;
            // Rotation can push the centre outside the unit square: (1, 1) rotated 45° gives (0.5,
            // about 1.21), which is clamped to (0.5, 1).
            if (v.X < 0)
            {
                v.X = 0;
            }
            if (v.X > 1)
            {
                v.X = 1;
            }
            if (v.Y < 0)
            {
                v.Y = 0;
            }
            if (v.Y > 1)
            {
                v.Y = 1;
            }
            X = (float)v.X;
            Y = (float)v.Y;
        }
        internal static RadialGradient Create(ParSerializeReader r)
        {
            var v = new RadialGradient(emptyList, 0.5f, 0.5f);
            v.Read(r);
            return v;
        }

        protected override Brush? CreateGradientBrush(CadRect extent, float transformAngle, IReadOnlyList<(float position, int color)> cs)
        {
            try
            {
                if (extent.IsEmpty() || cs.Count == 0)
                {
                    return null;
                }

                var c0 = extent.GetInternalPoint(X, Y);

                //図形矩形頂点への距離を求めて最大長を求める
                double r = extent.GetVertices().Max(x => (x - c0).Hypot());
                // A zero radius means every corner coincides with the centre, and no brush is
                // made.
                if (CadMath.FloatEQ(r, 0))
                {
                    return null;
                }

                //図形描画領域
                var rect = DrawContext.PaperToCanvas(new CadRect(c0, r));

                //最大面積を楕円形状で作る
                var gp = new GraphicsPath();
                gp.AddEllipse(rect);

                //楕円パス＋指定色リングで円形状にグラデーションをかける
                var brush = new PathGradientBrush(gp);

                //グラデーション中心を置く
                brush.CenterPoint = DrawContext.PaperToCanvas(c0);

                //色リングパターン作る
                var blend = new ColorBlend(cs.Count);
                for (int i = 0; i < cs.Count; i++)
                {
                    // PathGradientBrush blends run from the path boundary at 0 to the centre at 1,
                    // so stops are reversed and mirrored: (0, A), (0.3, B), (1, C) becomes (0, C),
                    // (0.7, B), (1, A), and the positions stay ascending.
                    var v = cs[cs.Count - i - 1];    //反転
                    blend.Positions[i] = 1 - v.position;  //反転
                    blend.Colors[i] = ColorHelper.ToFormsColor(v.color);
                }
                brush.InterpolationColors = blend;

                brush.RotateTransform(transformAngle);
                return brush;
            }
            catch (Exception)
            {
                return null;
            }
        }
        internal override void Read(ParSerializeReader r)
        {
            // Starts with no stops, so stops from an earlier read cannot survive when the input
            // has neither "c" nor "s".
            mGradientStopList.Clear();
            r.ReadTags2((r, tag) =>
            {
                switch (tag)
                {
                    case "c":
                        mGradientStopList.Clear();
                        int c0 = r.ReadInt();
                        int c1 = r.ReadInt();

                        mGradientStopList.Add(new GradientStop(0, c0));
                        mGradientStopList.Add(new GradientStop(1, c1));
                        break;

                    case "s":
                        mGradientStopList.Clear();
                        var g = r.ReadGradientStopList();
                        mGradientStopList.AddRange(g);
                        break;
                    // "p0" stores the centre as two numbers, X first then Y.
                    case "p0":
                        X = r.ReadFloat();
                        Y = r.ReadFloat();
                        break;
                    default:
                        // Other tags go to ReadCenterTag, which accepts separate "x" and "y" tags
                        // and returns false for anything else.
                        return ReadCenterTag(r, tag);
                }
                return true;
            });
        }
        internal override void Write(ParSerializeWriter w)
        {
            w.WriteBody(SerializeName, w =>
            {
                if (StopList.Count > 0)
                {
                    w.WriteGradientStopList("s", StopList);
                }
                // The centre is written only when it differs from the default (0.5, 0.5) that
                // Create and the constructor use, so a centred gradient stores just its stops.
                if (!CadMath.FloatEQ(X, 0.5) || !CadMath.FloatEQ(Y, 0.5))
                {
                    w.WriteDoubles("p0", X, Y);
                }
            });
        }

        /// <summary>
        /// Shared empty source for Create; the base constructor copies from it rather than keeping
        /// it.
        /// </summary>
        private static IReadOnlyList<GradientStop> emptyList = new List<GradientStop>();

        internal const string SerializeName = "rg";
    }
}
