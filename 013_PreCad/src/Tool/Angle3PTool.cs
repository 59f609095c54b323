using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using System.Collections.Generic;

namespace PreCad.Tool
{
    /// <summary>
    /// Angle dimension from three points: the vertex, a point on the first leg and a point on the
    /// second leg. The next click places the dimension arc; it measures the angle between the
    /// legs on the side where that click is, and the extension lines reach back to the two
    /// points. A last click places the text unless it is centred.
    /// </summary>
    internal class Angle3PTool : DrawTool
    {
        private readonly DimensionShapeOptions mDimensionOptions = new(
            1000,
                DimensionShapeOptions.Options.Center
                | DimensionShapeOptions.Options.Text
                | DimensionShapeOptions.Options.Tolerance
                | DimensionShapeOptions.Options.Settings);

        /// <summary>
        /// Vertex, point on the first leg, point on the second leg, position of the dimension arc.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[4];

        public override string StatusMessageSet => Resources.ToolStatusMessageSet_Angle3PTool;

        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddShapeOptions(mDimensionOptions);
        }

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var shape = GetNewShape<AngleShape>(buttonAction == ButtonAction.Down);
            if (shape == null)
            {
                return false;
            }
            shape.Invalidate();
            mDimensionOptions.ApplyOptions(DrawController, this, shape);

            for (var i = ProcessCount; i < 4; i++)
            {
                mP[i] = p.Copy();
            }

            var vertex = mP[0];
            if (ProcessCount >= 1)
            {
                // The leg being set is shown from the vertex to the cursor.
                DrawController.SetAnchorPoint(vertex);
                DrawController.SupportLine.SetLine(vertex, p, ProcessCount <= 2);
            }
            SetArc(shape, vertex, mP[1], mP[2], mP[3]);

            if (ProcessCount == 3)
            {
                // Placing the arc finishes the dimension when the text is centred.
                if (mDimensionOptions.IsCenterEnable)
                {
                    shape.TextPosition = 0.5f;
                    return IsValid(shape);
                }
            }
            else if (ProcessCount >= 4)
            {
                DimensionShapeHelper.SetAngleTextPoint(shape, p);
                return IsValid(shape);
            }
            return false;
        }

        public override void OnProcessCountChanged(int oldValue, int newValue)
        {
            if (newValue == 0)
            {
                DrawController.HideAnchorPoint();
                DrawController.SupportLine.Visible = false;
            }
        }

        /// <summary>
        /// Arc through position about the vertex. The sweep runs counter-clockwise from the first
        /// leg to the second when position lies in that angle, otherwise from the second leg round
        /// to the first. Each extension line is the arc radius minus the distance of its leg point,
        /// positive towards the vertex (AngleShape's convention).
        /// </summary>
        internal static void SetArc(AngleShape shape, CadPoint vertex, CadPoint leg0, CadPoint leg1, CadPoint position)
        {
            var a0 = (leg0 - vertex).GetAngle360();
            var a1 = (leg1 - vertex).GetAngle360();
            var sweep = CadMath.SubtractAngleDeg(a1, a0);
            var inside = CadMath.SubtractAngleDeg((position - vertex).GetAngle360(), a0) <= sweep;

            var start = inside ? leg0 : leg1;
            var end = inside ? leg1 : leg0;
            var radius = (position - vertex).Hypot();

            shape.P0 = vertex.Copy();
            shape.Radius = radius;
            shape.StartAngle = inside ? a0 : a1;
            shape.SweepAngle = inside ? sweep : CadMath.SubtractAngleDeg(a0, a1);
            shape.ExtensionLine0 = radius - (start - vertex).Hypot();
            shape.ExtensionLine1 = radius - (end - vertex).Hypot();
        }

        private static bool IsValid(AngleShape shape)
        {
            return !CadMath.FloatEQ(shape.Radius, 0) && !CadMath.FloatEQ(shape.SweepAngle, 0);
        }

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);
            menus.Add(new ContextSubMenuItem(Resources.ToolOption_Option, new ContextMenuItem[]
            {
                new ContextCheckableMenuItem("Option::TextCenter", Resources.ToolOption_Center, () => mDimensionOptions.IsCenterEnable),
            }));
        }

        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            if (cmd == "Option::TextCenter")
            {
                if (!checkOnly)
                {
                    mDimensionOptions.IsCenterEnable = !mDimensionOptions.IsCenterEnable;
                }
                return true;
            }
            return base.OnCommand(cmd, checkOnly);
        }
    }
}
