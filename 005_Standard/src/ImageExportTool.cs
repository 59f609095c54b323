/*
 * Exports a rectangular region of the drawing as a PNG image. The region is held in mImageArea and
 * shown as a translucent closed polyline, set as the tool's UI shape, with a handle at each
 * corner. Dragging a handle resizes the region and dragging inside moves it. Panel buttons snap
 * the region to the paper or to the objects' extent plus ObjectMargin. ObjectMargin is loaded from
 * module settings on activation and stored on deactivation. Saving runs from a context action that
 * asks for a file name and renders the region at the chosen DPI.
 */
using CadMath2D;
using PreCad;
using PreCad.Plugin;
using PreCad.Tool;
using PreCad.UI;
using PreCad.UI.ToolControl;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Utility;
using Standard.UI;
using System;
using System.Drawing;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using Image = System.Drawing.Image;

namespace Standard
{
    public class ImageExportTool : IToolPlugin
    {
        #region properties
        public string Name => GetType().Name;
        public string DisplayName => Properties.Resources.ToolName_ImageExport;
        public string ToolTip => Properties.Resources.ToolTip_ImageExport;
        public ToolCategory ToolCategory => ToolCategory.UNCATEGORIZED;
        public Bitmap Icon => Properties.Resources.ExportPerformanceReport_16x;
        public double ObjectMargin { get; set; }
        #endregion

        #region methods
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mBlackAndWhite, Properties.Resources.ToolOption_BlackAndWhite);
            mTool.AddOptionItem(mBGTransparent, Properties.Resources.ToolOption_BGTransparent);
            mTool.AddOptionItem(mDpi, "DPI", 80);
            mTool.AddOptionItem(new OptionItemButton(CmdPng, Properties.Resources.Save), Properties.Resources.ToolOption_ExportPng, 80);

            var s = mTool.GetModuleSetting();
            // ObjectMargin defaults to 1 when no setting is stored yet.
            ObjectMargin = s.GetDouble(ObjectMarginKey, 1);

            var panel = new ImageAreaControl();
            panel.BtnPaperArea.Click += BtnPaperArea_Click;
            panel.BtnObjectArea.Click += BtnObjectArea_Click;
            var item = new OptionItemControl("ImageAreaControl", panel, true);
            mTool.AddOptionItem(item, "", 80);
            // The panel gets this tool as its data context, so its bindings resolve against the
            // tool's public properties such as ObjectMargin.
            panel.DataContext = this;
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_ImageExport_Set);

            // The polyline placed here is the one UpdateValues later casts and refills, so
            // UpdateValues depends on this method having run.
            var p = new PolylineShape();
            p.AddPoints(mImageArea.GetVertices());
            p.IsClosed = true;
            p.LineStyle.Color = ColorHelper.Argb(128, 139, 0, 139);
            p.FillStyle.FillColor = new FillSolid(ColorHelper.Argb(128, 255, 0, 255));
            mTool.UIShape = p;
            mTool.IsUIShapeBone = false;
            mTool.IsHandleVisible = true;
            UpdateValues();
        }

        public void OnDeactivating()
        {
            mTool.GetModuleSetting().PutDouble(ObjectMarginKey, ObjectMargin);
        }

        private void BtnObjectArea_Click(object sender, RoutedEventArgs e)
        {
            // The object area is grown by ObjectMargin on each side; with a margin of 1 and
            // objects spanning 0..100, the area becomes -1..101.
            mImageArea.Set(mTool.GetObjectArea(mTool.DrawContext, true, true));
            mImageArea.Inflate(ObjectMargin, ObjectMargin);

            UpdateValues();
        }

        private void BtnPaperArea_Click(object sender, RoutedEventArgs e)
        {
            var s = mTool.PaperSize.GetSize();
            // The paper is centered on the origin, so a 297 by 210 paper gives (-148.5, -105) to
            // (148.5, 105).
            mImageArea.Set(-s.Width * 0.5, -s.Height * 0.5, s.Width * 0.5, s.Height * 0.5);

            UpdateValues();
        }

        public void OnDeactivated()
        {
        }

        const string CmdPng = "ToolOption_ImageExportPng";
        const string ObjectMarginKey = "ImageExportTool_ObjectMargin";
        public ContextMenuAction[] GetContextMenuActions()
        {
            return new ContextMenuAction[]
            {
                new ContextMenuAction(CmdPng, () =>
                {
                    // The action is always enabled and shares the CmdPng name with the Save option
                    // button.
                    return true;
                }, () =>
                {
                    SaveAsPng();
                })
            };
        }

        void SaveAsPng()
        {
            // An empty area produces no image, so the user is told and no dialog opens.
            if (mImageArea.IsEmpty())
            {
                System.Windows.Forms.MessageBox.Show(Standard.Properties.Resources.SelectedImageAreaIsEmpty, "Message");
                return;
            }

            var sfd = new SaveFileDialog();
            sfd.Filter = "PNG files(*.png)|*.png|All files(*.*)|*.*";
            sfd.OverwritePrompt = true;
            // The last saved path seeds the folder and file name; before any save it is an empty
            // string.
            sfd.InitialDirectory = System.IO.Path.GetDirectoryName(mSavePath);
            sfd.FileName = System.IO.Path.GetFileNameWithoutExtension(mSavePath);
            sfd.FilterIndex = 1;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // A DPI text that does not parse as an integer falls back to 100.
                    if (!int.TryParse(mDpi.Value, out int dpi)) dpi = 100;
                    var bgColor = mBGTransparent.IsChecked ? System.Drawing.Color.Transparent : System.Drawing.Color.White;
                    var bmp = mTool.CreateBitmap(mImageArea, dpi, bgColor, mBlackAndWhite.IsChecked, false);
                    // The path is stored before saving, so the next dialog opens at this file's
                    // folder.
                    mSavePath = sfd.FileName;
                    bmp.Save(mSavePath, System.Drawing.Imaging.ImageFormat.Png);
                    mTool.SetStatusMessage(Standard.Properties.Resources.MessageSaveCompleted + " : " + mSavePath, 3000);
                    mTool.ShowToast(Standard.Properties.Resources.MessageSaveCompleted + " : " + mSavePath);
                }
                catch (Exception ex)
                {
                    // Failures in rendering or writing are shown as an error message instead of
                    // being raised.
                    mTool.SetErrorMessage(ex.Message);
                }
            }
        }

        readonly OptionItemBoolean mBlackAndWhite = new OptionItemBoolean("BlackAndWhite", true);
        readonly OptionItemBoolean mBGTransparent = new OptionItemBoolean("BGTransparent", false);
        static readonly OptionItemSelector.SelectorItem[] dpis = new OptionItemSelector.SelectorItem[]
        {
            new("72","72"),new("96","96"),new("100","100"),new("150","150"),new("200","200"),new("300","300")
        };
        readonly OptionItemSelector mDpi = new OptionItemSelector("DPI_String", dpis, "100");
        readonly OptionItemDouble mMargin = new OptionItemDouble("ImageMargin", 0, false);
        string mSavePath = "";

        /// <summary>
        /// The press decides between dragging a handle and moving the area. The drag and the
        /// release apply it; only the release ends it and shows the handles again.
        /// </summary>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            switch (buttonAction)
            {
                case ButtonAction.Down:
                    // A handle hit takes priority over a press inside the area; a press on neither
                    // leaves mHitState unchanged, so the drag that follows does nothing.
                    mHitHandle = mTool.HitTestHandle(p);
                    if (mHitHandle >= 0)
                    {
                        mHitState = HitState.HitHandle;
                        mTouchPoint.Set(p);
                        mTool.IsHandleVisible = false;
                    }
                    else if (mImageArea.Contains(p))
                    {
                        mHitState = HitState.HitArea;
                        mTouchPoint.Set(p);
                        mTool.IsHandleVisible = false;
                    }
                    break;
                case ButtonAction.Move:
                // Move and Up share the update, so the final release position is applied before
                // the drag ends.
                case ButtonAction.Up:
                    switch (mHitState)
                    {
                        case HitState.HitArea:
                            MoveSelectArea(p);
                            break;
                        case HitState.HitHandle:
                            SetHandle(p);
                            // The handle drag resets the touch point here; MoveSelectArea updates
                            // it itself.
                            mTouchPoint.Set(p);
                            break;
                    }
                    if (buttonAction == ButtonAction.Up)
                    {
                        mTool.IsHandleVisible = true;
                        mHitState = HitState.None;
                    }
                    break;
            }
            // Always false, so the tool never completes an operation through clicks; saving
            // happens only through the context action.
            return false;
        }

        enum HitState  { None, HitArea, HitHandle }

        public int NumHandle() => 4;

        public HandlePoint? GetHandle(int i)
        {
            // There are always four handles, one at each vertex of the area, in GetVertices order.
            var v = mImageArea.GetVertices();
            if (i >= 0 && i < 4)
            {
                return new HandlePoint(v[i], PreCad.Tool.HandleType.Rect);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region fields
        IToolPluginHost mTool;
        HitState mHitState;
        /// <summary>
        /// Per-handle weights choose the dragged corner; SetHandle uses them to find the opposite
        /// corner, which stays fixed.
        /// </summary>
        readonly double[] mHandleTx = new double[] { 0, 1, 1, 0 };
        readonly double[] mHandleTy = new double[] { 0, 0, 1, 1 };
        /// <summary>
        /// When a drag crosses the fixed corner, the rectangle flips. mInvertX swaps handles 0↔1
        /// and 2↔3, mInvertY swaps 0↔3 and 1↔2, so the grabbed handle stays under the cursor.
        /// </summary>
        readonly int[] mInvertX = new int[] { 1, 0, 3, 2 };
        readonly int[] mInvertY = new int[] { 3, 2, 1, 0 };
        CadRect mImageArea = new(-50, -50, 50, 50);
        int mHitHandle = -1;
        CadPoint mTouchPoint = new();

        private void SetHandle(CadPoint p)
        {
            var tx = mHandleTx[mHitHandle];
            var ty = mHandleTy[mHitHandle];
            var r = mImageArea;
            // c is the corner opposite the dragged handle; for handle 0 (tx = 0) c.X is r.Right.
            var c = new CadPoint((1.0 - tx) * r.Right + tx * r.Left, (1.0 - ty) * r.Top + ty * r.Bottom);
            var sx = 1.0;
            var sy = 1.0;
            var xx = r.Width();
            var yy = r.Height();
            if (tx != 0.5 && !CadMath.FloatEQ(r.Width(), 0))
            {
                // For area -50..50 and handle 0, c.X = 50; dragging to X = -70 gives xx = 120 and
                // sx = 1.2, so the left edge lands on -70.
                xx = (tx * 2 - 1) * (p.X - c.X);
                sx = xx / r.Width();
            }
            if (ty != 0.5 && !CadMath.FloatEQ(r.Height(), 0))
            {
                yy = (ty * 2 - 1) * (p.Y - c.Y);
                sy = yy / r.Height();
            }
            // A drag that would make the area 1 unit or less wide or tall is ignored, so the
            // rectangle never collapses.
            if (CadMath.FloatLE(Math.Abs(xx), 1) || CadMath.FloatLE(Math.Abs(yy), 1)) return;

            r.Magnify(c, sx, sy);
            // Sort restores Left ≤ Right and Top ≤ Bottom after a negative scale has flipped the
            // rectangle.
            r.Sort();
            if (sx < 0) mHitHandle = mInvertX[mHitHandle];
            if (sy < 0) mHitHandle = mInvertY[mHitHandle];

            UpdateValues();
        }

        private void MoveSelectArea(CadPoint p)
        {
            var d = p - mTouchPoint;
            // The touch point advances on each call, so each move applies only the step since the
            // previous event.
            mTouchPoint = p;
            mImageArea.Offset(d);

            UpdateValues();
        }

        private void UpdateValues()
        {
            // The UI polyline is refilled from the current area and the view is redrawn, so every
            // change to the area shows at once.
            var us = mTool.UIShape as PolylineShape;
            us.ClearPoints();
            us.AddPoints(mImageArea.GetVertices());
            mTool.InvalidateView();
        }
        #endregion
    }
}
