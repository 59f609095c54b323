using CadMath2D;
using PreCad.Shape;
using PreCad.Tool;

namespace Scripting.JwOpt4
{
    internal partial class JwOpt4Item
    {
        /// <summary>
        /// 線長さ指示(14xxxコード)。
        /// Writes the length of the segment lp1-lp2, in document units, as a text with the current
        /// text attributes, centred above the segment's midpoint and turned along it.
        /// </summary>
        /// <param name="tool">ツールクラス</param>
        /// <param name="lp1">始点座標</param>
        /// <param name="lp2">終点座標</param>
        private void AddLineLengthText(PreCad.Plugin.IToolPluginHost tool, CadPoint lp1, CadPoint lp2)
        {
            double length = tool.PaperToDoc((lp2 - lp1).Hypot(), true);
            TextShape ts = new TextShape();
            ts.Text = length.ToString("0.###");
            ts.Basis = ShapeBasis.BottomCenter;
            ts.P0.Set((lp1 + lp2) * 0.5);
            ts.Angle = (lp2 - lp1).GetAngle360();
            tool.ApplyAttributes(ts, new int[] { 300 });
            tool.ModifyCommands.Add(new NewShapeCommand(ts, null));
        }
    }
}
