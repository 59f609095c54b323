/*
 * Combines two selected shapes with a boolean operation (AND, OR, SUB or XOR) and replaces both
 * with the result. IsShapeSelectable filters the picks. Once a second shape is picked,
 * OnShapeSelected runs DoOperation. That method either flattens both shapes to point lists and
 * queues one closed polyline per result contour, or converts both to path elements and queues a
 * single path shape. Both branches copy line and fill style from the first selected shape, place
 * the result on its layer, and queue removal of both originals in ModifyCommands before
 * OnShapeSelected calls UpdateShape.
 */
using CadMath2D;
using CadMath2D.Path;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System.Collections.Generic;
using System.Drawing;

namespace Standard
{
    public class OperationTool : IToolPlugin
    {
        private IToolPluginHost mTool;
        /// <summary>
        /// When checked, the result is built from flattened polylines instead of path elements, and
        /// each result contour becomes its own shape.
        /// </summary>
        private OptionItemBoolean mPolylining = new OptionItemBoolean("Polyline", false);

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_Operation;

        public string ToolTip => Resources.ToolTip_Operation;

        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;

        public Bitmap Icon => Resources.ic_tool_operation;

        /// <summary>
        /// The first string of each item is the value the switches in both DoOperation branches
        /// compare against.
        /// </summary>
        private static readonly OptionItemSelector.SelectorItem[] ops = new OptionItemSelector.SelectorItem[]
        {
            new OptionItemSelector.SelectorItem("and", "AND"),
            new OptionItemSelector.SelectorItem("or", "OR"),
            new OptionItemSelector.SelectorItem("sub", "SUB"),
            new OptionItemSelector.SelectorItem("xor", "XOR")
        };

        /// <summary>
        /// Starts on "or"; any value outside the four keys also falls back to OR in both branches.
        /// </summary>
        private readonly OptionItemSelector mOperation =
            new OptionItemSelector("Operation", ops, "or", null);

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mOperation, Resources.ToolOption_Operation, 80);
            mTool.AddOptionItem(mPolylining, Resources.ToolOption_Polylining, 80, Resources.ToolTip_Operation_Polylining);
        }

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            // Circles, beziers and paths pass as they are, polylines and splines only when closed,
            // and arcs and every other type fail.
            if (shape is ArcShape) return false;
            if (shape is CircleShape) return true;
            if (shape is PolylineShape poly && poly.IsClosed) return true;
            if (shape is SplineShape spline && spline.IsClosed) return true;
            if (shape is BezierShape) return true;
            if (shape is PathShape) return true;

            return false;
        }

        public string GetCouldNotSelectMessage(CadShape shape)
        {
            // A reason is given only for open polylines and splines; every other rejected shape
            // gets null.
            if (shape is PolylineShape polyline && !polyline.IsClosed)
            {
                return Resources.ToolError_PolylineNotClosed;
            }
            if (shape is SplineShape spline && !spline.IsClosed)
            {
                return Resources.ToolError_SplineNotClosed;
            }
            return null;
        }

        public bool OnShapeSelected(CadPoint p)
        {
            // 図形が2個選択されたとき
            if (mTool.SelectedShapes.Count == 2)
            {
                // Nothing happens before the second pick. A failed operation clears the selection
                // so the user starts over with two fresh picks. On success, UpdateShape is called
                // while the queued commands are in place, and then the selection is cleared.
                if (DoOperation())
                {
                    mTool.UpdateShape();
                    mTool.SelectedShapes.Clear();
                    return true;
                }
                else
                {
                    mTool.SelectedShapes.Clear();
                }
            }

            return false; // 次の図形を選択できるようにfalse
        }

        private bool DoOperation()
        {
            // The branch follows the Polyline option as it stands at the moment of the second
            // pick.
            if (mPolylining.IsChecked)
            {
                return DoOperationAsPolyline();
            }
            else
            {
                return DoOperationAsPath();
            }
        }

        private bool DoOperationAsPolyline()
        {
            string ope = mOperation.Value;

            CadShape shape0 = mTool.SelectedShapes[0].Shape;
            CadShape shape1 = mTool.SelectedShapes[1].Shape;

            // A null result from GetPolyline becomes an empty list, so a shape that cannot be
            // flattened enters the operation as an empty contour.
            IReadOnlyList<CadPoint> poly0 = shape0.GetPolyline(mTool.DrawContext)?.Points ?? new List<CadPoint>();
            IReadOnlyList<CadPoint> poly1 = shape1.GetPolyline(mTool.DrawContext)?.Points ?? new List<CadPoint>();
            BooleanOperation.Operation op = ope switch
            {
                "and" => BooleanOperation.Operation.AND,
                "or" => BooleanOperation.Operation.OR,
                "sub" => BooleanOperation.Operation.SUB,
                "xor" => BooleanOperation.Operation.XOR,
                _ => BooleanOperation.Operation.OR,
            };

            // Each returned point list becomes its own closed polyline and its own NewShapeCommand
            // on the first shape's layer.
            foreach (var pts in BooleanOperation.DoBooleanOperation(poly0, poly1, op))
            {
                var poly = new PolylineShape();
                poly.AddPoints(pts);
                poly.IsClosed = true;
                // Styles are taken from the first selected shape only, so the second shape's style
                // is lost when it is removed.
                if (mTool.SelectedShapes[0].Shape.GetAttribute(ShapeAttribute.ATTR_LINE_STYLE) is LineStyle linestl)
                {
                    poly.LineStyle.Set(linestl);

                }
                if (mTool.SelectedShapes[0].Shape.GetAttribute(ShapeAttribute.ATTR_FILL_STYLE) is FillStyle fillstyl)
                {
                    poly.FillStyle.Set(fillstyl);
                }
                mTool.ModifyCommands.Add(new NewShapeCommand(poly, mTool.SelectedShapes[0].Hit.Layer));
            }

            // The originals are removed only when ModifyCommands holds something. An empty result
            // leaves both shapes in place and returns false, and OnShapeSelected turns that into a
            // cleared selection.
            if (mTool.ModifyCommands.Count > 0)
            {
                mTool.ModifyCommands.Add(new RemoveShapeCommand(mTool.SelectedShapes[0].Hit));
                mTool.ModifyCommands.Add(new RemoveShapeCommand(mTool.SelectedShapes[1].Hit));
                return true;
            }

            return false;
        }
        private bool DoOperationAsPath()
        {
            string ope = mOperation.Value;

            CadShape shape0 = mTool.SelectedShapes[0].Shape;
            CadShape shape1 = mTool.SelectedShapes[1].Shape;

            // GetPathElementList gives null for a shape the converter cannot handle, and that null
            // skips the operation so the method returns false.
            IReadOnlyList<IPathElement> path0 = GetPathElementList(shape0);
            IReadOnlyList<IPathElement> path1 = GetPathElementList(shape1);
            BooleanOperation3.Operation op = ope switch
            {
                "and" => BooleanOperation3.Operation.AND,
                "or" => BooleanOperation3.Operation.OR,
                "sub" => BooleanOperation3.Operation.SUB,
                "xor" => BooleanOperation3.Operation.XOR,
                _ => BooleanOperation3.Operation.OR,
            };
            if (path0 != null && path1 != null)
            {
                // Unlike the polyline branch, the whole result goes into one PathShape, however
                // many contours it has.
                var dst = BooleanOperation3.DoBooleanOperation(path0, path1, op);
                var pathShape = new PathShape();
                pathShape.AddPath(dst);
                if (mTool.SelectedShapes[0].Shape.GetAttribute(ShapeAttribute.ATTR_LINE_STYLE) is LineStyle linestl)
                {
                    pathShape.LineStyle.Set(linestl);

                }
                if (mTool.SelectedShapes[0].Shape.GetAttribute(ShapeAttribute.ATTR_FILL_STYLE) is FillStyle fillstyl)
                {
                    pathShape.FillStyle.Set(fillstyl);
                }
                mTool.ModifyCommands.Add(new NewShapeCommand(pathShape, mTool.SelectedShapes[0].Hit.Layer));

                // After the NewShapeCommand just added, this always passes, so both originals are
                // queued for removal whenever both paths were built.
                if (mTool.ModifyCommands.Count > 0)
                {
                    mTool.ModifyCommands.Add(new RemoveShapeCommand(mTool.SelectedShapes[0].Hit));
                    mTool.ModifyCommands.Add(new RemoveShapeCommand(mTool.SelectedShapes[1].Hit));
                    return true;
                }
            }
            return false;
        }

        private IReadOnlyList<IPathElement> GetPathElementList(CadShape s)
        {
            // Path shapes are used as they are, without conversion.
            if (s is PathShape path)
            {
                return path.PathElements;
            }
            var path1 = CreatePathShape(s);

            return path1?.PathElements;
        }

        private PathShape CreatePathShape(CadShape shape)
        {
            var path = new PathShape();
            // The boolean result of AddShapeToPath decides between returning the filled path and
            // returning null.
            if(ShapeConverters.AddShapeToPath(path, shape, true))
            {
                return path;
            }
            else
            {
                return null;
            }
        }
    }
}
