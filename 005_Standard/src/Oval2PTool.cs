/*
 * Draws an ellipse from two points, or from a single click when both Width and Height are fixed.
 * The drag offset is turned into the grid's frame. A bounding rectangle is then built with mP[0]
 * as its corner or, with Center checked, as its centre. The rectangle sets a circle shape's
 * centre, radius (half the width) and flatness (height over width). Finally the centre is turned
 * back by the grid angle about mP[0].
 */
#nullable disable
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System;
using System.Drawing;

namespace Standard
{
    public class Oval2PTool : IToolPlugin
    {
        private const int PointCount = 2;

        private IToolPluginHost mTool;
        private readonly OptionItemDouble mWidth = new OptionItemDouble("Width", false, 50, true);
        private readonly OptionItemDouble mHeight = new OptionItemDouble("Height", false, 50, true);
        private readonly OptionItemBoolean mCenter = new OptionItemBoolean("Center", false);

        private readonly CadPoint[] mP = new CadPoint[PointCount + 1];

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_Oval2P;

        public ToolCategory ToolCategory => ToolCategory.CIRCLE;

        public Bitmap Icon => Resources.ic_tool_oval2p_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mWidth, Resources.ToolOption_Width, 80);
            mTool.AddOptionItem(mHeight, Resources.ToolOption_Height, 80);
            mTool.AddOptionItem(mCenter, Resources.ToolOption_Center, 80);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(
                Resources.ToolStatusMessage_Oval2P,
                ""
            );

            mTool.ShiftKeyMode = ShiftKeyMode.None;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var shape = mTool.GetNewShape<CircleShape>(buttonAction == ButtonAction.Up);
            if (shape == null) return false;

            shape.Invalidate();
            mTool.ApplyAttributes(shape, PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE, PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE);
            // At ProcessCount 0 both points take p; afterwards only mP[1] follows the cursor.
            for (int i = mTool.ProcessCount; i < PointCount; ++i)
            {
                mP[i] = p.Copy();
            }

            double tilt = CadMath.DegToRad(mTool.GridAngle);
            // Rotating by minus the grid angle measures width and height along the grid axes.
            var diff = (mP[1] - mP[0]).RotatePoint(-tilt);
            CadRect rect;
            // With tilt 0, mP[0] at (0,0) and mP[1] at (40,20), corner mode gives centre (20,10),
            // radius 20 and flatness 0.5. Center mode gives halves of 40 and 20, so radius 40 and
            // flatness 0.5.
            if (mCenter.IsChecked)
            {
                double halfW = mWidth.IsChecked ? mTool.DocToPaper(mWidth) * 0.5d : Math.Abs(diff.X);
                double halfH = mHeight.IsChecked ? mTool.DocToPaper(mHeight) * 0.5d : Math.Abs(diff.Y);
                rect = new CadRect(mP[0].X - halfW, mP[0].Y - halfH, mP[0].X + halfW, mP[0].Y + halfH);
            }
            else
            {
                double width = mWidth.IsChecked ? mTool.DocToPaper(mWidth) : diff.X;
                double height = mHeight.IsChecked ? mTool.DocToPaper(mHeight) : diff.Y;
                rect = new CadRect(mP[0].X, mP[0].Y, mP[0].X + width, mP[0].Y + height);
            }
            // Sort puts the corners in order, so an up or left drag with a negative width or
            // height still yields a usable rectangle.
            rect.Sort();

            shape.P0.Set(rect.Center());
            shape.Radius = rect.Width() * 0.5d;
            // A zero width leaves Flatness at its previous value instead of dividing by zero.
            if (!CadMath.FloatEQ(rect.Width(), 0))
                shape.Flatness = (rect.Height()) / (rect.Width());
            shape.P0.Rotate(mP[0], tilt);
            shape.Angle = mTool.GridAngle;

            // The shape completes at the second point, or at once when both sizes are fixed.
            return mTool.ProcessCount >= 1 || mWidth.IsChecked && mHeight.IsChecked;
        }
    }
}
