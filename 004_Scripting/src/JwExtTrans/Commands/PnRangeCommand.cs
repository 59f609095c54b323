/*
 * Collects a run of numbered points or shape picks, from the number after the previous step's last
 * index up to End; e.g. after No.3 with End 6 it asks for 4 to 6. mHitShapes holds one entry per
 * number, and mIndex is the offset of the current number from Start. In point mode, the last entry
 * is a live position overwritten on each move; a button release commits it and appends a new live
 * entry. Finishing and cancelling drop the last entry, and on end LastPointIndex and LastSetPoint
 * advance past the collected entries.
 */
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Tool;
using PreCad.Tool.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Scripting.JwExtTrans.Commands
{
    /// <summary>
    /// 座標Pi-Pj, 図形選択Pi-Pj
    /// </summary>
    internal class PnRangeCommand : PointBatCommand
    {
        public readonly int Start;
        public readonly int End;

        private int mIndex;
        /// <summary>
        /// Each entry holds the point, the shape (null in point mode), and whether the shape was
        /// already selected before this step.
        /// </summary>
        private List<(CadMath2D.CadPoint P, ShapePosition ShapePosition, bool IsAlreadSelected)> mHitShapes = new List<(CadMath2D.CadPoint, ShapePosition, bool)>();

        /// <summary>
        /// The flag and start number are read from the statics when the object is constructed, so
        /// they reflect the step that ended before construction.
        /// </summary>
        public PnRangeCommand(int end) : base(LastPointFlag)
        {
            Start = LastPointIndex + 1;
            End = end;
            mIndex = 0;
        }

        /// <summary>
        /// Passes an empty message, so the status always shows "No.n" followed by LastMessage.
        /// </summary>
        protected override string Message => MakeNumberMessage("", mIndex + Start);

        public override IReadOnlyList<CadMath2D.CadPoint> Points => mHitShapes.ConvertAll(x => x.P);

        public override bool IsFinishable => true;
        public override string SubMessage => PointFlag switch
        {
            PointFlag.SelLine => Properties.Resources.Message_SelLine,
            PointFlag.SelCircle => Properties.Resources.Message_SelCircle,
            PointFlag.SelText => Properties.Resources.Message_SelText,
            _ => Properties.Resources.Message_SetPoint,
        };

        public override bool OnStartCommand(IToolPluginHost tool)
        {
            InitToolMode(tool);
            if (PreviousPoint != null)
            {
                tool.SetAnchorPoint(PreviousPoint);
            }
            else
            {
                PreviousPoint = LastSetPoint?.Copy(); //フォーカス維持すると更新されないための対応
            }
            // When Start exceeds End there is nothing to collect and the step ends at once, e.g.
            // previous index 6 with End 5.
            return Start > End;
        }

        public override void OnEndCommand(IToolPluginHost tool)
        {
            // E.g. Start 4 with three entries sets LastPointIndex to 6; LastSetPoint changes only
            // if at least one entry exists.
            LastPointIndex = Start - 1 + mHitShapes.Count;
            if (mHitShapes.Count > 0)
            {
                LastSetPoint = mHitShapes.Last().P.Copy();
            }
        }

        public override bool OnFinish(IToolPluginHost tool)
        {
            // In point mode, the trailing live entry has not been committed by a release, so
            // finishing drops it; selection entries are kept.
            if (!tool.IsSelectMode)
            {
                if (mHitShapes.Count > 0)
                {
                    mHitShapes.RemoveAt(mHitShapes.Count - 1);
                    if (mIndex > 0)
                    {
                        mIndex--;
                    }
                }
            }
            return true;
        }

        public override bool OnCancel(IToolPluginHost tool)
        {
            if (mHitShapes.Count == 0)
            {
                return true; // 終了
            }

            var sp = mHitShapes[mHitShapes.Count - 1];
            // Deselects the shape only if this step added it to the selection.
            if (sp.ShapePosition != null && !sp.IsAlreadSelected)
            {
                int index = tool.SelectedShapes.FindIndex(x => x.Shape == sp.ShapePosition?.Shape);
                if (index >= 0)
                {
                    tool.SelectedShapes.RemoveAt(index);
                }
            }
            mHitShapes.RemoveAt(mHitShapes.Count - 1);
            // Cancelling at the first number ends the step; otherwise it steps back one number and
            // re-anchors to the entry before the new last one, or to PreviousPoint.
            if (mIndex == 0)
            {
                return true; // 終了
            }

            mIndex--;
            if (mHitShapes.Count >= 2)
            {
                tool.SetAnchorPoint(mHitShapes[mHitShapes.Count - 2].P);
            }
            else if (PreviousPoint != null)
            {
                tool.SetAnchorPoint(PreviousPoint);
            }
            ShowMessage(tool);
            return false;
        }

        public override bool OnSetPoint(IToolPluginHost tool, CadMath2D.CadPoint p, ButtonAction buttonAction)
        {
            // The first move creates the live entry; each move then replaces the last entry with p
            // itself rather than a copy.
            if (mHitShapes.Count == 0)
            {
                mHitShapes.Add((p.Copy(), null, false));
            }

            mHitShapes[mHitShapes.Count - 1] = (p, null, false);
            if (buttonAction == ButtonAction.Up)
            {
                // ダブルクリック時はOnSetPointで次の座標番号にすすみPnRangeCommand.OnSet(Point|Select)で反映される
                if (Start + mIndex >= End)
                {
                    return true; // 終了
                }
                mIndex++;
                mHitShapes.Add((p.Copy(), null, false));
                ShowMessage(tool);
            }
            return false;
        }

        public override void OnSelect(IToolPluginHost tool, ShapePosition shapePosition, CadMath2D.CadPoint p)
        {
            // The exists flag is stored with the entry so OnCancel does not deselect shapes that
            // were selected before.
            bool exists = (tool.SelectedShapes.FindIndex(x => x.Shape == shapePosition.Shape) >= 0);
            if (!exists)
            {
                tool.SelectedShapes.Add(new HitShape(shapePosition, p));
            }
            mHitShapes.Add((p, shapePosition, exists));
        }

        public override bool OnSelected(IToolPluginHost tool)
        {
            // Advances after each pick and ends at End, e.g. Start 4 and End 5: the first pick
            // moves mIndex to 1, and the second pick satisfies 4+1>=5 and ends.
            if (Start + mIndex >= End)
            {
                return true; // 終了
            }
            mIndex++;
            ShowMessage(tool);
            return false;
        }

        /// <summary>
        /// Point ids run from Start in entry order.
        /// </summary>
        public override List<(int pointId, CadMath2D.CadPoint p, PointFlag pointFlag, ShapePosition hit)> GetPointList(double scale)
        {
            if (mHitShapes.Count == 0)
            {
                return new List<(int, CadMath2D.CadPoint, PointFlag, ShapePosition)>();
            }

            var ps = new List<(int, CadMath2D.CadPoint, PointFlag, ShapePosition)>();
            for (int i = 0; i < mHitShapes.Count; i++)
            {
                var sp = mHitShapes[i];
                ps.Add((i + Start, ConvertPoint(sp.P, scale), PointFlag, sp.ShapePosition));
            }
            return ps;
        }

        public override bool WriteShape(StringBuilder sb, double scale)
        {
            if (mHitShapes.Count == 0)
            {
                return false;
            }

            // Coordinate-only entries are skipped, and the method returns true whenever any entry
            // exists, even if nothing was written.
            for (int i = 0; i < mHitShapes.Count; i++)
            {
                var sp = mHitShapes[i].ShapePosition;
                if (sp == null)
                {
                    continue;
                }
                WriteShape(sb, i + Start, sp, scale, true);
            }
            return true;
        }
    }
}
