/*
 * Copies picked shapes to every intersection of a second group of picked shapes. The first
 * right-button release stores the selection in mSelected and records the clicked point as the base
 * point. The second release, with new shapes selected, gathers the intersections of every pair in
 * the new selection. It then places clones of the stored shapes so that the base point lands on
 * each intersection. mSelected and mBasis are the state shared between the two steps, and
 * cancelling clears them.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Tool;
using HitShape = PreCad.Tool.Helper.HitShape;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    /// <summary>
    /// 十字複写
    /// </summary>
    public class CrossCopyTool : IToolPlugin
    {
        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_CrossCopy;

        public string ToolTip => Resources.ToolTip_CrossCopy;

        public ToolCategory ToolCategory => ToolCategory.COPY;

        public Bitmap? Icon => Resources.ic_tool_crosscopy_16;

        private IToolPluginHost? mTool;

        public void Initialize(IToolPluginHost host)
            => mTool = host;

        public void OnActivating()
            => mTool.AddOptionItem(mCopy, Resources.ToolOption_Copy, 80, Resources.ToolTip_CopyTool_Copy);

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            // Only these shape types can be picked, both for the shapes to copy and for the shapes
            // whose intersections are used.
            mTool.SelectType = SelectType.Line | SelectType.Polyline | SelectType.Circle | SelectType.Arc | SelectType.Edge | SelectType.Bezier;
            mTool.SetStatusMessage("", Resources.ToolStatusMessage_CrossCopy1_Sel);
            mSelected.Clear();
        }

        public void OnDeactivated()
            => mSelected.Clear();

        /// <summary>
        /// Cancel applies while either stage holds shapes, so the first stage can be undone.
        /// </summary>
        public bool IsCancelable
            => mSelected.Count > 0 || mTool.SelectedShapes.Count > 0;

        public bool OnCancel()
        {
            if (IsCancelable)
            {
                mSelected.Clear();
                mTool.SetStatusMessage("", Resources.ToolStatusMessage_CrossCopy1_Sel);
                mTool.HideAnchorPoint();
                mTool.InvalidateView(false);
            }
            return false;
        }

        public bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            // Without a current selection the release is not handled, and false is returned.
            if (mTool.SelectedShapes.Count == 0)
            {
                return false;
            }
            // Stored shapes mean this is the second stage, so the copying runs and the tool
            // returns to the first stage.
            if (mSelected.Count > 0)
            {
                Copy();
                mSelected.Clear();
                mTool.UpdateShape();
                mTool.SelectedShapes.Clear();
                mTool.InvalidateView(true);
                mTool.SetStatusMessage("", Resources.ToolStatusMessage_CrossCopy1_Sel);
            }
            else
            {
                // The base point is copied, so later changes to p do not move it.
                mBasis = p.Copy();
                mTool.SetAnchorPoint(mBasis);
                mSelected.AddRange(mTool.SelectedShapes);
                mTool.SelectedShapes.Clear();
                mTool.InvalidateView(false);
                mTool.SetStatusMessage("", Resources.ToolStatusMessage_CrossCopy2_Sel);
            }
            return true;
        }

        private void Copy()
        {
            var ps = new List<CadPoint>();
            // Each pair of two shapes is tested once, so an intersection is found
            // and copied once.
            for (int j = 0; j < mTool.SelectedShapes.Count; j++)
            {
                for (int i = j + 1; i < mTool.SelectedShapes.Count; i++)
                {
                    if (i != j)
                    {
                        ps.AddRange(ShapeCrossPointHelper.GetCrossPoint(mTool.SelectedShapes[i].Shape, mTool.SelectedShapes[j].Shape, false));
                    }
                }
            }
            // Intersections are not merged. A point shared by several pairs produces one set of
            // copies for each pair.
            foreach (var p in ps)
            {
                var v = p - mBasis;
                foreach (var s in mSelected)
                {
                    var t = s.Shape.Clone();
                    // Each clone is shifted by the intersection minus the base point. With the
                    // base point at (0,0) and an intersection at (10,5), every clone moves by
                    // (10,5).
                    t.Offset(v);
                    // The Copy option is passed on with the hit data, so AddForCopyTool decides
                    // how the clone is added.
                    ToolHelper.AddForCopyTool(mTool, t, s.Hit, mCopy.IsChecked);
                }
            }
        }

        private List<HitShape> mSelected = new List<HitShape>();

        /// <summary>
        /// This is set on the first right-button release and read only by Copy in the second stage.
        /// </summary>
        private CadPoint mBasis;

        private readonly OptionItemBoolean mCopy = new OptionItemBoolean("Copy", false);
    }
}
