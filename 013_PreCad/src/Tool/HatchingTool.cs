using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.UI.ToolControl;
using System.Collections.Generic;
using System.Linq;

namespace PreCad.Tool
{
    /// <summary>
    /// Hatches the region enclosed by the selected shapes. The shapes are picked one after
    /// another; OK (or a right click) makes the hatching as one group of lines in the current line
    /// style. Lines of the selected outlines that meet end to end count as one outline, and
    /// outlines inside others are left as holes.
    /// </summary>
    internal class HatchingTool : DrawTool
    {
        private static readonly OptionItemSelector.SelectorItem[] types = Enumerable.Range(0, HatchingStyleManager.NumHatchingStyle())
            .Select(i => HatchingStyleManager.GetHatchingStyle(i).Name)
            .Select(name => new OptionItemSelector.SelectorItem(name, name))
            .ToArray();

        private readonly OptionItemSelector mType = new("HatchingType", types, types[0].Name);
        private readonly OptionItemDouble mPitch = new("Pitch", 5, true);
        private readonly OptionItemDouble mSpace = new("Space", 1, true);
        private readonly OptionItemDouble mAngle = new("Angle", 45);

        public override string StatusMessageSelect => Resources.ToolStatusMessageSel_Hatch;

        protected override void OnActivating()
        {
            base.OnActivating();
            DrawController.AddOptionItem(mType, Resources.ToolOption_HatchingType, 80);
            DrawController.AddOptionItem(mPitch, Resources.ToolOption_Pitch, 80);
            DrawController.AddOptionItem(mSpace, Resources.ToolOption_Space, 80);
            DrawController.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
            DrawController.AddOptionItem(new OptionItemButton(OkCommand, "OK"), Resources.ToolOption_Finish, 80, "");
        }

        public override void OnActivated()
        {
            IsSelectMode = true;
            base.OnActivated();
        }

        /// <summary>
        /// Shapes that can bound a region: curves and lines (also when they only close together
        /// with others) and groups of them.
        /// </summary>
        public override bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape || shape is CircleShape || shape is PolylineShape || shape is BezierShape
                || shape is SplineShape || shape is PathShape || shape is GroupShape;
        }

        /// <summary>
        /// The selection grows with every pick until the hatching is made.
        /// </summary>
        protected override bool OnShapeSelected(CadPoint p)
        {
            return false;
        }

        public override void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            base.GetContextMenuItems(menus);
            menus.Add(CreateOkCommandMenuItem());
        }

        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            if (cmd == OkCommand)
            {
                if (SelectedShapes.Count == 0)
                {
                    return false;
                }
                if (!checkOnly)
                {
                    MakeHatching();
                }
                return true;
            }
            return base.OnCommand(cmd, checkOnly);
        }

        /// <summary>
        /// A right click with shapes selected makes the hatching instead of opening the menu.
        /// </summary>
        internal override bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            if (SelectedShapes.Count == 0)
            {
                return base.OnRButtonUp(p, key);
            }
            MakeHatching();
            return true;
        }

        /// <summary>
        /// The hatch lines are laid out from the paper origin, so hatchings made one after another
        /// line up with each other. Pitch and spacing are document lengths; the angle is measured
        /// from the grid direction.
        /// </summary>
        private void MakeHatching()
        {
            var style = HatchingStyleManager.GetHatchingStyle(mType.Value) ?? HatchingStyleManager.GetHatchingStyle(0);

            // The hatch lines take the current line style.
            var lineStyleSource = new LineShape();
            ApplyAttributes(lineStyleSource, 100);
            style.SetLineStyle(lineStyleSource.LineStyle);

            var group = new GroupShape();
            var shapes = SelectedShapes.Select(x => x.Shape).ToList();
            style.MakeHatching(group, shapes, new CadPoint(), DrawController.DocToPaper(mPitch, true),
                DrawController.DocToPaper(mSpace, true), mAngle.Value + GridAngle, DrawController.DrawContext);

            SelectedShapes.Clear();
            if (group.Shapes.Count == 0)
            {
                DrawController.SetErrorMessage(Resources.ToolError_CouldNotCalculate);
                DrawController.InvalidateView(true);
                return;
            }
            ModifyCommands.Clear();
            ModifyCommands.Add(new NewShapeCommand(group));
            UpdateShape();
            DrawController.InvalidateView(true);
        }
    }
}
