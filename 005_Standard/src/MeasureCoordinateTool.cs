/*
 * Measures picked points in a user-defined coordinate frame and shows the results in the tool's
 * option bar. The first picked point (and, in two-point mode, the second) anchors the frame to the
 * reference coordinates set in the option dialog. Every later pick is converted into that frame
 * and listed in the memo. Each OnSetPoint call rebuilds the preview shapes and updates the live
 * cursor readout. The reference values and mode flags are read from module settings in
 * OnActivating and written back under the same keys in OnDeactivating.
 */
using System.Windows;
using System.Windows.Controls;
using CadMath2D;
using PreCad.Plugin;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using PreCad.UI.PropertyEditor;
using PreCad.Setting;
using PreCad.Shape;
using PreCad.Shape.Style;
using Standard.UI;
using PreCad;

namespace Standard
{
    public class MeasureCoordinateTool : IToolPlugin
    {
        #region Property

        public string Name => GetType().Name;
        public string DisplayName => Properties.Resources.ToolName_MeasureCoordinate;
        public string? ToolTip => Properties.Resources.ToolTip_MeasureCoordinate;
        public ToolCategory ToolCategory => PreCad.Tool.ToolCategory.MEASURE;
        public System.Drawing.Bitmap? Icon => Properties.Resources.ic_tool_measurecoordinate;

        #endregion

        #region IToolPlugin member

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        private const string CmdReset = "ToolOption_Reset";
        private const string CmdOption = "ToolOption_Option";

        public void OnActivating()
        {
            // The "..." button uses CmdOption, the same id as the context action that opens the
            // option dialog. The "OK" button uses CmdReset, so finishing runs the same reset as
            // the context menu.
            mTool.AddOptionItem(new OptionItemButton(CmdOption, "..."), Properties.Resources.ToolOption_Option, 40);
            mTool.AddOptionItem(mInfo, "");
            mTool.AddOptionItem(mMemo, "");
            mTool.AddOptionItem(new OptionItemButton(CmdReset, "OK"), Properties.Resources.ToolOption_Finish, 80);

            ModuleSetting setting = mTool.GetModuleSetting();
            mReference1 = setting.GetPoint(Name + "_Option_mReference1", mReference1);
            mReference2 = setting.GetPoint(Name + "_Option_mReference2", mReference2);
            // Any stored integer other than 1 maps to 0, so a missing or corrupt setting falls
            // back to Right and One.
            mCoordinateSystem = (CoordinateSystem)(setting.GetInt(Name + "_Option_CoordinateSystem", 0) == 1 ? 1 : 0);
            mReferenceType = (ReferenceType)(setting.GetInt(Name + "_Option_ReferenceType", 0) == 1 ? 1 : 0);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_MeasureCoordinateTool_Set, "");
            ClearValue();
            UpdateOptionInfo();
        }

        public void OnDeactivating()
        {
            ModuleSetting setting = mTool.GetModuleSetting();
            setting.PutPoint(Name + "_Option_mReference1", mReference1);
            setting.PutPoint(Name + "_Option_mReference2", mReference2);
            // Stored as 0/1 to match the decoding in OnActivating; the key strings must stay
            // identical in both methods.
            setting.PutInt(Name + "_Option_CoordinateSystem", mCoordinateSystem == CoordinateSystem.Left ? 1 : 0);
            setting.PutInt(Name + "_Option_ReferenceType", mReferenceType == ReferenceType.Two ? 1 : 0);
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // Cancel discards all picked points through the same path as Reset.
            if (buttonAction == ButtonAction.Cancel)
            {
                OnReset();
                return false;
            }

            // Only a button release records a point. Moves and presses still refresh the preview
            // and the readout for the cursor position below.
            if (buttonAction == ButtonAction.Up)
            {
                mPoints.Add(p);
                UpdateMemo();
            }
            MakeShape();
            UpdateValue(p);
            return false;
        }

        public void GetContextMenuItems(IList<ContextMenuItem> menus)
        {
            menus.Add(new ContextCommandMenuItem(CmdReset, "Reset"));
        }

        public ContextMenuAction[] GetContextMenuActions()
        {
            return new[]
            {
                new ContextMenuAction(CmdReset, () => CanReset(), () => { OnReset(); }),
                new ContextMenuAction(CmdOption, () => true , () => {  OnOption(); }),
                new ContextMenuAction("EditCancel", () => mTool.ProcessCount > 0, DoCancel),
            };
        }

        public void OnNotifyChanged(NotifyMessage message, NotifyArgs args)
        {
            if (message == NotifyMessage.UnitOfLength)
                UpdateMemo();
        }

        #endregion

        #region private member

        private const string mTagUnit = "unit";
        private IToolPluginHost mTool;
        private ReferenceType mReferenceType;
        private CoordinateSystem mCoordinateSystem;
        /// <summary>
        /// Live readout of the cursor's converted coordinate; cleared whenever the points or
        /// options change.
        /// </summary>
        private readonly OptionItemText mInfo = new OptionItemText("Info", "0.0", false, true, true, 1);
        /// <summary>
        /// Multi-line list of the converted coordinates of the recorded points, built by
        /// UpdateMemo.
        /// </summary>
        private readonly OptionItemText mMemo = new OptionItemText("Memo", "", true, true, true, 10);
        private DimensionFormat format = new DimensionFormat(2, false, "", "");
        /// <summary>
        /// Picked points in paper coordinates. Index 0 (and index 1 in two-point mode) are the
        /// frame anchors; the rest are measurements.
        /// </summary>
        private List<CadPoint> mPoints = new List<CadPoint>();
        private CadPoint mReference1 = new CadPoint();
        private CadPoint mReference2 = new CadPoint();

        private bool CanReset()
        {
            return mTool.ProcessCount > 0;
        }

        private void DoCancel()
        {
            // Decrements ProcessCount and removes the last point together, so the two stay in
            // step; RemoveAt expects mPoints to be non-empty here.
            --mTool.ProcessCount;
            mPoints.RemoveAt(mPoints.Count - 1);

            MakeShape();
            UpdateMemo();
            mTool.InvalidateView(false);

            if (mPoints.Count == 0)
            {
                ClearValue();
            }
        }

        private void OnOption()
        {
            MeasureCoordinateOptionDialog dialog = new MeasureCoordinateOptionDialog();
            dialog.X1 = mReference1.X;
            dialog.Y1 = mReference1.Y;
            dialog.X2 = mReference2.X;
            dialog.Y2 = mReference2.Y;
            dialog.ReferenceType = mReferenceType;
            dialog.CoordinateSystem = mCoordinateSystem;

            if (mTool.OpenDialog(dialog))
            {
                mReference1.X = dialog.X1;
                mReference1.Y = dialog.Y1;
                mReference2.X = dialog.X2;
                mReference2.Y = dialog.Y2;
                mCoordinateSystem = dialog.CoordinateSystem;

                // Changing the reference type changes how many leading points are anchors: one or
                // two. Points picked under the old mode would be misread, so the process and the
                // points are discarded. A change to the coordinates alone keeps the picks.
                if(mReferenceType!= dialog.ReferenceType)
                {
                    mTool.ResetProcess(true);
                    mPoints.Clear();
                    mReferenceType = dialog.ReferenceType;
                }

                // The readout is cleared rather than recomputed because no cursor point is at hand
                // here. The memo and tooltip are rebuilt from the new settings.
                ClearValue();
                UpdateMemo();
                UpdateOptionInfo();
            }
        }

        private void OnReset()
        {
            mTool.ResetProcess(true);
            mPoints.Clear();
            ClearValue();
            UpdateMemo();
            mTool.InvalidateView(false);
        }

        public bool OnProcessCountChanged(int oldValue, int newValue)
        {
            // Reads mPoints[0], so the first point must already be in the list when the count
            // reaches 1.
            if (newValue >= 1)
                mTool.SetAnchorPoint(mPoints[0]); // 原点設定
            else
                mTool.HideAnchorPoint(); // 原点を隠す

            return true;
        }

        private void MakeShape()
        {
            // The preview is rebuilt from scratch on every call, so the old labels and markers
            // never pile up.
            mTool.ModifyCommands.Clear();

            if (mPoints.Count > 0)
            {
                TextShape shape = new TextShape();

                // The label shows the reference value as entered in the dialog, not the swapped
                // value Normalize produces.
                shape.Text = $"{mReference1}\nA";
                shape.Basis = ShapeBasis.Center;
                shape.TextStyle.TextAlign = TextAlign.Center;
                shape.P0.Set(mPoints[0]);
                shape.TextStyle.FontHeight = 3;
                shape.TextStyle.Color = System.Drawing.Color.White.ToArgb();

                shape.FillStyle.Set(FillStyle.CreateSolidFillStyle(System.Drawing.Color.Blue.ToArgb()));
                PluginHelper.AddNewShape(mTool.ModifyCommands, shape);
            }

            // The B label appears only in two-point mode; in one-point mode the second pick is an
            // ordinary measurement and gets just a marker.
            if (mPoints.Count > 1 && mReferenceType == ReferenceType.Two)
            {
                TextShape shape = new TextShape();

                shape.Text = $"{mReference2}\nB";
                shape.Basis = ShapeBasis.Center;
                shape.TextStyle.TextAlign = TextAlign.Center;
                shape.P0.Set(mPoints[1]);
                shape.TextStyle.FontHeight = 3;
                shape.TextStyle.Color = System.Drawing.Color.White.ToArgb();

                shape.FillStyle.Set(FillStyle.CreateSolidFillStyle(System.Drawing.Color.Blue.ToArgb()));
                PluginHelper.AddNewShape(mTool.ModifyCommands, shape);
            }

            // Every recorded point gets an asterisk marker, anchors included.
            for (int i = 0; i < mPoints.Count; ++i)
            {
                MarkerShape shape = new MarkerShape();
                shape.P0.Set(mPoints[i]);
                shape.MarkerStyle.TypeName = "asterisk";
                shape.MarkerStyle.Size = 2.5f;

                mTool.ModifyCommands.Add(new NewShapeCommand(shape));
            }
        }

        private void ClearValue()
        {
            mInfo.Value = "";
        }

        private void UpdateOptionInfo()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            string coordinate = mCoordinateSystem == CoordinateSystem.Left ? Properties.Resources.LeftHanded : Properties.Resources.RightHanded;
            builder.AppendLine($"{Properties.Resources.CoordinateSystem} : {coordinate}");
            switch(mReferenceType)
            {
                default:
                case ReferenceType.One:
                    {
                        builder.AppendLine($"{Properties.Resources.ReferencePoint} : {Properties.Resources.OnePoint}");
                        builder.Append($"1: {mReference1.X}, {mReference1.Y}");
                        break;
                    }

                case ReferenceType.Two:
                    {
                        builder.AppendLine($"{Properties.Resources.ReferencePoint} : {Properties.Resources.TwoPoints}");
                        builder.AppendLine($"1: {mReference1.X}, {mReference1.Y}");
                        builder.Append($"2: {mReference2.X}, {mReference2.Y}");
                        break;
                    }
            }

            Control? control = mTool.GetOptionItemControl(CmdOption);
            if (control != null)
                control.ToolTip = builder.ToString();

            // The control tagged "unit" is enabled only in one-point mode. When no such control is
            // registered, the lookup returns null and nothing changes.
            control = mTool.GetOptionItemControl(mTagUnit);
            if (control != null)
                control.IsEnabled = mReferenceType == ReferenceType.One;

        }

        private void UpdateValue(CadPoint p)
        {
            mInfo.Value = GetCoordinateString(p);
        }

        private void UpdateMemo()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Skips the anchor points. For example, in two-point mode with five picks, the list
            // has lines for indices 2, 3 and 4 only.
            for (int i = mReferenceType == ReferenceType.Two ? 2 : 1; i < mPoints.Count; i++)
            {
                builder.AppendLine(GetCoordinateString(mPoints[i]));
            }

            mMemo.Value = builder.ToString();
        }

        /// <summary>
        /// Maps a paper point into the user frame. The reference is brought into internal axes with
        /// Normalize, the offset is added there, and the result is returned with ConvertCoordinate.
        /// </summary>
        private CadPoint GetCoordinate(CadPoint p)
        {
            switch (mReferenceType)
            {
                default:
                case ReferenceType.One:
                    {
                        CadPoint reference1 = Normalize(mReference1);

                        if (mPoints.Count > 0)
                        {
                            // Pure translation in document units. With Right, reference (10,20),
                            // first pick at document (100,100) and p at (103,104), the result is
                            // (13,24). With Left, the reference becomes (20,10), the sum is
                            // (23,14), and the swap back gives (14,23).
                            CadPoint target = mTool.PaperToDoc(p) - mTool.PaperToDoc(mPoints[0]) + reference1;
                            return ConvertUnit(ConvertCoordinate(target));
                        }
                        else
                        {
                            // With no anchor picked yet, the normalized reference itself is
                            // returned.
                            return reference1;
                        }
                    }

                case ReferenceType.Two:
                    {
                        CadPoint reference1 = Normalize(mReference1);
                        CadPoint reference2 = Normalize(mReference2);

                        if (mPoints.Count > 1)
                        {
                            // The two anchor picks and the two reference points define a
                            // similarity transform: rotate about the first pick, scale, then
                            // translate to reference 1.
                            CadPoint refVec = reference2 - reference1;
                            double refAngle = refVec.GetAngle();

                            // Unlike one-point mode, this branch works on paper coordinates
                            // directly; the scale ratio absorbs the unit difference.
                            CadPoint measureVec = mPoints[1] - mPoints[0];
                            double measureLen = measureVec.Hypot();
                            double refLen = refVec.Hypot();
                            // Two anchor picks at the same spot would make the ratio divide by
                            // zero. Using refLen forces a ratio of 1 instead.
                            if(CadMath.FloatEQ(measureLen, 0))
                            { 
                                measureLen = refLen;
                            }

                            // Example: references 10 apart and picks 5 apart on paper give a ratio
                            // of 2, so each paper unit along the picks counts as 2 in the frame.
                            double ratio = refLen / measureLen;

                            double measureAngle = measureVec.GetAngle();

                            double angle = refAngle - measureAngle;
                            // Rotating by refAngle - measureAngle turns the direction from pick A
                            // to pick B onto the direction from reference 1 to reference 2. Pick A
                            // itself maps exactly to reference 1.
                            CadPoint target = (p.RotatePoint(mPoints[0], angle) - mPoints[0]) * ratio + reference1;
                            return ConvertUnit(ConvertCoordinate(target));
                        }
                        else
                        {
                            return reference1;
                        }
                    }
            }
        }

        private string GetCoordinateString(CadPoint p)
        {
            CadPoint target = GetCoordinate(p);
            // DimensionFormat.Convert gives a length without its sign.
            string Signed(double v) => (v < 0 ? "-" : "") + format.Convert(v);
            return Signed(target.X) + ", " + Signed(target.Y);
        }

        /// <summary>
        /// In a left-handed frame X and Y are swapped, turning a user value into internal axes.
        /// ConvertCoordinate applies the same swap on the way out.
        /// </summary>
        private CadPoint Normalize(CadPoint p)
        {
            if (mCoordinateSystem == CoordinateSystem.Left)
            {
                return ToRightCoordinate(p);
            }
            else
            {
                return p;
            }
        }

        private CadPoint ConvertCoordinate(CadPoint p)
        {
            if (mCoordinateSystem == CoordinateSystem.Left)
            {
                return ToLeftCoordinate(p);
            }
            else
            {
                return p;
            }
        }

        private CadPoint ConvertUnit(CadPoint p)
        { 
            return p;
        }

        /// <summary>
        /// Swapping twice restores the point, so the swap in and the swap out undo each other.
        /// </summary>
        private CadPoint ToLeftCoordinate(CadPoint p)
        {
            return new CadPoint(p.Y, p.X);
        }

        private CadPoint ToRightCoordinate(CadPoint p)
        {
            return new CadPoint(p.Y, p.X);
        }

        /// <summary>
        /// Stored in settings as 0 for Right and 1 for Left.
        /// </summary>
        public enum CoordinateSystem
        {
            Right,
            Left,
        }

        /// <summary>
        /// Stored in settings as 0 for One and 1 for Two; it decides whether one or two leading
        /// picks anchor the frame.
        /// </summary>
        public enum ReferenceType
        {
            One,
            Two,
        }
        #endregion
    }
}
