/*
 * Places polylines read from a text list of x y coordinates. Text comes from a file, the built-in
 * sample or direct editing in the option panel, whose DataContext is this object; ReadText parses
 * it into point groups in mPointsList. Each later OnSetPoint queues one polyline per group, offset
 * by the clicked point, or that polyline's separate segments when IsPolyline is off. Initialize
 * must run before OnActivating, because the panel and status calls go through mTool.
 */
using CadMath2D;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Standard
{
    public class CoordinateFileTool : IToolPlugin, System.ComponentModel.INotifyPropertyChanged
    {
        private IToolPluginHost mTool = null!;
        private const string CmdFile = "ToolOption_FileOpen";
        private bool mIsApplyEnable = false;
        private bool mIsRealScale = false;
        private bool mIsPolyline = false;
        /// <summary>
        /// One inner list per polyline, each with at least two points after a parse; every parse
        /// rebuilds it and CreateShapes reads it on each click.
        /// </summary>
        private List<List<CadPoint>> mPointsList = new List<List<CadPoint>>();

        public string Name
        {
            get
            {
                return GetType().Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return Properties.Resources.ToolName_CoordinateFile;
            }
        }

        public string ToolTip
        {
            get
            {
                return Properties.Resources.ToolTip_CoordinateFile;
            }
        }

        public ToolCategory ToolCategory
        {
            get
            {
                return ToolCategory.Draw;
            }
        }

        public System.Drawing.Bitmap? Icon
        {
            get
            {
                return Properties.Resources.ic_tool_coordinatefile_16;
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private string mText = "";

        /// <summary>
        /// Holds the coordinate text that ReadText parses and OnSaveAs writes; like the other
        /// properties, it raises PropertyChanged only when the value actually changes.
        /// </summary>
        public string Text
        {
            get { return mText; }
            set
            {
                if (mText == value) return;
                mText = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// True once the text box has been edited since the last parse; every parse path sets it
        /// back to false.
        /// </summary>
        public bool IsApplyEnable
        {
            get { return mIsApplyEnable; }
            set
            {
                if (mIsApplyEnable == value) return;
                mIsApplyEnable = value;
                OnPropertyChanged(nameof(IsApplyEnable));
            }
        }

        /// <summary>
        /// When set, each parsed point goes through DocToPaper before the click offset is added.
        /// </summary>
        public bool IsRealScale
        {
            get { return mIsRealScale; }
            set
            {
                if (mIsRealScale == value) return;
                mIsRealScale = value;
                OnPropertyChanged(nameof(IsRealScale));
            }
        }

        /// <summary>
        /// When set, a group is queued as one polyline shape; otherwise it is split into segments
        /// first.
        /// </summary>
        public bool IsPolyline
        {
            get { return mIsPolyline; }
            set
            {
                if (mIsPolyline == value) return;
                mIsPolyline = value;
                OnPropertyChanged(nameof(IsPolyline));
            }
        }

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        /// <summary>
        /// Builds a fresh option panel on each activation, binds it to this object and routes its
        /// three buttons to file loading, the extra menu and re-parsing.
        /// </summary>
        public void OnActivating()
        {
            var uc = new UI.CoordinateFileControl();
            uc.DataContext = this;
            var item = new OptionItemControl("CoordinateFileControl", uc, true);
            mTool.AddOptionItem(item, "Option control", 80, "");
            uc.BtnLoad.Click += (sender, e) =>
            {
                OnReadFile();
            };
            uc.BtnMenu.Click += (sender, e) =>
            {
                OnMenu(uc.BtnMenu);
            };
            uc.BtnApply.Click += (sender, e) =>
            {
                OnApply();
            };
            // Any edit marks the text as not yet parsed, so the Apply state can follow it.
            uc.TxtText.TextChanged += (sender, e) =>
            {
                DebugLog.Log(this, "TextChanged");
                IsApplyEnable = true;
            };
            // Applied after wiring, so Apply starts disabled until a later edit.
            IsApplyEnable = false;
        }

        public void OnPeriodicUpdate()
        {
            // The status message changes once at least one group has been parsed.
            if (mPointsList.Count == 0)
            {
                mTool.SetStatusMessage(Standard.Properties.Resources.ToolStatusMessage_CoordinateFileTool_Set0);
            }
            else
            {
                mTool.SetStatusMessage(Standard.Properties.Resources.ToolStatusMessage_CoordinateFileTool_Set1);
            }
        }

        /// <summary>
        /// Offers file opening as a single, always enabled command.
        /// </summary>
        public ContextMenuAction[] OnCommand()
        {
            return new ContextMenuAction[]
            {
                new ContextMenuAction(CmdFile, ()=> true, ()=>OnReadFile())
            };
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // With nothing parsed, returns true and queues no shapes.
            if (mPointsList.Count == 0) return true;
            // Cleared first, so only the shapes from this click are queued.
            mTool.ModifyCommands.Clear();
            foreach (var shape in CreateShapes(p))
            {
                mTool.ApplyAttributes(shape, new int[] { 100 });
                if (IsPolyline)
                {
                    mTool.ModifyCommands.AddNewShape(shape);
                }
                else
                {
                    var shapeList = new List<CadShape>();
                    // The polyline's pieces are collected into shapeList and queued one by one in
                    // place of the whole shape.
                    shape.GetShapeSegment(mTool.DrawContext, shapeList);
                    foreach (var s in shapeList)
                    {
                        mTool.ModifyCommands.AddNewShape(s);
                    }
                }
            }
            return mTool.ProcessCount == 0; //プロセス回数
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds one polyline per group by adding p0 to every point; for example, the group
        /// (0,0),(10,5) clicked at (100,200) becomes (100,200),(110,205). Groups with fewer than
        /// two points are skipped.
        /// </summary>
        private List<PolylineShape> CreateShapes(CadPoint p0)
        {
            var retList = new List<PolylineShape>();
            foreach (var points in mPointsList)
            {
                if (points.Count >= 2)
                {
                    var polyline = new PolylineShape();
                    foreach (var p in points)
                    {
                        if (IsRealScale)
                        {
                            polyline.AddPoint(mTool.DocToPaper(p) + p0);
                        }
                        else
                        {
                            polyline.AddPoint(p + p0);
                        }
                    }
                    retList.Add(polyline);
                }
            }
            return retList;
        }

        private void OnMenu(Button btn)
        {
            var menu = new ContextMenu();
            var item1 = new MenuItem() { Header = "Open sample" };
            item1.Click += (sender, e) =>
            {
                OnSample();
            };
            menu.Items.Add(item1);

            var item2 = new MenuItem() { Header = Standard.Properties.Resources.SaveAs };
            item2.Click += (sender, e) =>
            {
                OnSaveAs();
            };
            menu.Items.Add(item2);

            // Focus and PlacementTarget anchor the menu at the button before it opens.
            btn.Focus();
            menu.PlacementTarget = btn;
            menu.IsOpen = true;
        }

        private void OnSaveAs()
        {
            var fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.Filter = "txt(*.txt)|*.txt|All files(*.*)|*.*";
            fileDialog.OverwritePrompt = true;
            var result = fileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Saves the current Text, even if it has not been parsed; write errors go to
                    // the error dialog.
                    File.WriteAllText(fileDialog.FileName, this.Text);
                }
                catch (Exception ex)
                {
                    mTool.ShowErrorDialog(ex);
                }
            }
        }

        /// <summary>
        /// After a chosen file is read, its content replaces Text and is parsed; a failure leaves
        /// no groups loaded.
        /// </summary>
        private void OnReadFile()
        {
            var fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "txt(*.txt)|*.txt|All files(*.*)|*.*";
            var result = fileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    ReadFile(fileDialog.FileName);
                }
                catch (Exception ex)
                {
                    mTool.ShowErrorDialog(ex);
                    mPointsList.Clear();
                }
                finally
                {
                    IsApplyEnable = false;
                }
            }
        }

        private void OnApply()
        {
            // Re-parses the current Text.
            ReadText();
        }

        private void OnSample()
        {
            // Asks first, because loading the sample overwrites whatever Text holds.
            var result = MessageBox.Show(Properties.Resources.ConfirmationOpenSample, Properties.Resources.Confirmation, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                Text = Properties.Resources.SampleCoordinateFile;
                ReadText();
            }
        }

        /// <summary>
        /// Parses Text into mPointsList. A parse error shows a dialog and clears the list, because
        /// the parser adds earlier groups before it throws.
        /// </summary>
        private void ReadText()
        {
            using(var stringReader = new StringReader(Text))
            {
                try
                {
                    ReadFile(stringReader);
                }
                catch (Exception ex)
                {
                    mTool.ShowErrorDialog(ex);
                    mPointsList.Clear();
                }
                finally
                {
                    IsApplyEnable = false;
                }
            }
        }

        /// <summary>
        /// Loads the file into Text and then parses it. ReadText still runs if the read fails, so
        /// the unchanged Text is parsed again.
        /// </summary>
        private void ReadFile(string fileName)
        {
            try
            {
                Text = File.ReadAllText(fileName);
            }
            catch (Exception ex)
            {
                mTool.ShowErrorDialog(ex);
                mPointsList.Clear();
            }
            finally
            {
                IsApplyEnable = false;
            }

            ReadText();
        }

        /// <summary>
        /// Reads lines of the form "x y", with an optional trailing # comment. Blank or
        /// whitespace-only lines close the current group, and lines that start with # are skipped
        /// without closing it. For example, "0 0", "10 0 # a", "", "5 5" gives one group
        /// (0,0),(10,0); the lone (5,5) is dropped. Numbers use double.TryParse with the current
        /// culture.
        /// </summary>
        private void ReadFile(TextReader r)
        {
            // Cleared before reading, so a successful parse replaces all earlier groups.
            mPointsList.Clear();

            List<CadPoint> points = new List<CadPoint>(); ;
            var lineNo = 0;
            while (true)
            {
                // Counts from 1 and counts every line, so the number in error messages is the
                // line's position in the text.
                lineNo++;
                var line = r.ReadLine();
                if (line == null) break;
                var tokens = Tokenize(line);
                // A group shorter than two points is dropped here, and the next points start a new
                // group.
                if (tokens.Count == 0)
                {
                    if (points.Count >= 2)
                    {
                        mPointsList.Add(points);
                    }
                    points = new List<CadPoint>();
                }
                else
                {
                    DebugLog.Log(line);
                    // Tokenize never yields an empty token, so indexing the first character is
                    // valid.
                    if (tokens[0][0] == '#') continue;
                    if (!double.TryParse(tokens[0], out double x)) throw new FileFormatException($"'{tokens[0]}' not a number. [{lineNo}]");
                    // Count is checked before tokens[1] is touched, so a line with one value
                    // reports a missing y.
                    if (tokens.Count < 2 || tokens[1][0] == '#') throw new FileFormatException($"A line must have two values x and y. [{lineNo}]");
                    if (!double.TryParse(tokens[1], out double y)) throw new FileFormatException($"'{tokens[1]}' not a number. [{lineNo}]");

                    points.Add(new CadPoint(x, y));
                    // The point is already added, so a third token is allowed only if it is a #
                    // comment.
                    if (tokens.Count >= 3)
                    {
                        if (tokens[2][0] == '#') continue;
                        throw new FileFormatException($"'{tokens[2]}' unknown parameter. [{lineNo}]");
                    }
                }
            }
            // Closes the last group when the text does not end with a blank line.
            if (points.Count >= 2)
            {
                mPointsList.Add(points);
            }

        }

        /// <summary>
        /// Splits on whitespace, except that the first # takes the rest of the line as one token;
        /// for example, "1.5  2 # pt" gives "1.5", "2" and "# pt".
        /// </summary>
        private List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var strBuilder = new StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '#')
                {
                    // Text just before # still becomes its own token, so "3#x" gives "3" and "#x".
                    if (strBuilder.Length > 0) tokens.Add(strBuilder.ToString());
                    tokens.Add(line.Substring(i));
                    break;
                }
                if (Char.IsWhiteSpace(c))
                {
                    if (strBuilder.Length > 0)
                    {
                        tokens.Add(strBuilder.ToString());
                        strBuilder.Clear();
                    }
                    continue;
                }
                strBuilder.Append(c);
            }
            if (strBuilder.Length > 0) tokens.Add(strBuilder.ToString());
            return tokens;
        }
    }
}
