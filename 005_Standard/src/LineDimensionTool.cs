/*
 * Creates dimension shapes for a selected line, circle or arc. The tool starts in select mode.
 * IsShapeSelectable accepts lines and true circles, and OnShapeSelected leaves select mode so that
 * later points place the dimension. Each OnSetPoint rebuilds one pending NewShapeCommand from the
 * first selected shape and the cursor, choosing a builder by shape type and by the circle or arc
 * selector value. SetPoint places linear dimensions by dropping the cursor onto lines through the
 * measured endpoints. A double click returns to select mode with the selection cleared.
 */
using System;
using CadMath2D;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.UI.ToolControl;

namespace Standard
{
    public class LineDimensionTool : IToolPlugin
    {
        public enum CircleDimensionMode
        {
            Line,
            Radius,
            Diameter
        }

        public enum ArcDimensionMode
        {
            Radius,
            ArcDimension,
            ArcDimensionRadial
        }

        private IToolPluginHost mTool;
        private readonly DimensionShapeOptions mDimensionOptions = new(0, DimensionShapeOptions.Options.None);
        private CircleDimensionMode mCircleDimensionMode;

        /// <summary>
        /// The static circleModes array is initialized before any instance field, so it is ready
        /// here. The selector starts on "Dimension".
        /// </summary>
        private readonly OptionItemSelector mCircleMode = new("CircleMode", circleModes, "Dimension");

        private static readonly OptionItemSelector.SelectorItem[] circleModes =
        {
            new("Dimension", Properties.Resources.ToolOption_CircleMode_Dimension),
            new("Radius", Properties.Resources.ToolOption_CircleMode_Radius),
            new("Diameter", Properties.Resources.ToolOption_CircleMode_Diameter)
        };

        /// <summary>
        /// The selector starts on "Radius". Its item keys are the strings the arc switch in
        /// OnSetPoint compares against.
        /// </summary>
        private readonly OptionItemSelector mArcMode = new("ArcMode", arcModes, "Radius");
        private ArcDimensionMode mArcDimensionMode;

        /// <summary>
        /// There are four entries here, including "Angle", which has its own branch in OnSetPoint.
        /// </summary>
        private static readonly OptionItemSelector.SelectorItem[] arcModes =
        {
            new("Radius", Properties.Resources.ToolOption_ArcMode_Radius),
            new("ArcDimension", Properties.Resources.ToolOption_ArcMode_ArcDimension),
            new("ArcDimensionRadial", Properties.Resources.ToolOption_ArcMode_ArcDimensionRadial),
            new("Angle", Properties.Resources.ToolOption_ArcMode_Angle)
        };

        /// <inheritdoc/>
        public string Name => GetType().Name;

        /// <inheritdoc/>
        public string DisplayName => Properties.Resources.ToolName_LineDimension;

        public string ToolTip => Properties.Resources.ToolTip_LineDimension;

        /// <inheritdoc/>
        public ToolCategory ToolCategory => ToolCategory.DIMENSION;

        /// <inheritdoc/>
        public System.Drawing.Bitmap Icon => Properties.Resources.ic_tool_linedimension;

        public CircleDimensionMode CircleMode { get => mCircleDimensionMode; set => mCircleDimensionMode = value; }
        public ArcDimensionMode ArcMode { get => mArcDimensionMode; set => mArcDimensionMode = value; }

        /// <inheritdoc/>
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        /// <inheritdoc/>
        public void OnActivating()
        {
            mTool.AddOptionItem(mCircleMode, Properties.Resources.ToolOption_CircleMode);
            mTool.AddOptionItem(mArcMode, Properties.Resources.ToolOption_ArcMode);

            mTool.AddShapeOptions(mDimensionOptions);
        }

        /// <inheritdoc/>
        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_LineDimension_Set, Properties.Resources.ToolStatusMessage_LineDimension_Sel);
            // Select mode makes the first clicks pick a shape rather than place a dimension.
            mTool.IsSelectMode = true;
        }

        /// <inheritdoc/>
        public bool IsShapeSelectable(CadShape shape)
        {
            if (shape is LineShape)
            {
                return true;
            }

            if (shape is CircleShape e)
            {
                // Only circles whose Flatness equals 1 within FloatEQ tolerance can be picked.
                // Ellipses fail this test and get the message from GetCouldNotSelectMessage.
                return CadMath.FloatEQ(e.Flatness, 1);
            }

            return false;
        }

        /// <inheritdoc/>
        public string GetCouldNotSelectMessage(CadShape shape)
        {
            if (shape is CircleShape e && !CadMath.FloatEQ(e.Flatness, 1))
            {
                return Properties.Resources.ToolError_EllipseCannotSelected;
            }

            // Null means no specific message for this shape.
            return null;
        }

        /// <inheritdoc/>
        public bool OnShapeSelected(CadPoint p)
        {
            mTool.IsSelectMode = false;
            return false;
        }

        /// <inheritdoc/>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // With nothing selected, the point is not consumed and true is returned.
            if (mTool.SelectedShapes.Count == 0)
            {
                return true;
            }
            // Only the first selected shape is dimensioned.
            var shape = mTool.SelectedShapes[0].Shape;
            switch (shape)
            {
                // Every builder clears ModifyCommands first, so the dimension is replaced on each
                // point rather than piling up.
                case LineShape line:
                    ForLine(line, p);
                    break;
                // Arcs are matched before circles. In Radius mode an arc reuses the circle radius
                // builder with its center and radius.
                case ArcShape arc:
                // A selector value that matches no case adds no command.
                switch (mArcMode.Value)
                {
                    case "Radius": ForCircleToRadius(arc, p); break;
                    case "ArcDimension": ForArcToArcDimension(arc, p, false); break;
                    case "ArcDimensionRadial": ForArcToArcDimension(arc, p, true); break;
                    case "Angle": ForArcToAngle(arc, p); break;
                }
                    break;
                case CircleShape circle:
                    switch (mCircleMode.Value)
                    {

                        case "Dimension":
                            ForCircleToLineDimension(circle, p);
                            break;
                        case"Radius":
                            ForCircleToRadius(circle, p);
                            break;
                        case"Diameter":
                            ForCircleToDiameter(circle, p);
                            break;
                    }
                    break;
            }

            // A double click closes the dimension and returns to picking shapes. Any other action
            // returns false, so the preview goes on following the cursor.
            if (mTool.ProcessCount >= 0 && buttonAction == ButtonAction.DoubleClick)
            {
                mTool.IsSelectMode = true;
                mTool.SelectedShapes.Clear();

                return true;
            }
            return false;
        }

        private void ForLine(LineShape line, CadPoint p)
        {
            mTool.ModifyCommands.Clear();

            var dst = new DimensionShape();
            dst.P0.Set(line.P0);
            dst.P1.Set(line.P1);
            // The offset direction is the unit vector along the line, turned a quarter turn.
            var v = (line.P1 - line.P0).UnitPoint();
            v.Rotate90();
            // A zero-length line has no direction. The tool then resets and goes back to select
            // mode without adding a command.
            if (v.IsZero())
            {
                mTool.IsSelectMode=true;
                mTool.ResetProcess();

                return;
            }
            SetPoint(dst, line.P0, line.P1, v, p);
            mTool.ApplyDimensionShapeOptions(dst, mDimensionOptions);

            mTool.ModifyCommands.Add(new NewShapeCommand(dst));
        }

        private void ForCircleToLineDimension(CircleShape src, CadPoint p)
        {
            mTool.ModifyCommands.Clear();

            var dst = new DimensionShape();
            mTool.SetAnchorPoint(src.P0);

            // For a true circle the axes are turned to the cursor angle plus a quarter turn, so
            // the measured diameter rotates with the pointer. Otherwise the shape's Angle, in
            // degrees, is converted to radians.
            var angle = CadMath.FloatEQ(src.Flatness, 1) ? (p - src.P0).GetAngle() + Math.PI / 2 : CadMath.DegToRad(src.Angle);
            // These are the ends of the two diameters before rotation: list[0] and list[1] on the
            // first axis, and list[2] and list[3] on the second, scaled by Flatness.
            var list = new[]
                       {
                           new CadPoint(src.P0.X - src.Radius, src.P0.Y),
                           new CadPoint(src.P0.X + src.Radius, src.P0.Y),
                           new CadPoint(src.P0.X, src.P0.Y - src.Radius * src.Flatness),
                           new CadPoint(src.P0.X, src.P0.Y + src.Radius * src.Flatness)
                       };
            foreach (var e in list)
            {
                e.Rotate(src.P0, angle);
            }

            var v0 = (list[1] - list[0]).UnitPoint();
            var v1 = (list[3] - list[2]).UnitPoint();
            // A zero radius gives a zero axis vector, so the process is reset and nothing is
            // added.
            if (v0.IsZero())
            {
                mTool.ResetProcess();
                return;
            }

            var pp = p - src.P0;
            // The axis the cursor lies less along is measured, offset toward the cursor along the
            // other axis. For example, with v0=(1,0), v1=(0,1) and the cursor 1 along v0 and 5
            // along v1, 1 < 5 selects list[0]–list[1], offset along v1.
            if (Math.Abs(CadPoint.Dot(v0, pp)) < Math.Abs(CadPoint.Dot(v1, pp)))
            {
                SetPoint(dst, list[0], list[1], v1, p);
            }
            else
            {
                SetPoint(dst, list[2], list[3], v0, p);
            }

            mTool.ApplyDimensionShapeOptions(dst, mDimensionOptions);

            mTool.ModifyCommands.Add(new NewShapeCommand(dst));
        }

        private void ForCircleToRadius(CircleShape src, CadPoint p)
        {
            mTool.ModifyCommands.Clear();

            var dst = new RadiusShape();
            mTool.SetAnchorPoint(src.P0);

            // The cursor offset is scaled to the radius. With center (0,0), radius 10 and cursor
            // (3,4), v becomes (6,8), the circle point in the cursor's direction.
            var v = p - src.P0;
            v.Unit();
            v.Magnify(src.Radius);

            dst.P0.Set(src.P0);
            dst.P1.Set(src.P0 + v);
            DimensionShapeHelper.SetDimensionTextPoint(dst, dst.P0, dst.P1, p);
            mTool.ApplyDimensionShapeOptions(dst, mDimensionOptions);

            mTool.ModifyCommands.Add(new NewShapeCommand(dst));

        }

        private void ForCircleToDiameter(CircleShape src, CadPoint p)
        {
            mTool.ModifyCommands.Clear();

            var dst = new DiameterShape();
            mTool.SetAnchorPoint(src.P0);

            var v = p - src.P0;
            v.Unit();
            v.Magnify(src.Radius);

            // The diameter runs through the center toward the cursor. With radius 5 and cursor
            // (3,4) from the center, P0 is (-3,-4) and P1 is (3,4).
            dst.P0.Set(src.P0 - v);
            dst.P1.Set(src.P0 + v);
            DimensionShapeHelper.SetDimensionTextPoint(dst, dst.P0, dst.P1, p);
            mTool.ApplyDimensionShapeOptions(dst, mDimensionOptions);

            mTool.ModifyCommands.Add(new NewShapeCommand(dst));
        }

        private void ForArcToArcDimension(ArcShape src, CadPoint p, bool isRadial)
        {
            mTool.ModifyCommands.Clear();

            var dst = new ArcDimensionShape();
            mTool.SetAnchorPoint(src.P0);

            dst.P0.Set(src.P0);
            // ArcRadius keeps the measured arc, while Radius is the cursor distance at which the
            // dimension arc is drawn.
            dst.ArcRadius = src.Radius;
            dst.StartAngle = src.StartAngle;
            dst.SweepAngle = src.SweepAngle;
            var v = p - src.P0;
            dst.Radius = v.Hypot();
            mTool.ApplyDimensionShapeOptions(dst, mDimensionOptions);
            if (isRadial)
            {
                // The radial extension mode is set after ApplyDimensionShapeOptions, so this value
                // is the one left on the style.
                dst.GetArcDimensionStyle().ExtensionLineMode = ArcExtensionLineMode.Radial;
            }

            mTool.ModifyCommands.Add(new NewShapeCommand(dst));
        }

        private void ForArcToAngle(ArcShape src, CadPoint p)
        {
            mTool.ModifyCommands.Clear();

            var dst = new AngleShape();
            mTool.SetAnchorPoint(src.P0);

            dst.P0.Set(src.P0);
            dst.StartAngle = src.StartAngle;
            dst.SweepAngle = src.SweepAngle;
            var v = p - src.P0;
            dst.Radius = v.Hypot();
            // The extension lines span from the arc to the dimension radius. For an arc of radius
            // 10, a cursor 15 from the center gives 5, and one 6 away gives -4.
            var ext = dst.Radius - src.Radius;
            dst.ExtensionLine0 = ext;
            dst.ExtensionLine1 = ext;
            mTool.ApplyDimensionShapeOptions(dst, mDimensionOptions);

            mTool.ModifyCommands.Add(new NewShapeCommand(dst));
        }

        /// <summary>
        /// For each endpoint, the cursor is projected by GetPerpPoint onto the line through that
        /// endpoint along direction. The returned point becomes the dimension point, and its
        /// distance from the endpoint becomes the extension length.
        /// </summary>
        private void SetPoint(DimensionShape dst, CadPoint p0, CadPoint p1, CadPoint direction, CadPoint p)
        {
            dst.Direction.Set(direction);
            var perp = CrossPointHelper.GetPerpPoint(p0, p0 + direction, p);
            dst.P0.Set(perp.P);
            var v = perp.P - p0;
            dst.ExtensionLine0 = v.Hypot();
            // The length is negated when the point lies forward along direction. If it lies 3
            // units along direction from p0, the dot product is 3 > 0 and ExtensionLine0 becomes
            // -3.
            if (CadPoint.Dot(direction, v) > 0)
            {
                dst.ExtensionLine0 = -dst.ExtensionLine0;
            }

            perp = CrossPointHelper.GetPerpPoint(p1, p1 + direction, p);
            dst.P1.Set(perp.P);
            v = perp.P - p1;
            dst.ExtensionLine1 = v.Hypot();
            if (CadPoint.Dot(direction, v) > 0)
            {
                dst.ExtensionLine1 = -dst.ExtensionLine1;
            }

            // The text is placed midway along the dimension.
            dst.TextPosition = 0.5f;
        }
    }
}
