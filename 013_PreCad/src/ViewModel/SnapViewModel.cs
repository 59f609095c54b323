/*
 * Exposes snapping and grid state to the UI and routes snap commands. Snap flags and options live
 * in SnapFlagManager, grid geometry in the current document's Grid, and the grid display type in
 * application settings; this class owns none of them. Most setters return early when the value is
 * unchanged, then raise PropertyChanged and ask the DrawController to repaint when the change
 * affects how the grid is drawn. OnCommand toggles flags or starts tools and dialogs, and
 * GetSnapPoint hands the snap search to SnapFlagManager.
 */
using System;
using System.Collections.Generic;
using CadMath2D;
using PreCad.Properties;
using PreCad.Tool;
using PreCad.Snap;
using PreCad.UI.ShapeEditor;

namespace PreCad.ViewModel
{
    class SnapViewModel : ViewModelBase
    {
        readonly DrawController dc;
        public SnapFlagManager SnapFlagManager { get; } = new SnapFlagManager();
        /// <summary>
        /// Maps each command that toggles a single SnapFlag bit. OnCommand checks this table before
        /// its switch.
        /// </summary>
        private Dictionary<string, SnapFlag> mCmdSnapFlagMap = new()
        {
           { "Snap::Angle" , SnapFlag.Angle },
           { "Snap::Center" , SnapFlag.Center },
           { "Snap::Cross" , SnapFlag.Cross },
           { "Snap::Grid" , SnapFlag.Grid },
           { "Snap::Mid" , SnapFlag.Mid },
           { "Snap::Ortho" , SnapFlag.Ortho },
           { "Snap::Surface" , SnapFlag.Surface },
           { "Snap::Tangent" , SnapFlag.Tangent },
           { "Snap::Vertex" , SnapFlag.Vertex },
           { "Snap::OrthoFrom" , SnapFlag.OrthoFrom },
           { "Snap::TangentFrom" , SnapFlag.TangentFrom },
        };
        internal SnapViewModel(DrawController dc)
        {
            this.dc = dc;
        }
        public Grid Grid
        {
            get { return dc.DocumentViewModel.Document.Grid; }
        }
        public SnapFlag SnapFlag
        {
            set
            {
                // XOR leaves exactly the bits that change, so the view is repainted only when the
                // Grid bit is switched on or off. This setter has no equality check, so
                // PropertyChanged is raised even when the value does not change.
                if ((SnapFlag ^ value).HasFlag(SnapFlag.Grid))
                {
                    // グリッドのonoff
                    dc.InvalidateView();
                }
                SnapFlagManager.SnapFlag = value;
                OnPropertyChanged(nameof(SnapFlag));
            }
            get
            {
                return SnapFlagManager.SnapFlag;
            }
        }
        public bool SnapAllLayer
        {
            set
            {
                if (SnapFlagManager.SnapAllLayer == value) return;
                SnapFlagManager.SnapAllLayer = value;
                OnPropertyChanged(nameof(SnapAllLayer));
            }
            get
            {
                return SnapFlagManager.SnapAllLayer;
            }
        }
        public double[] SnapAngleList
        {
            get { return SnapFlagManager.SnapAngleList; }
        }

        public double SnapAngle
        {
            get { return SnapFlagManager.SnapAngle; }
            set
            {
                if (SnapFlagManager.SnapAngle == value) return;
                SnapFlagManager.SnapAngle = value;
                OnPropertyChanged(nameof(SnapAngle));
            }
        }
        public double GridSizeOnPaper { get { return Grid.GridSizeOnPaper; } }
        public double GridSizeOnReal
        {
            get
            {
                // The grid size is stored in paper units. A scaled grid is shown in document
                // coordinates and an unscaled one in the current unit, both through DrawController
                // conversions.
                if (Grid.IsScaled)
                {
                    return dc.PaperToDoc(this.GridSizeOnPaper);
                }
                else
                {
                    return dc.PaperToUnit(this.GridSizeOnPaper);
                }
            }
            set
            {
                double s;
                if (Grid.IsScaled)
                {
                    // The inverse of the getter's conversions maps the entered value back to paper
                    // units before it is stored.
                    s = dc.DocToPaper(value);
                }
                else
                {
                    s = dc.UnitToPaper(value);
                }
                // FloatEQ is used instead of == so that conversion round-off alone does not
                // trigger notifications or repaints.
                if (CadMath.FloatEQ(s, Grid.GridSizeOnPaper)) return;
                Grid.GridSizeOnPaper = s;
                OnPropertyChanged(nameof(GridSizeOnReal));
                // Changes to grid geometry repaint the view only while grid snapping is on.
                if (SnapFlag.HasFlag(SnapFlag.Grid))
                {
                    dc.InvalidateView();
                }
            }
        }
        public int GridDiv
        {
            get { return Grid.GridDiv; }
            set
            {
                if (Grid.GridDiv == value) return;
                Grid.GridDiv = value;
                OnPropertyChanged(nameof(GridDiv));
                if (SnapFlag.HasFlag(SnapFlag.Grid))
                {
                    dc.InvalidateView();
                }
            }
        }
        public CadPoint GridOrigin
        {
            get { return Grid.Origin; }
            set
            {
                if (CadPoint.PointEQ(Grid.Origin, value))
                    return;
                Grid.Origin = value;
                OnPropertyChanged(nameof(GridOrigin));
                if (SnapFlag.HasFlag(SnapFlag.Grid))
                {
                    dc.InvalidateView();
                }
            }
        }
        public double GridAngle
        {
            get { return Grid.Angle; }
            set
            {
                if (CadMath.FloatEQ(Grid.Angle, value)) return;
                Grid.Angle = value;
                OnPropertyChanged(nameof(GridAngle));
                if (SnapFlag.HasFlag(SnapFlag.Grid))
                {
                    dc.InvalidateView();
                }
            }
        }
        public bool IsGridScaled
        {
            get { return Grid.IsScaled; }
            set
            {
                if (Grid.IsScaled == value) return;
                Grid.IsScaled = value;
                OnPropertyChanged(nameof(IsGridScaled));
                // The paper size stays the same, but GridSizeOnReal switches to the other
                // conversion, so its displayed value changes too.
                OnPropertyChanged(nameof(GridSizeOnReal));
            }
        }

        public bool ForceSnapToGrid
        {
            set
            {
                if (SnapFlagManager.ForceSnapToGrid == value) return;
                SnapFlagManager.ForceSnapToGrid = value;
                OnPropertyChanged(nameof(ForceSnapToGrid));
            }
            get { return SnapFlagManager.ForceSnapToGrid; }
        }
        public double EffectiveSnapRadius
        {
            set
            {
                if (SnapFlagManager.EffectiveSnapRadius == value) return;
                SnapFlagManager.EffectiveSnapRadius = value;
                OnPropertyChanged(nameof(EffectiveSnapRadius));
            }
            get { return SnapFlagManager.EffectiveSnapRadius; }
        }
        public bool PauseSnap
        {
            set
            {
                if (SnapFlagManager.PauseSnap == value) return;
                SnapFlagManager.PauseSnap = value;
                OnPropertyChanged(nameof(PauseSnap));
            }
            get { return SnapFlagManager.PauseSnap; }
        }
        public GridType GridType
        {
            get
            {
                // The setting is a plain int, and any value outside the enum falls back to Line.
                if (!Enum.IsDefined(typeof(GridType),Settings.Default.GridType))
                {
                    return GridType.Line;
                }
                return (GridType)Settings.Default.GridType;
            }
            set
            {
                if (Settings.Default.GridType == (int)value) return;
                // Writes straight to Settings without raising PropertyChanged; only the view is
                // repainted.
                Settings.Default.GridType = (int)value;
                dc.InvalidateView();
            }
        }
        /// <summary>
        /// With checkOnly true, reports whether cmd is handled and currently allowed, without
        /// changing anything. The flag commands, Origin and AllLayer report false while snapping is
        /// paused, but Pause and Settings stay available. For example, "Snap::Mid" with checkOnly
        /// false and snapping active toggles the Mid bit through the SnapFlag setter and returns
        /// true.
        /// </summary>
        public bool OnCommand(string cmd, bool checkOnly)
        {
            if (mCmdSnapFlagMap.TryGetValue(cmd, out var sf))
            {
                if (PauseSnap) return false;
                // Assigning through the SnapFlag property instead of SnapFlagManager keeps the
                // Grid repaint and the change notification.
                if (!checkOnly) SnapFlag ^= sf;
                return true;
            }
            switch (cmd)
            {
                case "Snap::Origin":
                    if (PauseSnap) return false;
                    if (!checkOnly) dc.SetOneShotTool(new GridOriginTool());
                    return true;
                case "Snap::Pause":
                    if (!checkOnly) PauseSnap = !PauseSnap;
                    return true;
                case "Snap::Settings":
                    if (!checkOnly) dc.UIManager.ShowSnapSettingDialog(dc);
                    return true;
                case "Snap::AllLayer":
                    if (PauseSnap) return false; 
                    if (!checkOnly) SnapAllLayer = !SnapAllLayer;
                    return true;
                default: return false;
            }
        }
        internal ShapeSnapPoint GetSnapPoint(CadPoint p0, double radius)
        {
            // Passes the current ForceSnapToGrid value along with the controller, the point and
            // the search radius.
            return SnapFlagManager.GetSnapPoint(dc, p0, radius, ForceSnapToGrid);
        }
    }
}
