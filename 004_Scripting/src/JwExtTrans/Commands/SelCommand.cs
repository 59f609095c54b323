/*
 * Acts as a scripted selection step: it snapshots the selection present at first start, lets the
 * user add line, circle or text shapes depending on mode, and on finish records only shapes absent
 * from that snapshot. WriteShape emits the recorded positions, and cancel restores the snapshot
 * and empties both lists. Mode 4 selects every selectable shape immediately instead of waiting for
 * the user.
 */
using System.Collections.Generic;
using System.Text;
using PreCad;
using PreCad.Tool;
using CadMath2D;
using PreCad.Shape;
using PreCad.Tool.Helper;
using PreCad.Script;
using PreCad.Document;
using SelectType = PreCad.Tool.SelectType;

namespace Scripting.JwExtTrans.Commands {
    class SelCommand : BatCommand {
        /// <summary>
        /// Mode 0 to 5, choosing the allowed shape kinds and the host select type.
        /// </summary>
        int mMode;
        protected override string Message => mComment;
        string mComment = "";
        /// <summary>
        /// Starting selection; restored on cancel and never written out.
        /// </summary>
        List<HitShape> mSavedSelectedShapes = new List<HitShape>();
        List<ShapePosition> mShapePositionList = new List<ShapePosition>();

        public SelCommand(int mode, string comment) {
            mMode = mode;
            mComment = comment;
        }

        public override bool IsFinishable => true;
        public override string SubMessage => Properties.Resources.Message_Sel;

        /// <summary>
        /// Shapes in the starting selection are never selectable; modes 1, 2, 4 and 5 allow lines,
        /// circles and text, mode 3 allows only text, and other modes allow nothing.
        /// </summary>
        public override bool IsShapeSelectable(CadShape shape) {
            if (mSavedSelectedShapes.FindIndex(s=>s.Shape == shape) >= 0) return false;
            if (mSavedSelectedShapes.FindIndex(s=>s.Shape == shape) < 0) 
                switch (mMode) {
                case 0: return false;
                case 1: return shape is LineShape || shape is CircleShape || shape is TextShape;
                case 2: return shape is LineShape || shape is CircleShape || shape is TextShape;
                case 3: return shape is TextShape;
                case 4: return shape is LineShape || shape is CircleShape || shape is TextShape;
                case 5: return shape is LineShape || shape is CircleShape || shape is TextShape;
                }
            return false;
        }

        public override bool OnStartCommand(PreCad.Plugin.IToolPluginHost tool) {
            tool.HideAnchorPoint();
            tool.IsSelectMode = true;

            // Mode 0 returns at once without saving the selection or showing a message; mode 4
            // leaves the select type unchanged.
            switch (mMode) {
            case 0: return true;
            case 1: tool.SelectType = SelectType.Line | SelectType.Circle | SelectType.Text | SelectType.IntElement; break;
            case 2: tool.SelectType = SelectType.Line | SelectType.Circle | SelectType.Text | SelectType.All; break;
            case 3: tool.SelectType = SelectType.Line | SelectType.Circle | SelectType.Text | SelectType.IntElement; break;
            case 5: tool.SelectType = SelectType.Line | SelectType.Circle | SelectType.Text | SelectType.IntElement; break;
            }
        
            // Empty lists mark the first start, so later starts keep the original snapshot.
            if (mSavedSelectedShapes.Count == 0 && mShapePositionList.Count == 0) {
                mSavedSelectedShapes.AddRange(tool.SelectedShapes);
                if(mMode==4) {
                    // Mode 4 records and selects every capturable shape outside the snapshot, with
                    // its hit point at the centre of its cached extent.
                    List<ShapePosition> sps = tool.CaptureAllShapes((CadShape s) => IsShapeSelectable(s));
                    foreach(ShapePosition sp in sps) {
                        bool found = false;
                        foreach(HitShape hs in mSavedSelectedShapes) {
                            if(sp.Shape == hs.Shape) {
                                found = true;
                                break;
                            }
                        }
                        if(!found) {
                            mShapePositionList.Add(sp);
                            tool.SelectedShapes.Add(new HitShape(sp, sp.Shape.GetCachedExtent(tool.DrawContext).Center()));
                        }
                    }
                    return true;
                }
            }

            ShowMessage(tool);
            // Mode 4 reaches this only on a later start, and then returns true.
            return mMode == 4;
        }

        /// <summary>
        /// Restores the snapshot and clears both lists, so the next start takes a fresh one.
        /// </summary>
        public override bool OnCancel(PreCad.Plugin.IToolPluginHost tool) {
            tool.SelectedShapes.Clear();
            tool.SelectedShapes.AddRange(mSavedSelectedShapes);
            mShapePositionList.Clear();
            mShapePositionList.TrimExcess();
            mSavedSelectedShapes.Clear();
            mSavedSelectedShapes.TrimExcess();

            tool.InvalidateView(false);
            return true;
        }

        /// <summary>
        /// Records each selected shape that is not in the snapshot and not yet recorded; for
        /// example, start with A, add B and C, and only B and C are recorded.
        /// </summary>
        public override bool OnFinish(PreCad.Plugin.IToolPluginHost tool) {
            foreach(HitShape hs in tool.SelectedShapes) {
                bool found = false;
                foreach(HitShape hs2 in mSavedSelectedShapes) {
                    if(hs.Shape == hs2.Shape) {
                        found = true;
                        break;
                    }
                }
                if(!found && mShapePositionList.FindIndex(sp=>sp.Shape == hs.Shape) < 0) {
                    mShapePositionList.Add(hs.Hit);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes each recorded position in order through the base overload, always passing 0 and
        /// false.
        /// </summary>
        public override bool WriteShape(StringBuilder sb,double scale) {
            foreach(ShapePosition sp in mShapePositionList) {
                WriteShape(sb, 0, sp, scale, false);
            }
            return true;
        }
    }
}
