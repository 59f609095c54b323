/*
 * Holds one parsed section of option text as a list of command rows and turns those rows into
 * drawing shapes, either as a preview image or as real shapes queued on the plugin host. Every row
 * must be fed through AddParam before Preview or MakeShape runs, because AddParam's parameter
 * check fills item-level state that both later paths read. That state includes SelectCount,
 * ScaleFactor, the stretch flag, the default text and the two code-20 reference points. MakeShape
 * resolves each row's point codes against the selected lines and the click, then queues new,
 * modified and removed shapes on the host's ModifyCommands. CreatePreviewShapes draws the same
 * rows with their raw relative coordinates around the origin.
 */
using CadMath2D;
using PreCad;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.UIControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Scripting.JwOpt4
{
    /// <summary>
    /// JW_CADオプションテキストのアイテム(1個の機能を持った1セクションデータ)
    /// </summary>
    internal partial class JwOpt4Item : IToolItem, IImagePreviewable
    {
        /// <summary>プレビューの拡大率</summary>
        public double PreviewScale = 1.0;
        /// <summary>かぶりクリック01として認識するクリック個数</summary>
        public int SelectCount = 0;
        /// <summary>760～768コード(ストレッチ)を含むモード</summary>
        public bool IsStretchScaleMode = false;
        /// <summary>
        /// Set from the value of an 800 row while parsing; zero means MakeShape uses a scale of
        /// 1.0, otherwise the value is multiplied by the current sheet's scale.
        /// </summary>
        public double ScaleFactor = 0;
        /// <summary>クリック取得範囲の数。通常1個、反転のみ2個。</summary>
        public int PointCount = 0;

        /// <summary>プレビュー用のチェック図形の丸の半径</summary>
        private readonly double mPreviewDotRadius = 0.2;
        /// <summary>プレビュー用のテキストの大きさ</summary>
        private readonly double mTextSize = 10.0;
        /// <summary>プレビューウィンドウサイズ</summary>
        private readonly int mWindowSize = 24;
        /// <summary>座標コマンドリスト</summary>
        private readonly List<JwOptCommand> CommandList = new();
        /// <summary>命名(アイテムのタイトル)</summary>
        public string Name { get; private set; } = "";
        /// <summary>20コード線の操作(かぶり線選択)点1</summary>
        private CadPoint mLine20Bottom = new();
        /// <summary>20コード線の操作(かぶり線選択)点2</summary>
        private CadPoint mLine20Top = new();
        /// <summary>760～768コードの原点</summary>
        private CadPoint mCode760Origin = new();
        /// <summary>760～768コードの原点の伸縮後の位置</summary>
        private CadPoint mCode760ScaledOrigin = new();
        /// <summary>実行中の要素～レス続きに使われるデフォルト文</summary>
        private string mDefaultText = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="title">コメント行から得られたタイトル文字列</param>
        /// <param name="pointCount">取得クリック点数</param>
        public JwOpt4Item(string title, int pointCount)
        {
            Name = title;
            PointCount = pointCount;
        }

        /// <summary>
        /// かぶりクリックを必要としない図形であるかを取得します。
        /// </summary>
        public bool IsClickDrawItem => SelectCount == 0;
        /// <summary>図形説明テキストを取得します。</summary>
        public string Description => Name;

        #region "処理"

        /// <summary>
        /// 1行分の解析を追加する
        /// </summary>
        /// <param name="list">値リスト</param>
        /// <param name="lineCount">エディタで書かれている行番号(0～の人間がみて1行目に当たる番号)</param>
        /// <returns>true:Commnetコード、空行以外を登録した、false:登録できなかった</returns>
        public bool AddParam(IReadOnlyList<string> list, int lineCount)
        {
            // Builds the command from the split values and keeps the editor line number with it.
            JwOptCommand p = new(list, lineCount);
            // Comment and empty lines are neither stored nor checked, so they never affect the
            // item state.
            if (p.IsCommentOrNull())
            {
                return false;
            }

            // The row is stored before it is checked, and the check only updates item-level
            // fields, so every row contributes to the state read later by MakeShape and the
            // preview.
            CommandList.Add(p);
            CheckCommandParameter(p);
            return true;
        }

        /// <summary>
        /// ツールオプションダイログのピクチャボックスに図形をプレビュー描画する
        /// </summary>
        /// <param name="g">描画先レンダラ</param>
        /// <param name="extent">描画エリアサイズ</param>
        public void Preview(Graphics g, Rectangle extent)
        {
            // The caller's transform is saved here so that the translations and scaling below
            // never leak out, whether drawing succeeds or throws.
            GraphicsState save = g.Save();
            try
            {
                int marginWidth = 4;
                // Pixels per drawing unit, with a four-pixel margin on each side; for example, a
                // 200-pixel-wide box at PreviewScale 1 gives (200 - 8) / 24 = 8.
                float scale = (float)(PreviewScale * (extent.Width - marginWidth * 2) / mWindowSize);
                // A rectangle the size of the picture box, centred on the origin, which is where
                // CreatePreviewShapes places its shapes.
                CadRect show = new(-extent.Width / 2.0, -extent.Height / 2.0, extent.Width / 2.0, extent.Height / 2.0);
                PreCad.DrawContext dc = PreCad.DrawContext.CreatePreviewDC(show);
                dc.TranslateScale = scale;
                // The text scale shrinks as PreviewScale grows; PreviewScale 1 gives 0.4 / 2 =
                // 0.2, which is applied to text height and to the 500-code base point.
                CadShapeArray shapes = CreatePreviewShapes(0.4 / (1 + PreviewScale));
                // Half the gap, in drawing units, between the margin-widened box and the show
                // rectangle, used to centre the shapes.
                double offsetX = ((extent.Width + marginWidth * 2) / scale - show.Width()) / 2;
                double offsetY = ((extent.Height + marginWidth * 2) / scale - show.Height()) / 2;

                // GDI+ prepends each new transform, so a point is first shifted by the offsets,
                // then by the show corner, then scaled, and finally moved back by the margin in
                // pixels.
                g.TranslateTransform(-marginWidth, -marginWidth);
                g.ScaleTransform(scale, scale);
                g.TranslateTransform((float)-show.Left, (float)show.Top);
                g.TranslateTransform((float)offsetX, (float)offsetY);

                // Every shape draws itself through the shared preview draw context, whose
                // translate scale matches the Graphics scale.
                foreach (CadShape shape in shapes)
                {
                    shape.OnDraw(g, dc);
                }
            }
            catch
            {
            }
            finally
            {
                // Runs after normal drawing and after any exception swallowed by the empty catch,
                // so the Graphics object always returns to its saved state.
                g.Restore(save);
            }
        }

        /// <summary>
        /// 解析したコマンドリストから実際に座標計算を行い図形を作成する
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="p">クリック起点座標番目の値</param>
        /// <param name="clickPoint">クリック起点座標</param>
        /// <param name="textAction">テキスト変更用の処理(数値計算応用編用)。</param>
        /// <returns>10000コードで指定された値を取得します。</returns>
        public int MakeShape(PreCad.Plugin.IToolPluginHost tool, CadPoint p, CadPoint clickPoint, Func<string, string> textAction)
        {
            TextShape? lastTextShape = null;
            // For example, with ScaleFactor 2 and a sheet scale of 50, row coordinates are
            // multiplied by 100; with no 800 row the scale stays at 1.0.
            double scale = ScaleFactor == 0 ? 1.0 : ScaleFactor * tool.CurrentSheet.GetScale();
            // The index is clamped, so with a single selected line both base lines are the same
            // line, and with no selection both are default lines with a default hit point.
            var baseLineHit1 = GetSelectedLineAndHitPoint(tool, 0);
            LineShape baseLine1 = baseLineHit1.Item1;
            CadPoint baseHit1 = baseLineHit1.Item2;
            var baseLineHit2 = GetSelectedLineAndHitPoint(tool, 1);
            LineShape baseLine2 = baseLineHit2.Item1;
            CadPoint baseHit2 = baseLineHit2.Item2;
            // pa1 orders the line's endpoints in the direction the cursor moved from the hit
            // point, and p1 is the foot of the perpendicular from the click p on that line.
            var linePoints1 = GetLinePoints(baseLine1, baseHit1, p);
            var pa1 = linePoints1.Item1;
            CadPoint p1 = linePoints1.Item2;
            var linePoints2 = GetLinePoints(baseLine2, baseHit2, p);
            var pa2 = linePoints2.Item1;
            CadPoint p2 = linePoints2.Item2;
            // angle1 is the direction of the first line from pa1[0] to pa1[1].
            double angle1 = (pa1[1] - pa1[0]).GetAngle();
            // Reversing the vector and adding pi gives the same direction as pa2[0] to pa2[1], up
            // to a full turn.
            double angle2 = (pa2[0] - pa2[1]).GetAngle() + Math.PI;
            // Must run before the row loop, because it also stores the stretch origin and its
            // scaled copy, which code 6 points read in GetCodePoint.
            var mouseScale = GetMouseScale(clickPoint, p);
            double sx = mouseScale.Item1;
            double sy = mouseScale.Item2;
            // mScale is recomputed on each drawing row as scale times the most recent 700 and
            // 750/751 factors; scaleX and scaleY keep their values for all later rows.
            double mScale = scale;
            double scaleX = 1.0;
            double scaleY = 1.0;
            int indicateOffset = 0;
            foreach (JwOptCommand cmd in CommandList)
            {
                // The first code selects the row kind: 800 scale, 990 to 999 end, 760 to 768
                // stretch, and anything else is a factor, text or coordinate row.
                int code1 = cmd.GetCode(0);
                if (code1 == 800)
                {
                    //尺度指定
                }
                else if (code1 >= 990 && code1 <= 999)
                {
                    //コメントと終わり
                    break;
                }
                else if (code1 >= 760 && code1 <= 768)
                {
                    //ストレッチ
                }
                else
                {
                    // Code 8 rows are only drawn in the preview, as red reference geometry or blue
                    // text, and produce nothing here.
                    if (code1 == 8)
                    {
                        continue;
                    }
                    else if (code1 == 700)
                    {
                        // A 700 row sets the x factor from its second value, and that factor
                        // applies to every drawing row that follows it.
                        scaleX = cmd.GetValue(1);
                        continue;
                    }
                    else if (code1 == 750 || code1 == 751)
                    {
                        // 750 and 751 rows set the y factor from the distance between the click
                        // and the first base line.
                        scaleY = Get750Scale(code1, p, pa1);
                        continue;
                    }
                    // For example, a scale of 1 after a 700 row of 2 and a 750 distance of 3 gives
                    // 6.
                    mScale = scale * scaleX * scaleY;
                    if (code1 == 500)
                    {
                        //縮尺座標
                    }
                    else if (code1 == 10000)
                    {
                        // The second code of the last 10000 row is the value returned to the
                        // caller.
                        indicateOffset = cmd.GetCode(1);
                    }
                    else if (code1 == 11400)
                    {
                        //字消しは文字が無いのでスルー
                    }
                    else if (code1 == 12930)
                    {
                        //処理番号情報は文字が無いのでスルー
                    }
                    else if (cmd.ParamList.Count < 2)
                    {
                        //座標コード行でない、というかコード不整合
                    }
                    else
                    {
                        // code2 is the second point's code and, for arcs, also chooses the
                        // rotation and reversal rules.
                        int code2 = cmd.GetCode(1);
                        // A tenth parameter equal to "e", in any letter case, marks the row as a
                        // circle or arc, with the radius in parameter 10.
                        if (cmd.ParamList.Count > 9 && cmd.ParamList[9].ToLower() == "e")
                        {
                            //円弧
                            AddCircle(tool, cmd, code1, code2, mScale, pa1, p1, angle1, pa2, p2, angle2, clickPoint, sx, sy, lastTextShape);
                        }
                        else
                        {
                            //線表示
                            CadPoint? lp1 = GetCodePoint(cmd, 0, mScale, pa1, p1, angle1, pa2, p2, angle2, clickPoint, sx, sy, lastTextShape);
                            // Either point can be null when its code is unknown or a 300-series
                            // code has no earlier text, and then the row draws nothing.
                            CadPoint? lp2 = GetCodePoint(cmd, 1, mScale, pa1, p1, angle1, pa2, p2, angle2, clickPoint, sx, sy, lastTextShape);

                            // Integer division by 1000 selects the row family; 22xxx rows add no
                            // geometry here, although their text is read while parsing.
                            if (lp1 != null && lp2 != null && (code1 / 1000) != 22 /* ワイプは線を引かない */)
                            {
                                // 14xxx rows place a length text between the two points instead of
                                // a line.
                                if ((code1 / 1000) == 14)
                                {
                                    //線長さ指示
                                    AddLineLengthText(tool, lp1, lp2);
                                }
                                else
                                {
                                    // The seventh parameter selects the output: "10000" for text,
                                    // "30000" for a point marker, and any other value for a line.
                                    if (cmd.ParamList.Count > 6)
                                    {
                                        if (cmd.ParamList[6] == "10000")
                                        {
                                            TextShape? ts = AddTextShape(tool, cmd, code1, code2, lp1, lp2, textAction);
                                            if (ts == null)
                                            {
                                                //数値計算モードでツールチップに文字がなかったときはここです。
                                                //この場合は順次処理複数レスなどの中途でこれより後の処理番号のオプションがある可能性があるので
                                                //処理してはならない。
                                                break;
                                            }
                                            else
                                            {
                                                // Later rows whose codes are in the 300 series place
                                                // their points relative to this text.
                                                lastTextShape = ts;
                                            }
                                        }
                                        else if (cmd.ParamList[6] == "30000")
                                        {
                                            AddMarker(tool, lp1);
                                        }
                                        else
                                        {
                                            AddLine(tool, lp1, lp2, code1);
                                        }
                                    }
                                    else
                                    {
                                        AddLine(tool, lp1, lp2, code1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each selected shape for which JwOptHelper.IsContains returns false against the
            // queued commands gets a removal command, so the picked lines are taken out after the
            // new shapes are queued.
            foreach (var item in tool.SelectedShapes)
            {
                if (!JwOptHelper.IsContains(tool.ModifyCommands, item.Hit))
                {
                    tool.ModifyCommands.Add(new RemoveShapeCommand(item.Hit));
                }
            }

            // Stays 0 when the section has no 10000 row.
            return indicateOffset;
        }


        /// <summary>
        /// 円弧を作成する
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="cmd">解析したコマンドリスト</param>
        /// <param name="code1">表コード</param>
        /// <param name="code2">裏コード</param>
        /// <param name="scale">全体スケール</param>
        /// <param name="pa1">かぶりクリック1</param>
        /// <param name="p1">かぶりクリック1・垂線端</param>
        /// <param name="angle1">かぶりクリック1・角度</param>
        /// <param name="pa2">かぶりクリック2</param>
        /// <param name="p2">かぶりクリック2・垂線端</param>
        /// <param name="angle2">かぶりクリック2・角度</param>
        /// <param name="clickPoint">クリック起点座標</param>
        /// <param name="sx">x方向伸縮比</param>
        /// <param name="sy">y方向伸縮比</param>
        /// <param name="lastTextShape">直前のテキスト図形</param>
        private void AddCircle(
            PreCad.Plugin.IToolPluginHost tool,
            JwOptCommand cmd, int code1, int code2, double scale,
            CadPoint[] pa1, CadPoint p1, double angle1,
            CadPoint[] pa2, CadPoint p2, double angle2,
            CadPoint clickPoint, double sx, double sy, TextShape? lastTextShape)
        {
            // Start and end angles come from parameters 4 and 5 in degrees, the unit used by the
            // later 0 and 360 full-circle test.
            double start = cmd.GetValue(4);
            double end = cmd.GetValue(5);
            double angle = 0;

            // The absolute value of the scale is used, so only a negative parameter 10 can make r
            // negative.
            double r = cmd.GetValue(10) * Math.Abs(scale);
            double flat = 1;
            // A negative radius marks an ellipse, whose flatness is read from parameter 11; the
            // radius itself is then made positive.
            if (r < 0)
            {
                r = -r;
                flat = cmd.GetValue(11);
            }
            // The centre always comes from the first point of the row, resolved the same way as a
            // line start.
            CadPoint? lc = GetCodePoint(cmd, 0, scale, pa1, p1, angle1, pa2, p2, angle2, clickPoint, sx, sy, lastTextShape);
            // The last digit of code2 picks how the arc follows the base lines: 1 rotates the
            // shape, 2 and 3 shift the start and end angles, and 4 rotates by the second line plus
            // 90 degrees.
            switch (code2 % 10)
            {
                case 1:
                    //かぶりクリック1
                    angle = angle1;
                    break;

                case 2:
                    //かぶりクリック1直角
                    start = CadMath.NormalizeAngle360(start + CadMath.RadToDeg(angle2) + 90);
                    end = CadMath.NormalizeAngle360(end + CadMath.RadToDeg(angle1));
                    break;

                case 3:
                    //裏
                    start += CadMath.RadToDeg(angle1);
                    end += CadMath.RadToDeg(angle2) + 90;
                    break;

                case 4:
                    //かぶりクリック2
                    angle = angle2 + Math.PI / 2;
                    break;
            }
            // Only code2 values from 10 to 19 take this branch.
            if (code2 / 10 == 1)
            {
                //反転
                double sep = CadMath.RadToDeg360(-angle1 + angle2);
                if (sep > 180)
                {
                    sep -= 360;
                }
                if (sep > 0)
                {
                    double t = start;
                    start = end;
                    end = t;
                }
            }

            if (lc != null)
            {
                // A negative scale only occurs through a negative 751 factor, and the extra half
                // turn keeps the arc on the side the mirrored coordinates point to.
                if (scale < 0)
                {
                    //JW_CADの仕様に合わせて180度を加える
                    angle += Math.PI;
                }
                AddCircle(tool, lc, r, flat, start, end, angle, code1);
            }
        }

        /// <summary>
        /// 座標コマンド行の1座標の取得
        /// </summary>
        /// <param name="cmd">コマンド行</param>
        /// <param name="codeIndex">何個目の座標か</param>
        /// <param name="scale">縮尺</param>
        /// <param name="pa1">かぶりクリック1</param>
        /// <param name="p1">かぶりクリック1の垂線端</param>
        /// <param name="angle1">かぶりクリック1の角度</param>
        /// <param name="pa2">かぶりクリック2</param>
        /// <param name="p2">かぶりクリック2の垂線端</param>
        /// <param name="angle2">かぶりクリック2の角度</param>
        /// <param name="clickPoint">クリック起点座標</param>
        /// <param name="sx">x方向伸縮比</param>
        /// <param name="sy">y方向伸縮比</param>
        /// <param name="lastTextShape">直前のテキスト図形</param>
        /// <returns></returns>
        private CadPoint? GetCodePoint(JwOptCommand cmd, int codeIndex, double scale,
            CadPoint[] pa1, CadPoint p1, double angle1, CadPoint[] pa2, CadPoint p2, double angle2,
            CadPoint clickPoint, double sx, double sy, TextShape? lastTextShape)
        {
            // The relative offset is read at parameter index 2 for the first point and at index 4
            // for the second point.
            CadPoint dp = cmd.GetPoint(2 + codeIndex * 2);
            // GetCode(0) is the row's first code and GetCode(1) is its second code, so each point
            // follows its own code.
            int val = cmd.GetCode(codeIndex);

            // Codes from 300 to 399 anchor the point to the previous text's box, and return null
            // when no text has been made yet in this run.
            if (val / 100 == 3)
            {
                //デフォルト文位置用点
                if (lastTextShape == null)
                {
                    return null;
                }
                return GetCode300Point(lastTextShape, val, dp);
            }

            // Only the last two digits decide how the offset is placed, so 1001 and 2001 resolve
            // the same way; the hundreds digit is handled later by AddShape.
            switch (val % 100)
            {
                case 0:
                    //かぶりクリック0無反転
                    return GetVertex0(pa1, dp, p1, clickPoint, scale);

                case 10:
                    //かぶりクリック0反転
                    return pa1[codeIndex];

                case 1:
                case 11:
                    //かぶりクリック1垂線,切り取り線裏
                    return GetVertex(angle1, dp, p1, scale);

                case 20:
                    //切り取り線裏
                    return pa2[(codeIndex + 1) % 2];

                case 2:
                case 12:
                    //紙かぶりクリック1垂線,切り取り線
                    double angle = Math.PI / 2 - (mLine20Top - mLine20Bottom).GetAngle() + Math.PI / 2;
                    return GetVertex(angle2 + angle, dp, p2, scale);

                case 3:
                    //数値計算モードのアタッチ点
                    return GetVertex3(angle1, angle2, dp, codeIndex == 0 ? p1 : p2, scale);

                case 4:
                    //数値計算モード時の特殊交点
                    return GetCode4Value(pa1, pa2, dp, scale);

                case 5:
                    //数値計算モードのアタッチ値に座標伸縮を反映
                    CadPoint cp5 = dp.Copy();
                    cp5.Magnify(sx, sy);
                    return GetVertex(angle1, cp5, clickPoint, scale);

                case 6:
                    //760～768コードの座標伸縮を受ける原点
                    CadPoint fp = dp - mCode760Origin + mCode760ScaledOrigin;
                    return GetVertex(angle1, fp, clickPoint, scale);
            }
            // Any other last-two-digit code returns null, which makes MakeShape skip the row.
            return null;
        }

        /// <summary>
        /// コマンド行の座標に直交する座標をチェックする
        /// </summary>
        /// <param name="cmd">コマンド行</param>
        private void CheckCommandParameter(JwOptCommand cmd)
        {
            // Rows with fewer than two values carry no codes and change nothing.
            if (cmd.ParamList.Count < 2)
                return;
            int code1 = cmd.GetCode(0);
            if (code1 >= 760 && code1 <= 768)
            {
                // Stretch rows only set the flag; GetMouseScale reads their values again when the
                // shape is made.
                IsStretchScaleMode = true;
                return;
            }
            else if (code1 == 800)
            {
                // The last 800 row in the section wins.
                ScaleFactor = cmd.GetValue(1);
                return;
            }
            else if (code1 / 1000 == 22 /* ワイプ */ && cmd.ParamList.Count > 8)
            {
                //ワイプ対策(数値計算応用編のレス続き用のデフォルト文用)
                mDefaultText = GetTextString(cmd);
            }

            // Only rows with both points (at least six values) affect how many line picks are
            // needed.
            if (cmd.ParamList.Count < 6)
                return;
            // Text-relative 300-series codes do not need a picked line, so they leave the count
            // unchanged.
            if (code1 / 100 == 3)
                return;
            // For example, code 1020 becomes 20 and is then checked like code 20.
            code1 = code1 % 100;

            int code2 = cmd.GetCode(1);
            if (code2 / 100 == 3)
                return;
            code2 = code2 % 100;

            // Code 8 rows are preview-only, so they never require picks.
            if (code1 == 8)
                return;

            // These codes need one picked line; the guard keeps an earlier count of 2 from
            // dropping to 1.
            if (code1 == 10 || code1 == 11 || code1 == 1 ||
                code2 == 10 || code2 == 11 || code2 == 1)
            {
                if (SelectCount < 1)
                {
                    SelectCount = 1;
                }
            }
            // These codes need two picked lines; code 21 counts only when it is the second code.
            if (code1 == 20 || code1 == 2 || code1 == 3 ||
                code2 == 20 || code2 == 21 || code2 == 2 || code2 == 3)
            {
                SelectCount = 2;
            }
            if (code1 == 20)
            {
                // The start of a code-20 row and the end of a code-20 second point are stored for
                // the angle in GetCodePoint and the flip in GetCode4Value; later rows overwrite
                // them.
                mLine20Bottom = cmd.GetPoint(2);
            }
            if (code2 == 20)
            {
                mLine20Top = cmd.GetPoint(4);
            }
        }

        /// <summary>
        /// マーカーを追加する。
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="lp1">左下座標</param>
        private void AddMarker(PreCad.Plugin.IToolPluginHost tool, CadPoint lp1)
        {
            // A point marker drawn with the dot style at the first point only, with the host's
            // attribute group 100 applied.
            MarkerShape ms = new MarkerShape();
            ms.P0.Set(lp1);
            ms.MarkerStyle.TypeName = "dot";
            tool.ApplyAttributes(ms, new int[] { 100 });
            tool.ModifyCommands.Add(new NewShapeCommand(ms, null));
        }

        /// <summary>
        /// テキスト図形を追加する
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="cmd">解析したコマンドリスト</param>
        /// <param name="code1">表コード</param>
        /// <param name="code2">裏コード</param>
        /// <param name="lp1">左下座標</param>
        /// <param name="lp2">右下座標</param>
        /// <param name="textAction">テキスト変更用の処理(数値計算応用編用)。</param>
        private TextShape? AddTextShape(PreCad.Plugin.IToolPluginHost tool, JwOptCommand cmd, int code1, int code2, CadPoint lp1, CadPoint lp2, Func<string, string>? textAction)
        {
            TextShape ts = new TextShape();
            // The text base position comes from the eighth code, and the text runs at the angle
            // from lp1 to lp2.
            ts.Basis = JwOptHelper.GetTextBasis(cmd.GetCode(7));
            ts.P0.Set(lp1);
            ts.Angle = (lp2 - lp1).GetAngle360();

            //数値計算モード
            if (code1 / 10000 == 2)
            {
                string tsText;
                // 21xxx rows use their own quoted text; every other numeric row starts from the
                // default text stored from the last 22xxx row.
                if (code1 / 1000 == 21)
                {
                    //スルー
                    tsText = GetTextString(cmd);
                }
                else
                {
                    //レス続きデフォルト文
                    tsText = mDefaultText;
                }
                if (textAction != null)
                {
                    // The callback can rewrite the text, and a null result means no text could be
                    // produced for this row.
                    string? nextText = textAction(tsText);
                    if (nextText == null)
                    {
                        //文が作れない場合はデフォルト文で
                        if (code1 / 1000 == 25)
                        {
                            // A null result on a 25xxx row returns null, which makes MakeShape
                            // stop processing the remaining rows.
                            return null;
                        }
                        ts.Text = mDefaultText;
                    }
                    else
                    {
                        ts.Text = nextText;
                    }
                }
                else
                {
                    ts.Text = tsText;
                }
            }
            else
            {
                ts.Text = GetTextString(cmd);
            }

            // Text gets attribute group 300 from the host, whereas lines and markers get 100.
            tool.ApplyAttributes(ts, new int[] { 300 });
            tool.ModifyCommands.Add(new NewShapeCommand(ts, null));
            return ts;
        }

        /// <summary>
        /// テキスト図形の文字列を取得する
        /// </summary>
        /// <param name="cmd">解析したコマンド行</param>
        /// <returns>テキスト図形の文字列</returns>
        private string GetTextString(JwOptCommand cmd)
        {
            //文字列取得
            if (cmd.ParamList.Count > 8 && cmd.ParamList[8][0] == '"')
            {
                return cmd.ParamList[8].Substring(1);
            }
            else if (cmd.ParamList.Count > 9 && cmd.ParamList[9][0] == '"')
            {
                return cmd.ParamList[9].Substring(1);
            }
            return "";
        }


        /// <summary>
        /// 指定番目のかぶり選択線と点を取得します。
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        private (LineShape, CadPoint) GetSelectedLineAndHitPoint(PreCad.Plugin.IToolPluginHost tool, int pos)
        {
            // Out-of-range indexes fall back to the last selection; for example, with one selected
            // line, index 1 becomes 0.
            if (pos >= tool.SelectedShapes.Count)
            {
                pos = tool.SelectedShapes.Count - 1;
            }

            // With no selection the index becomes -1, and a default line and point are returned
            // instead of failing.
            if (pos < 0)
            {
                return (new LineShape(), new CadPoint());
            }

            LineShape? baseLine = tool.SelectedShapes[pos].Shape as LineShape;
            if (baseLine is null)
            {
                // A selection that is not a line stops MakeShape with an exception before any rows
                // are processed.
                throw new Exception("selected shape is not line.");
            }

            return (baseLine, tool.SelectedShapes[pos].P);
        }

        /// <summary>
        /// 選択した線の線種を取得する
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="sel">1本目の線,2本目の線(0～)</param>
        /// <returns>選択した線の線種。線が無い場合はnull。</returns>
        private LineStyle? GetLineStyle(PreCad.Plugin.IToolPluginHost tool, int sel)
        {
            // Returns null when there is no selection at that index or the selected shape is not a
            // line, and the caller then falls back to default attributes.
            if (tool.SelectedShapes.Count > sel)
            {
                LineShape? line = tool.SelectedShapes[sel].Shape as LineShape;
                if (line is not null)
                {
                    return line.LineStyle;
                }
            }
            return null;
        }

        /// <summary>
        /// 線図形を追加する
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="p0">始点座標</param>
        /// <param name="p1">終点座標</param>
        /// <param name="code1">コードが含まれる処理番号</param>
        private void AddLine(PreCad.Plugin.IToolPluginHost tool, CadPoint p0, CadPoint p1, int code1)
        {
            LineShape ls = new();
            ls.P0.Set(p0);
            ls.P1.Set(p1);
            AddShape(tool, ls, code1);
        }

        /// <summary>
        /// 生成した図形を保存する
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="shape">図形</param>
        /// <param name="code">コードが含まれる処理番号</param>
        private void AddShape(PreCad.Plugin.IToolPluginHost tool, CadShape shape, int code)
        {
            // The hundreds digit decides styling: codes 100 to 199 copy the first picked line's
            // style, codes 200 to 299 copy the second picked line's style, and other codes get the
            // host's default attributes.
            int cd = code / 100;
            if (cd == 1)
            {
                //かぶりクリック1の線属性利用
                LineStyle? style = GetLineStyle(tool, 0);
                if (style != null)
                {
                    shape.SetAttribute(100, style);
                    // Instead of adding a new shape, the picked line is replaced by the new shape
                    // with that line's style.
                    tool.ModifyCommands.Add(new ModifyShapeCommand(tool.SelectedShapes[0].Hit, shape));
                    return;
                }
            }
            else if (cd == 2)
            {
                //かぶりクリック2の線属性利用
                LineStyle? style = GetLineStyle(tool, 1);
                if (style != null)
                {
                    shape.SetAttribute(100, style);
                    tool.ModifyCommands.Add(new ModifyShapeCommand(tool.SelectedShapes[1].Hit, shape));
                    return;
                }
            }
            // Also reached when the picked line needed for 1xx or 2xx styling is missing, in which
            // case a new shape is added.
            tool.ApplyAttributes(shape, new int[] { 100 });
            tool.ModifyCommands.Add(new NewShapeCommand(shape, null));
        }

        /// <summary>
        /// 円弧図形を追加する
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="p0">中心座標</param>
        /// <param name="radius">半径</param>
        /// <param name="flat">扁平率</param>
        /// <param name="start">始角</param>
        /// <param name="end">終角</param>
        /// <param name="angle">回転角</param>
        /// <param name="code1">コードが含まれる処理番号</param>
        private void AddCircle(PreCad.Plugin.IToolPluginHost tool, CadPoint p0, double radius, double flat, double start, double end, double angle, int code1)
        {
            CadShape circle;
            // Only an exact 0 to 360 range gives a closed circle; any other pair makes an arc.
            if (start == 0 && end == 360)
            {
                CircleShape cs = new CircleShape();
                cs.P0.Set(p0);
                cs.Radius = radius;
                cs.Flatness = flat;
                cs.Rotate(p0, angle);
                circle = cs;
            }
            else
            {
                ArcShape arc = new ArcShape();
                arc.P0.Set(p0);
                arc.Radius = radius;
                arc.Flatness = flat;
                arc.StartAngle = start;
                // The sweep is wrapped into the positive range; for example, a start of 300 and an
                // end of 30 give -270, which becomes a sweep of 90.
                arc.SweepAngle = end - start;
                if (arc.SweepAngle < 0)
                {
                    arc.SweepAngle += 360;
                }
                // Arcs and full circles are both rotated about the center by the rotation angle.
                arc.Rotate(p0, angle);
                circle = arc;
            }

            AddShape(tool, circle, code1);
        }

        /// <summary>
        /// クリック点を2分割した座標を取得する
        /// </summary>
        /// <param name="line">基線</param>
        /// <param name="hit">クリックで得られた垂線点</param>
        /// <param name="p">クリック点で得られた垂線点</param>
        /// <returns>
        /// Item1:クリック点で得られた垂線の端をIndex0, もう1点をIndex1の配列として取得します。
        /// Item2:クリック点で得られた垂線の断をそのまま取得します。</returns>
        private (CadPoint[], CadPoint) GetLinePoints(LineShape line, CadPoint hit, CadPoint p)
        {
            // p1 is the foot of the perpendicular from the hit point and p2 is the foot from the
            // click, both on the infinite line through the endpoints.
            CadPoint p1 = CrossPointHelper.GetPerpPoint(line.P0, line.P1, hit).P;
            CadPoint p2 = CrossPointHelper.GetPerpPoint(line.P0, line.P1, p).P;
            CadPoint[] pa = new CadPoint[2];
            // When both feet coincide, pa[1] becomes the endpoint nearer the click's foot, so
            // pa[0] is the farther endpoint.
            if (CadPoint.PointEQ(p2, p1))
            {
                if ((line.P1 - p2).Hypot() < (line.P0 - p2).Hypot())
                {
                    pa[0] = line.P0;
                    pa[1] = line.P1;
                }
                else
                {
                    pa[0] = line.P1;
                    pa[1] = line.P0;
                }
            }
            else if (CadPoint.Dot(line.P1 - line.P0, p2 - p1) < 0)
            {
                pa[0] = line.P1;
                pa[1] = line.P0;
            }
            else
            {
                pa[0] = line.P0;
                pa[1] = line.P1;
            }
            // Only the click's foot is returned; the hit point's foot is used only to choose the
            // order of pa.
            return (pa, p2);
        }

        /// <summary>
        /// かぶりクリックで得られた基準線から角度回転した座標を取得する
        /// </summary>
        /// <param name="angle">回転角度</param>
        /// <param name="delta">相対座標値</param>
        /// <param name="p">回転原点座標</param>
        /// <returns>相対座標を回転し、回転原点を加算した座標</returns>
        private CadPoint GetVertex(double angle, CadPoint delta, CadPoint p, double scale)
        {
            // The offset is rotated, scaled, and then translated; for example, at angle 0 an
            // offset of (1,2) with scale 3 and origin (10,0) gives (13,6).
            return delta.RotatePoint(angle) * scale + p;
        }

        /// <summary>
        /// かぶりクリック0で得られた基準線から角度回転した座標を取得する
        /// </summary>
        /// <param name="pa1">かぶりクリック1の2個の座標値の配列(垂線の2座標値)</param>
        /// <param name="delta">相対座標値</param>
        /// <param name="p">かぶりクリック1の垂線座標の終端座標値</param>
        /// <returns>Index0をかぶりクリック0の垂線座標、Index1をかぶりクリック0の終端座標値とし、最終的にかぶりクリック0の垂線座標の2配列、
        /// ならびにかぶりクリック0の終端座標をセットに返す</returns>
        private CadPoint GetVertex0(CadPoint[] pa1, CadPoint delta, CadPoint p, CadPoint clickPoint, double scale)
        {
            // When no line pick is needed, the offset is added to the click without any scaling.
            if (SelectCount == 0)
            {
                return delta + clickPoint;
            }
            // Projects p onto the first base line and adds the scaled offset without rotating it.
            return CrossPointHelper.GetPerpPoint(pa1[0], pa1[1], p).P + delta * scale;
        }

        /// <summary>
        /// 数値計算モード値3つめの意味不明な座標値計算
        /// </summary>
        /// <param name="angle">かぶりクリック1の角度</param>
        /// <param name="delta">かぶりクリック1の座標値</param>
        /// <param name="p">かぶりクリック1の垂線座標の終端座標値</param>
        /// <returns>かぶりクリック0の垂線座標の2配列、ならびにかぶりクリック0の終端座標</returns>
        private CadPoint GetVertex3(double angle1, double angle2, CadPoint delta, CadPoint p, double scale)
        {
            // The x offset runs along the first line and the y offset runs across the second line
            // (its direction plus a quarter turn), both measured from the origin.
            CadPoint p1 = GetVertex(angle1, new CadPoint(delta.X, 0), new CadPoint(0, 0), scale);
            CadPoint p2 = GetVertex(angle2 + Math.PI / 2, new CadPoint(0, delta.Y), new CadPoint(0, 0), scale);

            // The sign of sin(angle1 - angle2) flips the combined offset to the side where the
            // lines cross; for parallel lines the sign is 0 and the result is p itself.
            double dd = Math.Sin(angle1 - angle2);
            return ((p1 + p2) * Math.Sign(dd) + p);
        }

        /// <summary>
        /// テキスト位置用の座標
        /// </summary>
        /// <param name="lastTextShape">直前に書かれたデフォルト文字図形</param>
        /// <param name="code">コード。</param>
        /// <param name="dp">微調整値</param>
        /// <returns>テキスト位置を取得する</returns>
        private CadPoint GetCode300Point(TextShape lastTextShape, int code, CadPoint dp)
        {
            // The four corners are used as index 0 bottom-left, 1 bottom-right, 2 top-left and 3
            // top-right, and each case adds the offset dp.
            CadPoint[] pointList = lastTextShape.GetTextPoints(null);
            switch (code % 100)
            {
                case 1:
                    //テキスト位置用中央下点
                    return (pointList[0] + pointList[1]) * 0.5 + dp;
                case 2:
                    //テキスト位置下右点
                    return pointList[1] + dp;
                case 3:
                    //テキスト位置用中央左点
                    return (pointList[0] + pointList[2]) * 0.5 + dp;
                case 4:
                    //テキスト位置用中央点
                    return (pointList[0] + pointList[3]) * 0.5 + dp;
                case 5:
                    //テキスト位置用中央右点
                    return (pointList[1] + pointList[3]) * 0.5 + dp;
                case 6:
                    //テキスト位置上左点
                    return pointList[2] + dp;
                case 7:
                    //テキスト位置用中央上点
                    return (pointList[2] + pointList[3]) * 0.5 + dp;
            }
            //テキスト位置下左点
            return (pointList[0] + dp);
        }
        /// <summary>
        /// 750,751のコードからスケールを取得する
        /// </summary>
        /// <param name="code">750or751</param>
        /// <param name="setPoint">クリック点</param>
        /// <param name="pa">基線座標情報</param>
        /// <returns>スケールを取得する</returns>
        private double Get750Scale(int code, CadPoint setPoint, CadPoint[] pa)
        {
            // setPoint is projected onto the infinite line through the base line's endpoints.
            var lfp = CrossPointHelper.GetPerpPoint(pa[0], pa[1], setPoint);
            var perp = lfp.P;
            var length = (perp - setPoint).Hypot();
            if (code == 750)
            {
                // 750 gives the unsigned distance from the click to the base line.
                return length;
            }
            else if (code == 751)
            {
                // The base line's direction is rotated by a quarter turn to get a normal, and the
                // side of the line the click is on sets the sign of the scale.
                CadPoint baseSlope = pa[1] - pa[0];
                baseSlope.Rotate90();
                return -length * Math.Sign(CadPoint.Dot(perp - setPoint, baseSlope));
            }
            // Any other code leaves the y factor at 1.
            return 1;
        }

        /// <summary>
        /// マウス伸縮の反映されたスケールを取得する
        /// </summary>
        /// <param name="clickPoint">クリック座標</param>
        /// <param name="setPoint">クリックの垂線端点座標</param>
        /// <returns>Item1が、x方向。Item2が、y方向のスケール値。</returns>
        private (double, double) GetMouseScale(CadPoint clickPoint, CadPoint setPoint)
        {
            // Only the first row whose first value parses as an integer from 760 to 768 is used,
            // and rows whose first value is not a number are skipped.
            int find = CommandList.FindIndex(a => int.TryParse(a.ParamList[0], out int k) ? (k >= 760 && k <= 768) : false);
            if (find < 0)
            {
                return (1.0, 1.0);
            }
            int signCode = CommandList[find].GetCode(0);
            // The reference vector of the stretch row, which maps to a factor of 1 when the cursor
            // offset equals it.
            CadPoint stretchPoint = CommandList[find].GetPoint(1);
            CadPoint sepPoint = setPoint - clickPoint;
            // For example, a reference of (10,0) and a cursor offset of (20,5) give hsx = 2 and
            // hsy = 1, because a zero reference component keeps its factor at 1.
            double hsx = stretchPoint.X == 0 ? 1 : sepPoint.X / stretchPoint.X;
            double hsy = stretchPoint.Y == 0 ? 1 : sepPoint.Y / stretchPoint.Y;

            double sx, sy;
            // Codes 760 to 765 choose between independent, shared and absolute factors; 766 to 768
            // use no stretch.
            switch (signCode)
            {
                case 760:
                    sx = hsx;
                    sy = hsy;
                    break;

                case 761:
                    sx = hsx;
                    sy = hsx;
                    break;

                case 762:
                    sx = hsy;
                    sy = hsy;
                    break;

                case 763:
                    sx = hsx;
                    sy = Math.Abs(hsx);
                    break;

                case 764:
                    sx = Math.Abs(hsy);
                    sy = hsy;
                    break;

                case 765:
                    sx = Math.Abs(hsx);
                    sy = Math.Abs(hsy);
                    break;

                default:
                    sx = 1;
                    sy = 1;
                    break;
            }

            // The reference point and its scaled copy are kept so that code 6 points can move with
            // the stretch.
            mCode760Origin = stretchPoint;
            mCode760ScaledOrigin = stretchPoint.Copy();
            mCode760ScaledOrigin.Magnify(sx, sy);
            return (sx, sy);
        }

        /// <summary>
        /// 処理番号4の特殊値計算
        /// </summary>
        /// <param name="pa1">かぶりクリック1</param>
        /// <param name="pa2">かぶりクリック2</param>
        /// <param name="dp">座標データ群</param>
        /// <returns>特殊点を取得する。</returns>
        private CadPoint GetCode4Value(CadPoint[] pa1, CadPoint[] pa2, CadPoint dp, double scale)
        {
            double dx = dp.X;
            double dy = dp.Y;
            // The offset is scaled before the lines are shifted.
            dx *= scale;
            dy *= scale;
            CadPoint s1 = (pa1[1] - pa1[0]).UnitPoint();
            CadPoint s2 = (pa2[1] - pa2[0]).UnitPoint();
            // The second line's unit direction is flipped when the code-20 bottom point lies below
            // the top point.
            if (mLine20Bottom.Y - mLine20Top.Y < 0)
            {
                s2.Negative();
            }
            // The first line is shifted along the second line's direction by dy, the second line
            // is shifted along the first line's direction by dx, and their intersection is
            // returned.
            CadPoint ps1 = pa1[0] + s2 * dy;
            CadPoint ps2 = pa1[1] + s2 * dy;
            CadPoint pe1 = pa2[0] + s1 * dx;
            CadPoint pe2 = pa2[1] + s1 * dx;
            return CrossPointHelper.GetCrossPoint(ps1, ps2, pe1, pe2).P;
        }

        /// <summary>
        /// プレビュー画像で表示する、かぶりクリック線、かぶりクリック垂線、
        /// 取得座標、テキスト座標を生成します。
        /// </summary>
        /// <returns>基準となる場所(0,0)に描画する予定の図形群。</returns>
        private CadShapeArray CreatePreviewShapes(double textScale)
        {
            CadShapeArray list = new CadShapeArray();
            TextShape? lastTextShape = null;

            // The base offset added to every preview shape, set by a 500 row and scaled by the
            // text scale, while the row coordinates themselves stay unscaled.
            CadPoint pp = new CadPoint(0.0, 0.0);
            foreach (JwOptCommand cmd in CommandList)
            {
                int code1 = cmd.GetCode(0);
                if (code1 == 800)
                {
                    //尺度指定
                    continue;
                }
                else if (code1 >= 990 && code1 <= 999)
                {
                    //コメントと終わり
                    break;
                }
                else if (code1 >= 760 && code1 <= 768)
                {
                    //ストレッチ
                    continue;
                }
                else if (code1 == 700 || code1 == 750 || code1 == 751)
                {
                    //縮尺から引く尺度取得(プレビューではスルー)
                    continue;
                }
                else if (code1 == 500)
                {
                    //文字出力基準点(続けて書くのはこのコマンドの実装の都合です。修正しない)
                    pp = cmd.GetPoint(1) * textScale;
                }
                else if (code1 == 10000 || code1 == 11400 || code1 == 12930)
                {
                    continue;
                }
                else if (cmd.ParamList.Count > 10 && cmd.ParamList[9].ToLower() == "e")
                {
                    //円弧
                    CadPoint? cp = null;

                    // The preview radius is not scaled and the centre is taken from the raw
                    // offset, so arcs are drawn around the origin at their command size.
                    double r = cmd.GetValue(10);
                    double start = cmd.GetValue(4);
                    double end = cmd.GetValue(5);

                    double scale = cmd.GetValue(1);
                    cp = GetPreviewVertex(code1, cmd.GetPoint(2), lastTextShape);
                    if (cp != null)
                    {
                        double flat = 1.0;
                        if (r < 0)
                        {
                            // An ellipse keeps flatness 1 when parameter 11 is missing.
                            if (cmd.ParamList.Count > 11)
                            {
                                flat = cmd.GetValue(11);
                            }
                            r = -r;
                        }
                        CircleShape circle;
                        if (start == 0 && end == 360)
                        {
                            CircleShape cs = new CircleShape();
                            cs.P0.Set(cp);
                            cs.Radius = r;
                            cs.Flatness = flat;
                            cs.Offset(pp);
                            list.Add(cs);
                            circle = cs;
                        }
                        else
                        {
                            ArcShape arc = new ArcShape();
                            arc.P0.Set(cp);
                            arc.Radius = r;
                            arc.Flatness = flat;
                            arc.StartAngle = start;
                            double a = end - start;
                            if (a < 0)
                            {
                                a += 360;
                            }
                            arc.SweepAngle = a;
                            arc.Offset(pp);
                            list.Add(arc);
                            circle = arc;
                        }
                        // Codes 100 to 299 and code 8 are drawn in red to show geometry that
                        // follows the picked lines.
                        if (code1 / 100 == 1 || code1 / 100 == 2 || code1 == 8)
                        {
                            circle.LineStyle.Color = Color.Red.ToArgb();
                        }
                    }
                }
                else
                {
                    //線表示
                    CadPoint? cp1 = null;
                    CadPoint? cp2 = null;

                    if (cmd.ParamList.Count > 2)
                    {
                        // The second code is read as a number and truncated, and both points are
                        // placed by their own codes.
                        int code2 = (int)cmd.GetValue(1);
                        cp1 = GetPreviewVertex(code1, cmd.GetPoint(2), lastTextShape);
                        cp2 = GetPreviewVertex(code2, cmd.GetPoint(4), lastTextShape);
                        if (cp1 != null && cp2 != null)
                        {
                            if (cmd.ParamList.Count > 6)
                            {
                                if (cmd.ParamList[6] == "10000")
                                {
                                    //テキスト
                                    string text = GetTextString(cmd);

                                    TextShape tp = new TextShape();
                                    tp.P0.Set(cp1);
                                    // The angle runs from cp1 to cp2, as in AddTextShape.
                                    tp.Angle = (cp2 - cp1).GetAngle();
                                    tp.Text = text;
                                    // Text height follows the text scale; for example, a text
                                    // scale of 0.2 gives a height of 10 x 0.2 = 2.
                                    tp.TextStyle.FontHeight = (float)(mTextSize * textScale);
                                    tp.Basis = JwOptHelper.GetTextBasis(cmd.GetCode(7));
                                    tp.Offset(pp);
                                    list.Add(tp);
                                    // Later 300-series codes in the preview are placed relative to
                                    // this text.
                                    lastTextShape = tp;
                                    if (code1 == 8)
                                    {
                                        tp.TextStyle.Color = Color.Blue.ToArgb();
                                    }
                                    continue;
                                }
                                else if (cmd.ParamList[6] == "30000")
                                {
                                    //点
                                    CircleShape circle = new CircleShape();
                                    // A point row is shown as a small circle of fixed radius at
                                    // its first point.
                                    circle.Radius = mPreviewDotRadius;
                                    circle.P0.Set(cp1);
                                    circle.Offset(pp);
                                    list.Add(circle);
                                    continue;
                                }
                            }

                            LineShape ls = new LineShape();
                            ls.P0.Set(cp1);
                            ls.P1.Set(cp2);
                            ls.Offset(pp);
                            list.Add(ls);

                            // Lines for picked-line codes and code 8 are shown in red, and other
                            // lines keep the default color.
                            if (code1 / 100 == 1 || code1 / 100 == 2 || code1 == 8)
                            {
                                ls.LineStyle.Color = Color.Red.ToArgb();
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// プレビューモード時にかぶりクリックで使われる座標位置
        /// </summary>
        /// <param name="code">表・裏いずれかの処理</param>
        /// <param name="dp">相対座標</param>
        /// <param name="lastTextShape">直近の文字の図形</param>
        /// <returns>対応しないコードの場合はnull、それ以外はdpが戻ります。</returns>
        private CadPoint? GetPreviewVertex(int code, CadPoint dp, TextShape? lastTextShape)
        {
            // For 300-series codes, the text anchor is resolved exactly as in MakeShape, so the
            // preview shows text-relative points in place.
            if (code / 100 == 3)
            {
                //文字中心位置
                if (lastTextShape == null)
                {
                    return null;
                }
                return GetCode300Point(lastTextShape, code, dp);
            }
            // Any listed code returns the raw offset, so the preview shows the shape in its own
            // coordinates without picked lines; other codes hide the row.
            switch (code % 100)
            {
                case 0:     //かぶりクリック0基本
                case 1:     //かぶりクリック1裏
                case 2:     //かぶりクリック2裏
                case 3:     //かぶりクリック3裏(数値計算機能用)ワイプ用(0～3)
                case 4:     //かぶりクリック4裏(数値計算機能用)ワイプ用(0～3)
                case 5:     //かぶりクリック5裏(数値計算機能用)ワイプ用(0～3)
                case 6:     //かぶりクリック6裏(数値計算機能用)ワイプ用(0～3)
                case 8:     //かぶりクリック0表
                case 10:    //かぶりクリック0表反転
                case 11:    //かぶりクリック1表反転
                case 12:    //かぶりクリック2表
                case 20:    //かぶりクリック2裏
                    return dp;

                default:
                    return null;
            }
        }

        #endregion
    }
}
