/*
 * Draws a line parallel to a line the user picks. First a line is selected, then the start point
 * is clicked, and the end follows the cursor along the selected line's direction. OnShapeSelected
 * leaves select mode, and OnSetPoint builds the preview and finishes the line, after which the
 * tool returns to selecting.
 */
using CadMath2D;
using static CadMath2D.CrossPointHelper;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace Standard
{
    /// <summary>
    /// 指定した線の平行線ツール.
    /// </summary>
    public class ParaLineTool : IToolPlugin
    {
        private IToolPluginHost? mTool;

        private readonly CadPoint[] mP = new CadPoint[2];
        private readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 100, true);

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_ParaLine;
        public ToolCategory ToolCategory => ToolCategory.LINE;
        public Bitmap Icon => Resources.ic_tool_paraline_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool!.AddOptionItem(mLength, Resources.ToolOption_Length, 80);
        }

        public void OnActivated()
        {
            mTool!.SetStatusMessage(Resources.ToolStatusMessage_ParaLine_Set, Resources.ToolStatusMessage_ParaLine_Sel);
            mTool!.IsSelectMode = true;
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape;
        }

        public bool OnShapeSelected(CadPoint p)
        {
            // 選択線を確定して描画中に移るとき
            mTool!.IsSelectMode = false;
            return false;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var shape = ToolHelper.GetNewShape<LineShape>(mTool!, buttonAction == ButtonAction.Down);
            if (shape == null)
            {
                return false;
            }

            mTool!.ApplyAttributes(shape, 100);
            shape.Invalidate();

            for (var i = mTool!.ProcessCount; i < 2; i++)
            {
                mP[i] = p.Copy();
            }

            // Only LineShape is selectable and a selection precedes drawing, so the first selected
            // shape is cast directly; v is its unit direction.
            var k = mTool!.SelectedShapes[0].Shape;
            var lineShape = (LineShape)k;
            var v = lineShape.P1 - lineShape.P0;
            v.Unit();

            // Until the start point is fixed, only a wide support line through the cursor along
            // that direction is shown.
            if (mTool!.ProcessCount == 0)
            {
                ToolHelper.SetDisplayWideSupportLine(mTool!, p, v);
                return false;
            }

            // The end point is the foot of the perpendicular from the cursor to the line through
            // the start along v. Example: selected line (0,0)-(10,0), start (5,5) and cursor
            // (20,9) give end (20,5).
            var xp = GetPerpPoint(mP[0], mP[0] + v, p);

            shape.P0.Set(mP[0]);
            shape.P1.Set(xp.P);

            if (mLength.IsChecked)
            {
                // 指定長さ
                var u = (shape.P1 - shape.P0).UnitPoint();
                // u keeps the line on the cursor's side of the start. If the cursor projects onto
                // the start itself, the selected line's direction is used instead.
                if (!u.IsZero())
                {
                    shape.P1.Set(shape.P0 + u * mTool!.DocToPaper(mLength));
                }
                else
                {
                    shape.P1.Set(shape.P0 + v * mTool!.DocToPaper(mLength));
                }
            }

            // A click or cancel on the second step finishes the line and goes back to choosing a line.
            if (mTool!.ProcessCount == 1 && (buttonAction == ButtonAction.Up || buttonAction == ButtonAction.Cancel))
            {
                mTool!.IsSelectMode = true;
                mTool!.SelectedShapes.Clear();

                return true;
            }

            return false;
        }
    }
}
