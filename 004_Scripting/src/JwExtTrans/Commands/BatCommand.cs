/*
 * Base for the steps of a scripted batch, each driven by tool-host callbacks (start, set point,
 * select, selected, finish, cancel, end) whose bool results the host reads. Static fields carry
 * state from one step to the next: the last message, point flag and index, the origin set by a
 * base-point step, and the last placed point used as an anchor. The static WriteShape serialises
 * lines, circles, arcs and text as text lines, with coordinates taken relative to Origin and
 * divided by scale. When enabled, it writes a text-basis line only when the basis changes from the
 * previous text.
 */
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace Scripting.JwExtTrans.Commands
{
    internal abstract class BatCommand
    {
        /// <summary>
        /// Holds the most recent non-empty message so that a step with an empty message can reuse
        /// it through MakeNumberMessage.
        /// </summary>
        public static string LastMessage = "";
        /// <summary>
        /// LastPointFlag and LastPointIndex let a following PnRangeCommand keep the selection kind
        /// and continue the numbering, e.g. after step No.3 the range starts at 4.
        /// </summary>
        public static PointFlag LastPointFlag = PointFlag.None;
        /// <summary>
        /// Shared and changed in place by P0Command through Origin.Set, so every ConvertPoint
        /// result is relative to the last confirmed base point.
        /// </summary>
        public static CadMath2D.CadPoint Origin = new CadMath2D.CadPoint();
        public static int LastPointIndex = 0;
        /// <summary>
        /// Last confirmed point, which point steps use as their starting anchor; the default
        /// OnEndCommand clears it.
        /// </summary>
        public static CadMath2D.CadPoint? LastSetPoint = null;
        /// <summary>
        /// TextBasis starts at -1, outside the 0–8 range, so the first text written with
        /// IsWriteTextBasis on always emits a basis line.
        /// </summary>
        public static bool IsWriteTextBasis = false;
        public static int TextBasis = -1;

        protected abstract string Message { get; }
        public abstract string SubMessage { get; }

        public abstract bool OnStartCommand(IToolPluginHost tool);

        public abstract bool OnCancel(IToolPluginHost tool);
        public virtual bool IsSingleSelect => false;
        public virtual bool IsFinishable => false;

        /// <summary>
        /// Clears the anchor so a step that places no point does not hand a stale point to the next
        /// step.
        /// </summary>
        public virtual void OnEndCommand(IToolPluginHost tool)
        {
            LastSetPoint = null;
        }

        public virtual bool OnFinish(IToolPluginHost tool)
        {
            return false;
        }

        public virtual bool OnSetPoint(IToolPluginHost tool, CadMath2D.CadPoint p, ButtonAction buttonAction)
        {
            return false;
        }

        public virtual bool IsShapeSelectable(CadShape shape)
        {
            return false;
        }

        public virtual void OnSelect(IToolPluginHost tool, ShapePosition shapePosition, CadMath2D.CadPoint p)
        {
        }

        /// <summary>
        /// Pn, P0の確定ボタン押下イベント
        /// 続けて図形選択を行う場合はtrue
        /// </summary>
        /// <param name="tool"></param>
        /// <returns></returns>
        public virtual bool OnSelected(IToolPluginHost tool)
        {
            return false;
        }

        public virtual void OnCaptured(IToolPluginHost tool, IReadOnlyList<ShapePosition> captured, CadMath2D.CadRect tr)
        {
        }

        /// <summary>
        /// 座標と図形位置のリスト
        /// 座標の表示整形のためにscaleが渡される
        /// </summary>
        public virtual List<(int pointId, CadMath2D.CadPoint p, PointFlag pointFlag, ShapePosition hit)> GetPointList(double scale)
            => new List<(int, CadMath2D.CadPoint, PointFlag, ShapePosition)>();

        public virtual bool WriteShape(StringBuilder sb, double scale)
        {
            return false;
        }

        /// <summary>
        /// An empty message yields the number plus the remembered message, e.g. index 3 with
        /// LastMessage "pick" gives "No.3 pick"; a non-empty message is returned unchanged, without
        /// a number.
        /// </summary>
        public string MakeNumberMessage(String message, int index)
        {
            if (message == "")
            {
                return $"No.{index} {LastMessage}";
            }

            return message;
        }

        /// <summary>
        /// In select mode the text goes into the second status slot, otherwise into the first; a
        /// null Message is shown as empty.
        /// </summary>
        public void ShowMessage(IToolPluginHost tool)
        {
            var message = Message ?? "";
            if (tool.IsSelectMode)
            {
                tool.SetStatusMessage("", message);
            }
            else
            {
                tool.SetStatusMessage(message, "");
            }
        }

        /// <summary>
        /// With singleSelect set, each shape is preceded by a header line "hhp" plus the number
        /// plus a type code (ln, ci or ch). Shapes of any other type write nothing and return
        /// false. G15 writes up to 15 significant digits.
        /// </summary>
        public static bool WriteShape(StringBuilder sb, int i, ShapePosition sp, double scale, bool singleSelect)
        {
            var line = sp.Shape as LineShape;
            if (line != null)
            {
                var p0 = ConvertPoint(line.P0, scale);
                var p1 = ConvertPoint(line.P1, scale);
                if (singleSelect)
                {
                    sb.AppendLine($"hhp{i}ln");
                }
                sb.AppendLine($" {p0.X:G15} {p0.Y:G15} {p1.X:G15} {p1.Y:G15}");
                return true;
            }

            if (sp.Shape is CircleShape circle)
            {
                if (singleSelect)
                {
                    sb.AppendLine($"hhp{i}ci");
                }
                var c = ConvertPoint(circle.P0, scale);
                // The radius is only divided by scale; unlike points, it is not shifted by Origin.
                var r = circle.Radius / scale;
                var fl = circle.Flatness;
                var an = circle.Angle;
                if (circle is ArcShape arc)
                {
                    double sa, ea;
                    // Both angles are normalised to 0–360, and for a negative sweep they are
                    // swapped, e.g. start 30 and sweep -60 give end 330, then sa=330 and ea=30,
                    // the same 60-degree arc taken counter-clockwise.
                    sa = CadMath2D.CadMath.NormalizeAngle360(arc.StartAngle);
                    ea = CadMath2D.CadMath.NormalizeAngle360(arc.StartAngle + arc.SweepAngle);

                    if (arc.SweepAngle < 0)
                    {
                        var t = ea;
                        ea = sa;
                        sa = t;
                    }
                    sb.AppendLine($"ci {c.X:G15} {c.Y:G15} {r:G15} {sa:G15} {ea:G15} {fl:G15} {an:G15}");
                }
                else
                {
                    // A circle with flatness 1 writes only its centre and radius; other circles
                    // write 0 0 in the angle slots, followed by flatness and angle.
                    if (CadMath2D.CadMath.FloatEQ(circle.Flatness, 1))
                    {
                        sb.AppendLine($"ci {c.X:G15} {c.Y:G15} {r:G15}");
                    }
                    else
                    {
                        sb.AppendLine($"ci {c.X:G15} {c.Y:G15} {r:G15} 0 0 {fl:G15} {an:G15}");
                    }
                }

                return true;
            }

            if (sp.Shape is TextShape ts)
            {
                if (IsWriteTextBasis)
                {
                    // Maps the basis to 0–8 in row order from top-left to bottom-right; any other
                    // value maps to 0.
                    int tb = ts.Basis switch
                    {
                        ShapeBasis.TopLeft => 0,
                        ShapeBasis.TopCenter => 1,
                        ShapeBasis.TopRight => 2,
                        ShapeBasis.CenterLeft => 3,
                        ShapeBasis.Center => 4,
                        ShapeBasis.CenterRight => 5,
                        ShapeBasis.BottomLeft => 6,
                        ShapeBasis.BottomCenter => 7,
                        ShapeBasis.BottomRight => 8,
                        _ => 0,
                    };
                    // TextBasis is static, so consecutive texts with the same basis share one
                    // basis line even across calls and steps.
                    if (tb != TextBasis)
                    {
                        TextBasis = tb;
                        sb.AppendLine($"cc{TextBasis}");
                    }
                }
                // The text's point pair is obtained through a temporary draw context, and s is the
                // vector from the first converted point to the second.
                var tl = PreCad.DrawContext.GetTemporaryDC();
                var pts = ts.GetTextPoints(tl);
                var p0 = ConvertPoint(pts[0], scale);
                var p1 = ConvertPoint(pts[1], scale);
                var s = p1 - p0;
                if (singleSelect)
                {
                    sb.AppendLine($"hhp{i}ch");
                }
                // The text follows a single leading double quote with no closing quote and runs to
                // the end of the line.
                var text = General.RemoveNewlinesTabs(ts.Text);
                sb.AppendLine($"ch {p0.X:G15} {p0.Y:G15} {s.X:G15} {s.Y:G15} \"{text}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Subtracts Origin, then divides by scale, e.g. Origin (10,20), p (30,40) and scale 2 give
        /// (10,10).
        /// </summary>
        public static CadMath2D.CadPoint ConvertPoint(CadMath2D.CadPoint p, double scale)
        {
            return (p - Origin) / scale;
        }

        /// <summary>
        /// Empty messages are ignored, so LastMessage keeps the previous text.
        /// </summary>
        public static void SetLastMessage(string message)
        {
            if (message != "")
            {
                LastMessage = message;
            }
        }
    }
}
