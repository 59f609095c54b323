/*
 * One numbered point step: it takes either a clicked coordinate or, when PointFlag names a shape
 * kind, a selected shape with its hit point. Picked shapes are added to the host selection, and
 * the step remembers whether the shape was already selected so that cancelling removes only what
 * this step added. On end, it publishes its message, flag, index and point to the BatCommand
 * statics for the next step. GetPointList and WriteShape report the result converted by Origin and
 * scale.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Tool;
using PreCad.Tool.Helper;
using System.Collections.Generic;
using System.Text;

namespace Scripting.JwExtTrans.Commands
{
    /// <summary>
    /// 座標Pn, 図形選択Pn
    /// </summary>
    internal class PnCommand : PointBatCommand
    {
        /// <summary>
        /// The point number, shown as "No.{Index}" and written in the output.
        /// </summary>
        public readonly int Index;

        private ShapePosition ShapePosition;
        private CadPoint P;
        private bool mIsAlreadySelected;
        private string mMessage;
        private bool mIsFinishable;

        public override bool IsFinishable => mIsFinishable;

        public PnCommand(int index, string message, PointFlag pointFlag, bool isFinshable) : base(pointFlag)
        {
            Index = index;
            mMessage = message;
            mIsFinishable = isFinshable;
        }

        protected override string Message => MakeNumberMessage(mMessage, Index);

        /// <summary>
        /// Yields zero or one point, depending on whether a point has been set.
        /// </summary>
        public override IReadOnlyList<CadPoint> Points => P != null ? new[] { P } : System.Array.Empty<CadPoint>();

        public override string SubMessage => PointFlag switch
        {
            PointFlag.SelLine => Properties.Resources.Message_SelLine,
            PointFlag.SelCircle => Properties.Resources.Message_SelCircle,
            PointFlag.SelText => Properties.Resources.Message_SelText,
            _ => Properties.Resources.Message_SetPoint,
        };

        public override bool OnStartCommand(IToolPluginHost tool)
        {
            // Restarting discards the previous pick: its shape is removed from the host selection,
            // and the point is cleared.
            if (ShapePosition != null)
            {
                int index = tool.SelectedShapes.FindIndex(x => x.Shape == ShapePosition.Shape);
                if (index >= 0)
                {
                    tool.SelectedShapes.RemoveAt(index);
                }
            }
            ShapePosition = null;
            P = null;
            // An anchor already kept from an earlier start is shown; otherwise one is captured
            // from LastSetPoint but not displayed on this pass.
            if (PreviousPoint != null)
            {
                tool.SetAnchorPoint(PreviousPoint);
            }
            else
            {
                PreviousPoint = LastSetPoint?.Copy(); //フォーカス維持すると更新されないための対応
            }
            InitToolMode(tool);
            // Returns false so the step waits for a point or a selection.
            return false;
        }

        public override void OnEndCommand(IToolPluginHost tool)
        {
            SetLastMessage(mMessage);
            LastPointFlag = PointFlag;
            LastPointIndex = Index;
            LastSetPoint = P?.Copy();
        }

        public override bool OnFinish(IToolPluginHost tool)
        {
            return mIsFinishable; // isFinishable: 点の個数可変のものだけ確定で確定する
        }

        public override bool OnSetPoint(IToolPluginHost tool, CadPoint p, ButtonAction buttonAction)
        {
            // Stores a copy so that later changes to the caller's point do not alter P; the step
            // ends only on button release.
            P = p.Copy();
            ShowMessage(tool);
            return buttonAction == ButtonAction.Up;
        }

        public override void OnSelect(IToolPluginHost tool, ShapePosition shapePosition, CadPoint p)
        {
            // Records whether the shape was selected before this step, so that OnCancel leaves
            // such shapes selected.
            mIsAlreadySelected = tool.SelectedShapes.FindIndex(x => x.Shape == shapePosition.Shape) >= 0;
            if (!mIsAlreadySelected)
            {
                tool.SelectedShapes.Add(new HitShape(shapePosition, p));
            }
            ShapePosition = shapePosition;
            P = p.Copy();
        }
        public override bool OnSelected(IToolPluginHost tool)
        {
            // Reports whether a shape has been picked in this step.
            return ShapePosition != null;
        }

        public override bool OnCancel(IToolPluginHost tool)
        {
            if (ShapePosition != null && !mIsAlreadySelected)
            {
                int index = tool.SelectedShapes.FindIndex(x => x.Shape == ShapePosition.Shape);
                if (index >= 0)
                {
                    tool.SelectedShapes.RemoveAt(index);
                }
            }
            P = null;
            ShapePosition = null;
            mIsAlreadySelected = false;
            // Restores the anchor this step started from, so the next step chains from the earlier
            // point again.
            LastSetPoint = PreviousPoint?.Copy();
            return true; // 終了
        }

        /// <summary>
        /// Empty until a point is set; otherwise one entry, whose ShapePosition is null for a plain
        /// coordinate.
        /// </summary>
        public override List<(int pointId, CadPoint p, PointFlag pointFlag, ShapePosition hit)> GetPointList(double scale)
        {
            if (P == null)
            {
                return new List<(int, CadPoint, PointFlag, ShapePosition)>();
            }
            return new List<(int, CadPoint, PointFlag, ShapePosition)>
            {
                (Index, ConvertPoint(P, scale), PointFlag, ShapePosition)
            };
        }

        /// <summary>
        /// Writes only when both a point and a shape exist, so a coordinate-only step writes
        /// nothing and returns false.
        /// </summary>
        public override bool WriteShape(StringBuilder sb, double scale)
        {
            if (P == null)
            {
                return false;
            }
            if (ShapePosition == null)
            {
                return false;
            }
            return WriteShape(sb, Index, ShapePosition, scale, true);
        }
    }
}
