/*
 * Measures the length and area of a polygon the user draws, and shows both in the Info text
 * option. The drawing state is the PolylineShape in the first pending NewShapeCommand, together
 * with isFinished. A release starts a polygon, double clicks append vertices, and other actions
 * move the last vertex to the cursor. Right-button release or OK finishes by dropping the trailing
 * vertex, and cancel removes one vertex and lowers ProcessCount. UpdateValue rescales the
 * measurements from paper to document units after each change and when the length unit changes.
 */
using System.Collections.Generic;
using CadMath2D;
using PreCad;
using PreCad.Document;
using PreCad.UI.PropertyEditor;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;

namespace Standard
{
    public class MeasureAreaTool : IToolPlugin
    {
        private IToolPluginHost mTool;
        /// <summary>
        /// This option only shows the result. It is overwritten on every UpdateValue.
        /// </summary>
        private readonly OptionItemText mInfo = new("Info", "0.0", isCommitOnLostFocus: true, isCommitOnTextChanged: true, isCommitOnEnterPressed: true);
        /// <summary>
        /// Starting as finished makes the first released click begin a new polygon.
        /// </summary>
        private bool isFinished = true;

        /// <inheritdoc/>
        public string Name => GetType().Name;

        /// <inheritdoc/>
        public string DisplayName => Properties.Resources.ToolName_MeasureArea;

        public string ToolTip => Properties.Resources.ToolTip_MeasureArea;

        /// <inheritdoc/>
        public ToolCategory ToolCategory => ToolCategory.MEASURE;

        /// <inheritdoc/>
        public System.Drawing.Bitmap Icon => Properties.Resources.ic_tool_measurearea;

        /// <inheritdoc/>
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        /// <inheritdoc/>
        public void OnActivating()
        {
            mTool.AddOptionItem(mInfo, Properties.Resources.ToolOption_Result);
            mTool.AddOptionItem(new OptionItemButton("EditOk","OK"), Properties.Resources.ToolOption_Finish, 80);
        }

        /// <inheritdoc/>
        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_MeasureAreaTool_Set, "");
            UpdateValue();
        }

        /// <inheritdoc/>
        public void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            menus.Add(mTool.CreateOkCommandMenuItem());
        }

        /// <inheritdoc/>
        public ContextMenuAction[] GetContextMenuActions()
        {
            // OK and cancel are offered only while a polygon is being drawn and its command still
            // exists.
            return new[]
                   {
                       new ContextMenuAction("EditOk",() => !isFinished && mTool.ModifyCommands.Count > 0,() =>
                                                                                                      {
                                                                                                          OnFinish();
                                                                                                      }),
                       new ContextMenuAction("EditCancel",() => !isFinished && mTool.ModifyCommands.Count > 0,() =>
                                                                                                      {
                                                                                                          DoCancel();
                                                                                                      }),
                   };
        }

        private void DoCancel()
        {
            var shape = GetPolylineShape();
            shape.Invalidate();
            // The polygon loses one vertex per cancel, while ProcessCount drops by one.
            if (shape.Points.Count > 0)
            {
                shape.RemoveLastPoint();
            }

            mTool.ProcessCount--;
            // When no vertex is left or the count falls to zero, the pending command is dropped
            // and drawing ends. A later click then starts from scratch.
            if (shape.Points.Count == 0 || mTool.ProcessCount <= 0)
            {
                mTool.ModifyCommands.Clear();
                isFinished = true;
            }

            UpdateValue();
            mTool.InvalidateView();
        }

        /// <inheritdoc/>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // A right-button release finishes from any state, and OnFinish ignores the call when
            // nothing is being drawn.
            if (buttonAction == ButtonAction.RButtonUp)
            {
                OnFinish();
                return false;
            }

            if (isFinished)
            {
                // While idle, only a button release starts a measurement. Moves and other actions
                // are ignored.
                if (buttonAction != ButtonAction.Up)
                {
                    return false;
                }

                // The previous, finished polygon stays pending until this point, so its result
                // remains visible until a new one begins.
                mTool.ModifyCommands.Clear();
                var shape = new PolylineShape();
                mTool.ModifyCommands.Add(new NewShapeCommand(shape));
                // The first click adds one vertex. The update below then sets that same vertex to
                // p again.
                shape.AddPoint(p.Copy());
                isFinished = false;
            }

            var lastShape = GetPolylineShape();
            if (lastShape == null)
            {
                return false;
            }

            // The shape is drawn and measured as closed, so the area covers the whole polygon
            // while it is still being drawn.
            lastShape.IsClosed = true;
            lastShape.Invalidate();
            // A double click appends a vertex, and any other action moves the last vertex to the
            // cursor.
            if (buttonAction == ButtonAction.DoubleClick)
            {
                lastShape.AddPoint(p.Copy());
            }
            else
            {
                if (lastShape.Points.Count > 0)
                {
                    lastShape.SetLastPoint(p.Copy());
                }
            }

            if (key.HasFlag(ModifierKey.Shift))
            {
                // With Shift held, the points and cursor go to ToolHelper.GetOrthogonalLastPoint
                // after the vertex update above.
                ToolHelper.GetOrthogonalLastPoint(lastShape.Points, p);
            }
            UpdateValue();
            return false;
        }

        /// <inheritdoc/>
        public bool OnProcessCountChanged(int oldValue,int newValue)
        {
            if(!isFinished && mTool.ModifyCommands.Count > 0 && mTool.ModifyCommands[0].GetNewShape() is PolylineShape shape && shape.Points.Count >= 2 )
            {
                // The anchor goes on the second-to-last vertex, the last fixed one, because the
                // last vertex follows the cursor. With fewer than two points the anchor is hidden.
                mTool.SetAnchorPoint(shape.Points[^2]);
                return true;
            }
            mTool.HideAnchorPoint();
            return true;
        }

        /// <inheritdoc/>
        public void OnNotifyChanged(NotifyMessage message, NotifyArgs args)
        {
            if (message == NotifyMessage.UnitOfLength)
            {
                UpdateValue();
            }
        }

        private void OnFinish()
        {
            var shape = GetPolylineShape();
            if (shape == null || isFinished)
            {
                return;
            }
            // This drops the vertex that was tracking the cursor, so [A, B, cursor] becomes [A, B]
            // before the final measurement.
            shape.RemoveLastPoint();
            shape.Invalidate();
            isFinished = true;
            mTool.InvalidateView();
            UpdateValue();
        }

        private PolylineShape GetPolylineShape()
        {
            if (mTool.ModifyCommands.Count == 0)
            {
                return null;
            }
            return mTool.ModifyCommands[0].GetNewShape() as PolylineShape;
        }

        private void UpdateValue()
        {
            // The scale is the document length of one paper unit. Length is multiplied by it once
            // and area by its square. With scale 100, a length of 2.5 becomes 250 and an area of
            // 0.5 becomes 5000.
            var scale = mTool.PaperToDoc(1,true);
            var shape = GetPolylineShape();
            // With no pending shape, the text keeps its previous value.
            if (shape != null)
            {
                var length = shape.Measure(MeasureType.Length) * scale;
                var area = shape.Measure(MeasureType.Area) * scale * scale;
                mInfo.Value = $"Length : {length}\nArea : {area}";
            }
        }
    }
}
