/*
 * Base for steps that collect points. The PointFlag fixed at construction chooses between free
 * coordinate input and hit-selection of one shape kind, and limits which shapes can be selected.
 * PreviousPoint is the anchor a step starts from.
 */
using PreCad.Plugin;
using PreCad.Shape;

namespace Scripting.JwExtTrans.Commands
{
    internal abstract class PointBatCommand : BatCommand
    {
        public CadMath2D.CadPoint PreviousPoint;

        public PointBatCommand(PointFlag pointFlag)
        {
            PointFlag = pointFlag;
        }

        public PointFlag PointFlag { get; }
        public override bool IsSingleSelect => true;

        public abstract System.Collections.Generic.IReadOnlyList<CadMath2D.CadPoint> Points { get; }

        /// <summary>
        /// Each selection flag accepts only its own shape type; None and any other flag reject
        /// every shape.
        /// </summary>
        public override bool IsShapeSelectable(CadShape shape)
        {
            if (PointFlag == PointFlag.SelLine)
            {
                return shape is LineShape;
            }
            if (PointFlag == PointFlag.SelCircle)
            {
                return shape is CircleShape;
            }
            if (PointFlag == PointFlag.SelText)
            {
                return shape is TextShape;
            }
            return false;
        }

        /// <summary>
        /// Coordinate flags turn select mode off, and shape flags turn on hit selection. The
        /// message is shown afterwards because ShowMessage picks its status slot from IsSelectMode.
        /// </summary>
        protected void InitToolMode(IToolPluginHost tool)
        {
            switch (PointFlag)
            {
                case PointFlag.None:
                default:
                    tool.IsSelectMode = false;
                    break;

                case PointFlag.SelLine:
                case PointFlag.SelCircle:
                case PointFlag.SelText:
                    tool.IsSelectMode = true;
                    tool.SelectType = PreCad.Tool.SelectType.Hit;
                    break;
            }
            ShowMessage(tool);
        }
    }
}
