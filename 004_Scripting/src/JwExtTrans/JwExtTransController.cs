/*
 * Drives a batch-file script whose "rem #" comment lines carry directives. It parses those
 * directives one at a time into BatCommand objects, and each command collects points, shape
 * selections or typed text through the host tool's mouse and dialog events. The collected data is
 * then written into JWC_TEMP.TXT beside the batch file, the batch file is run, and the file it
 * leaves behind is imported. ReadFile must run first to load the script text; OnStartProcess then
 * parses the first command, and the event handlers pass input to the command on top of a stack and
 * call Next to advance. One StringReader over the script text, plus a line counter, holds the
 * parse position; SkipLine, SkipPoint, SkipToLabel and PeekHcComment rewind or jump it. Flags
 * gathered while parsing shape the header of the generated file and the batch file's command line,
 * and Reset clears them after every run.
 */
namespace Scripting.JwExtTrans
{
    using CadMath2D;
    using PreCad;
    using PreCad.Document;
    using PreCad.Plugin;
    using PreCad.Shape;
    using PreCad.Tool;
    using PreCad.Tool.Helper;
    using PreCad.Utility;
    using Scripting.JwExtTrans.Commands;
    using Scripting.Properties;
    using Scripting.UI;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Holds the parse position, the collected flags and the pushed commands for runs of the batch
    /// file given to its constructor, acting on the tool host given with it.
    /// </summary>
    internal class JwExtTransController
    {
        /// <summary>
        /// Which jw directive the script declared: Jww when a directive starts with "jww", Jwc for
        /// any other "jw" start. Only Jww adds the font-name line to the generated file.
        /// </summary>
        private enum FileType
        {
            None,
            Jww,
            Jwc,
        }

        /// <summary>
        /// Name of the exchange file written before the batch file runs and read back after it
        /// exits, both in the batch file's folder.
        /// </summary>
        private const string mJwcTmpName = "JWC_TEMP.TXT";

        // Controller variables
        private IToolPluginHost mTool;
        /// <summary>
        /// The batch file is both the script source read by ReadFile and the program started by
        /// ExecJwcTemp.
        /// </summary>
        private string mBatFilePath;
        /// <summary>
        /// Full script text from ReadFile. It is empty until then, so OnStartProcess finds no
        /// command and returns false. Every rewind rebuilds a reader over this string.
        /// </summary>
        private string mText = "";
        /// <summary>
        /// Set by ParseCommand when it reads a jw directive; IsJwExtTansScript resets it to None.
        /// </summary>
        private FileType mFileType;
        /// <summary>
        /// Set by a "bz" directive: points are converted with scale 1, and a "bz" line follows the
        /// "#" separator in the exchange file.
        /// </summary>
        private bool mIsPaperSize;
        /// <summary>
        /// Set by "zs": adds an "hzs" line with the host's paper width and height.
        /// </summary>
        private bool mWritePaperSize;
        /// <summary>
        /// Set by "hf": adds a "file=" line right after "hq".
        /// </summary>
        private bool mFileNameFlag;
        /// <summary>
        /// First tracking rectangle captured by a multi-select command in this run; later
        /// rectangles do not replace it. It is written as the "hn" line, and null writes zeros.
        /// </summary>
        private CadRect? mTrackRect;

        // Exec status variables
        private StringReader mReader = new StringReader("");

        /// <summary>
        /// Arguments typed into input dialogs, in order. GetArgument joins them with spaces for the
        /// batch file command line unless mArgument is set.
        /// </summary>
        private List<string> mArgList = new List<string>();
        /// <summary>
        /// Commands in parse order. Each entry stores the line number it came from, plus the static
        /// BatCommand LastMessage, LastPointFlag and LastPointIndex as they stood when it was
        /// pushed. OnCancel restores these to step back, and the exchange file collects points from
        /// every entry.
        /// </summary>
        private List<(BatCommand, int, string, PointFlag, int)> mCommandStack = new List<(BatCommand, int, string, PointFlag, int)>();
        /// <summary>
        /// True from a successful OnStartProcess until Reset; the point, cancel and finish handlers
        /// ignore input while it is false.
        /// </summary>
        public bool IsExecuting = false;

        // Contextual variables
        private int mMenuIndex;

        /// <summary>
        /// Argument text edited in the "c&amp;&amp;"/"f&amp;&amp;" dialog; when not null,
        /// GetArgument uses it in place of mArgList.
        /// </summary>
        private string? mArgument;
        /// <summary>
        /// Set by an "hr" directive; ExecJwcTemp copies it to RequestRestart after a run that
        /// completes.
        /// </summary>
        private bool mRepeat = false;
        /// <summary>
        /// Set by ExecJwcTemp after its Reset. It is true only when the run completed without
        /// throwing and the script held "hr".
        /// </summary>
        public bool RequestRestart = false;
        /// <summary>
        /// One-based number of the last line read by ParseCommand, or of the line jumped to.
        /// SkipLine positions the reader just after this line.
        /// </summary>
        private int mLineNumber = 0;

        public JwExtTransController(IToolPluginHost tool, string batFilePath)
        {
            mTool = tool;
            mBatFilePath = batFilePath;
        }

        /// <summary>
        /// Folder of the batch file. The exchange file is written there, and ExecJwcTemp makes it
        /// the current directory. It throws when the path has no directory part, as for a root
        /// path.
        /// </summary>
        public string BatFileFolder => Path.GetDirectoryName(mBatFilePath) ?? throw new FileNotFoundException("Could not find file folder.");
        /// <summary>
        /// Top of the command stack, i.e. the command currently waiting for input; null before the
        /// first parse and after Reset.
        /// </summary>
        public BatCommand? CurrentCommand => mCommandStack.Count > 0 ? mCommandStack.Last().Item1 : null;

        /// <summary>
        /// Returns the controller and the host tool to idle. mText is kept, so OnStartProcess can
        /// replay the same script.
        /// </summary>
        public void Reset()
        {
            IsExecuting = false;
            mTool.ProcessCount = 0;
            mCommandStack.Clear();
            mTool.SetStatusMessage("", "");
            mTool.ModifyCommands.Clear();
            mTool.SelectedShapes.Clear();
            mTool.UIShape = null;
            mIsPaperSize = false;
            mTrackRect = null;
            mWritePaperSize = false;
            mFileNameFlag = false;
            mArgList.Clear();
            mArgument = null;
            // These static BatCommand fields are shared by all commands. Clearing them keeps one
            // run's origin, last point and "zc" setting out of the next run.
            BatCommand.LastMessage = Resources.Message_P0;
            BatCommand.LastPointFlag = PointFlag.None;
            BatCommand.Origin = new CadPoint();
            BatCommand.LastSetPoint = null;
            BatCommand.IsWriteTextBasis = false;
            BatCommand.TextBasis = -1;
            mLineNumber = 0;
            mRepeat = false;
            RequestRestart = false;
        }

        /// <summary>
        /// Loads the batch file through the encoding-choosing ReadAllText and stores the text for
        /// later runs. It also reports whether the text contains a jw directive.
        /// </summary>
        public (string, bool) ReadFile()
        {
            mText = ReadAllText(mBatFilePath);
            bool _has_jww = IsJwExtTansScript(mText);
            return (mText, _has_jww);
        }

        /// <summary>
        /// Returns true when any directive line starts with "jw", which covers "jww" too; "rem
        /// #jww" and "rem #jwc" both return true. It only resets mFileType, and ParseCommand sets
        /// it later.
        /// </summary>
        public bool IsJwExtTansScript(string script)
        {
            mFileType = FileType.None;
            var reader = new StringReader(script);
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                var start = LineIndexOfExtTransCmd(line);
                if (start >= 0)
                {
                    var cmd = General.SubString(line, start);
                    if (cmd.StartsWith("jww"))
                    {
                        return true;
                    }
                    else if (cmd.StartsWith("jw"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Start ExtTrans
        /// </summary>
        /// <returns>If success start,true then return.</returns>
        public bool OnStartProcess()
        {
            // Reset first so the command stack and the static command state start empty; the new
            // reader then starts at the top of the script.
            Reset();
            mReader = new StringReader(this.mText);
            // ParseCommand also pushes the command, making it CurrentCommand. A script with no
            // command returns false and leaves IsExecuting false.
            var cmd = ParseCommand();
            if (cmd is null)
            {
                return false;
            }
            IsExecuting = true;
            // A command that needs no input returns true from OnStartCommand, so Next advances at
            // once; otherwise execution waits for an event handler.
            if (cmd.OnStartCommand(mTool))
            {
                Next(new CadPoint());
            }
            return true;
        }

        /// <summary>
        /// Action dependent on the situation when point is set
        /// </summary>
        /// <param name="p">Point</param>
        /// <param name="buttonAction">ページ送りボタンの動作</param>
        /// <returns>true then OnMouseUp return.</returns>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction)
        {
            // Every path of this method returns false.
            if (!IsExecuting)
            {
                return false;
            }
            var cmd = CurrentCommand;
            if (cmd is null)
            {
                return false;
            }
            // True means the command has what it needs, so Next ends it and parses on. False keeps
            // it current and redraws the markers for the points gathered so far.
            if (cmd.OnSetPoint(mTool, p, buttonAction))
            {
                Next(p);
            }
            else
            {
                MakeUiShape();
            }
            return false;
        }

        /// <summary>
        /// OnMouseDown, Action depending on the situation if there is shape.
        /// </summary>
        /// <param name="shapePosition">Hit shape</param>
        /// <param name="p">Point of left mouse button down position</param>
        /// <returns>true: Processed, false: Need any more operation.</returns>
        public bool OnSelectSingleShape(ShapePosition shapePosition, CadPoint p)
        {
            var cmd = CurrentCommand;
            if (cmd is null)
            {
                return false;
            }
            // Only a single-select command takes the hit; for any other command this returns false
            // without touching it.
            if (!cmd.IsSingleSelect)
            {
                return false;
            }
            cmd.OnSelect(mTool, shapePosition, p);
            return true;
        }

        /// <summary>
        /// OnMouseUp, Action depending on the situation when shape is selected.
        /// </summary>
        /// <param name="p">Previous set point such as the left button down position</param>
        public void OnSelected(CadPoint p)
        {
            var cmd = CurrentCommand;
            if (cmd is null)
            {
                return;
            }
            if (cmd.OnSelected(mTool))
            {
                Next(p);
            }
            else
            {
                MakeUiShape();
                mTool.InvalidateView(false);
            }
        }

        public void OnSelectMultipleShapes(List<ShapePosition> captured)
        {
            var cmd = CurrentCommand;
            if (cmd is null)
            {
                return;
            }
            // Only multi-selection commands are handled here; the rectangle comes from the host's
            // current drag.
            if (cmd.IsSingleSelect)
            {
                return;
            }
            var rect = mTool.GetTrackingRectangle();
            // Only the first rectangle of the run is kept; it becomes the "hn" range line in the
            // exchange file.
            if (mTrackRect is null)
            {
                mTrackRect = rect.Copy();
            }
            cmd.OnCaptured(mTool, captured, rect);
            mTool.InvalidateView(false);
        }

        /// <summary>
        /// Ends the current command, then parses and starts following commands in a loop until one
        /// waits for input (OnStartCommand returns false). An EndCommand, or reaching the end of
        /// the script, triggers ExecJwcTemp, which runs the batch file and resets the controller.
        /// </summary>
        private void Next(CadPoint p)
        {
            while (true)
            {
                var current_cmd = CurrentCommand;
                if (current_cmd is null)
                {
                    return;
                }
                // The ended command keeps its stack entry, so its points still reach the exchange
                // file and the preview.
                current_cmd.OnEndCommand(mTool);
                if (current_cmd is EndCommand)
                {
                    ExecJwcTemp();
                    return;
                }
                var cmd = ParseCommand();
                if (cmd is null)
                {
                    ExecJwcTemp();
                    return;
                }
                // A command returning true needs no input, so the loop ends it right away and
                // reads the next one.
                if (!cmd.OnStartCommand(mTool))
                {
                    break;
                }
            }
        }

        public bool IsShapeSelectable(CadShape s)
        {
            // False when no command is running.
            return CurrentCommand?.IsShapeSelectable(s) ?? false;
        }

        /// <summary>
        /// Steps back one command. When the current command accepts the cancel, its entry is
        /// popped, though the first entry is never popped. The state saved with the new top is then
        /// restored and that command is started again. Once running, this returns true whether or
        /// not the command accepted the cancel.
        /// </summary>
        public bool OnCancel()
        {
            if (!IsExecuting)
            {
                return false;
            }
            var cmd = CurrentCommand;
            if (cmd is null)
            {
                return false;
            } 
            if (cmd.OnCancel(mTool))
            {
                if (mCommandStack.Count > 1)
                {
                    mCommandStack.RemoveAt(mCommandStack.Count - 1);
                }
                if (mCommandStack.Count > 0)
                {
                    var stack = mCommandStack[mCommandStack.Count - 1];
                    BatCommand.LastPointIndex = stack.Item5;
                    BatCommand.LastMessage = stack.Item3;
                    BatCommand.LastPointFlag = stack.Item4;
                    mLineNumber = stack.Item2;
                    SkipLine();
                    // Restart the restored command; if it needs no input, Next advances past it.
                    if (CurrentCommand?.OnStartCommand(mTool) ?? false)
                    {
                        Next(new CadPoint());
                    }
                }
            }
            // Redraws the preview after any step back, and also when the cancel was refused.
            MakeUiShape();
            return true;
        }

        /// <summary>
        /// Finish the operation by pressing the finish button.
        /// </summary>
        public void OnFinish()
        {
            if (!IsExecuting)
            {
                return;
            }
            var cmd = CurrentCommand;
            if (cmd is null)
            {
                return;
            }
            if (cmd.OnFinish(mTool))
            {
                if (cmd is PnCommand || cmd is PnRangeCommand)
                {
                    // Finishing a point list early: SkipPoint moves the reader past the last range
                    // directive before "e", so the lines up to it are not parsed.
                    SkipPoint();
                }
                Next(new CadPoint());
            }
            else
            {
                MakeUiShape();
                mTool.InvalidateView(false);
            }
        }

        /// <summary>
        /// Builds the batch file's arguments: the menu index if positive, then the typed arguments.
        /// With mMenuIndex 2 and mArgList ["a", "b"] it gives "2 a b"; with mArgument "x y" it
        /// gives "2 x y".
        /// </summary>
        private string GetArgument() 
            => (mMenuIndex > 0 ? $"{mMenuIndex} " : "") + 
               (mArgument is null ? string.Join(" ", mArgList) : mArgument);

        /// <summary>
        /// Writes the exchange file, runs the batch file with the collected arguments and waits for
        /// it to exit. It then reads the same file name back and parses the text with JwcTmpParser,
        /// using the origin shared by the commands. The finally block resets the controller even
        /// when a step throws, and the exception still reaches the caller.
        /// </summary>
        public void ExecJwcTemp()
        {
            bool repeat = false;
            try
            {
                mTool.ModifyCommands.Clear();
                var dir = CreateJwcTempToCurrentFolder();
                // This changes the current directory of the whole process to the batch folder; it
                // is not restored afterwards.
                Directory.SetCurrentDirectory(dir);
                ProcessStartInfo psInfo = new ProcessStartInfo(mBatFilePath);
                psInfo.Arguments = GetArgument();
                (Process.Start(psInfo) ?? throw new Exception("Could not start process.")).WaitForExit();
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                var file_name = Path.Combine(dir, mJwcTmpName);
                // The same name is read back as was written, so whatever the batch file left in
                // that file is what gets imported.
                var temp = ReadAllText(file_name);
                var jwc_tmp_parser = new JwcTmpParser(mTool, temp, BatCommand.Origin);
                jwc_tmp_parser.Parse();
                mTool.ShowToast("Done");
                mTool.UpdateShape();
                // Captured inside try because Reset clears mRepeat; if any earlier step throws,
                // repeat stays false.
                repeat = mRepeat;
            }
            finally
            {
                Reset();
                // Assigned after Reset, which clears RequestRestart.
                RequestRestart = repeat;
                mTool.InvalidateView(true);
            }
        }

        /// <summary>
        /// Reads lines from the current reader position until one yields a command, counting each
        /// line in mLineNumber. Directives that only set a flag (jw, jww, bz, hf, zs, zc, hr) or
        /// are ignored (cd, h0, labels, hc and unknown letters) do not stop the loop. The command
        /// found is pushed with its line number and the static BatCommand state, then returned; the
        /// end of the script returns null. With skipUntilHm true, commands other than HmCommand are
        /// read past and dropped.
        /// </summary>
        private BatCommand? ParseCommand(bool skipUntilHm = false)
        {
            BatCommand? cmd = null;
            while (cmd is null)
            {
                var line = mReader.ReadLine();
                if (line is null)
                {
                    break;
                }
                mLineNumber++;
                var start = LineIndexOfExtTransCmd(line);
                if (start >= 0)
                {
                    var cmd_str = General.SubString(line, start);
                    if (cmd_str.StartsWith("jww"))
                    {
                        mFileType = FileType.Jww;
                    }
                    else if (cmd_str.StartsWith("jw"))
                    {
                        mFileType = FileType.Jwc;
                    }
                    else
                    {
                        // The first two characters pick the directive; lines starting with "jw"
                        // were handled above and never reach this switch.
                        switch (General.SubString(cmd_str, 0, 2))
                        {
                            case "bz":
                                mIsPaperSize = true;
                                break;
                            case "hf":
                                mFileNameFlag = true;
                                break;
                            case "zs":
                                mWritePaperSize = true;
                                break;
                            case "zc":
                                BatCommand.IsWriteTextBasis = true;
                                break;
                            case "h1":
                            case "h2":
                            case "h3":
                            case "h4":
                            case "h5":
                                // "h1" to "h5" become a SelCommand whose number comes from the
                                // second character ('3' - '0' gives 3 for "h3"). Its title is an
                                // "hc" line that may follow.
                                cmd = new SelCommand(cmd_str[1] - '0', PeekHcComment());
                                break;
                            case "hm":
                                // Menu items are the pieces between '|' characters after the first
                                // '|', and each item needs a closing '|'. "hm|Draw|Erase|" gives
                                // Draw and Erase, while "hm|Draw|Erase" gives only Draw. No '|',
                                // or no complete item, creates no command.
                                var itemList = new List<string>();
                                var index = cmd_str.IndexOf('|') + 1;
                                if (index <= 0)
                                {
                                    break;
                                }
                                while (index < cmd_str.Length)
                                {
                                    var nextIndex = cmd_str.IndexOf("|", index);
                                    if (nextIndex >= 0)
                                    {
                                        itemList.Add(cmd_str.Substring(index, nextIndex - index));
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    index = nextIndex + 1;
                                }
                                if (itemList.Count <= 0)
                                {
                                    break;
                                }
                                // The callback records a nonzero choice for GetArgument and jumps
                                // the reader to the matching ":n" label; a choice of 0 throws.
                                cmd = new HmCommand(itemList.ToArray(), PeekHcComment(), new Action<int>((x) =>
                                {
                                    mMenuIndex = x;
                                    if (x == 0)
                                    {
                                        throw new Exception("Menu canceled.");
                                    }
                                    SkipToLabel(x);
                                }));
                                break;
                            case "hr":
                                mRepeat = true;
                                break;
                            case "cd":
                                break;
                            case "h0":
                                break;
                            default:
                                // Other directives are chosen by their first character. Characters
                                // above '9' may be 'e', 'c' or 'f' and create a command only for
                                // those three; ':' is above '9', so label lines create nothing.
                                // Digits start a point command.
                                if (cmd_str.Length > 0)
                                {
                                    var c0 = cmd_str[0];
                                    if (c0 >= '0')
                                    {
                                        if (c0 > '9')
                                        {
                                            switch (c0)
                                            {
                                                case 'e':
                                                    cmd = new EndCommand();
                                                    break;
                                                case 'c':
                                                case 'f':
                                                    // "c&&" or "f&&" opens one dialog showing all
                                                    // arguments gathered so far. The edited text
                                                    // replaces them through mArgument.
                                                    if (cmd_str.Substring(1, cmd_str.Length - 1).StartsWith("&&"))
                                                    {
                                                        cmd = new ActionCommand("Check and edit arguments", "Input", () =>
                                                        {
                                                            var dlg = new ExtTransTextInputDialog("Check and edit arguments", string.Join(" ", mArgList));
                                                            if (mTool.OpenDialog(dlg))
                                                            {
                                                                mArgument = dlg.Text;
                                                            }
                                                        });
                                                    }
                                                    else
                                                    {
                                                        // Otherwise, the text after the letter up to "/_" is
                                                        // the dialog title, and the text after "/_" is a
                                                        // prefix for the answer. For cName/_-n" the title is
                                                        // Name, the prefix is -n", and the answer abc
                                                        // becomes -n"abc". A closing quote is added only
                                                        // when the prefix ends with one. Empty or cancelled
                                                        // input adds nothing.
                                                        var prefix = "";
                                                        var subtitle_end = cmd_str.Length;
                                                        var i = cmd_str.IndexOf("/_");
                                                        if (i >= 0)
                                                        {
                                                            subtitle_end = i;
                                                            prefix = General.SubString(cmd_str, i + 2);
                                                        }
                                                        var subtitle = cmd_str.Substring(1, subtitle_end - 1);
                                                        cmd = new ActionCommand(subtitle, "Input", () =>
                                                        {
                                                            var dlg = new ExtTransTextInputDialog(subtitle, "");
                                                            var input = mTool.OpenDialog(dlg) ? dlg.Text : "";
                                                            if (input != "")
                                                            {
                                                                if (prefix.Length > 0)
                                                                {
                                                                    if (prefix[prefix.Length - 1] == '"')
                                                                    {
                                                                        input += '"';
                                                                    }
                                                                }
                                                                mArgList.Add(prefix + input);
                                                            }
                                                        });
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                            break;
                                        }
                                        // Point commands take one digit, or two when the first two
                                        // characters parse as an integer. "3-Pick" gives m 3 with
                                        // pos moving past the '-'. "12lnLine" gives m 12, pos 2
                                        // and then the line-selection flag.
                                        var pos = 1;
                                        var n = 0;
                                        if (int.TryParse(General.SubString(cmd_str, 0, 1), out n))
                                        {
                                            var m = n;
                                            if (int.TryParse(General.SubString(cmd_str, 0, 2), out n))
                                            {
                                                m = n;
                                                pos++;
                                            }
                                            var flag = PointFlag.None;
                                            if (pos < cmd_str.Length)
                                            {
                                                var c = cmd_str[pos];
                                                // A '#' right after the number makes a range
                                                // command, even for 0; flags are read only when m is
                                                // positive.
                                                if (c == '#')
                                                {
                                                    cmd = new PnRangeCommand(m);
                                                }
                                                else if (m > 0)
                                                {
                                                    // '-' marks a support point and '/' a restricted
                                                    // one. Only when neither is present are "ln", "ci"
                                                    // and "ch" checked and skipped.
                                                    if (c == '-')
                                                    {
                                                        flag = PointFlag.Support;
                                                        pos += 1;
                                                    }
                                                    if (c == '/')
                                                    {
                                                        flag = PointFlag.Restrict;
                                                        pos += 1;
                                                    }
                                                    if (flag == PointFlag.None)
                                                    {
                                                        switch (General.SubString(cmd_str, pos, 2))
                                                        {
                                                            case "ln":
                                                                flag = PointFlag.SelLine;
                                                                pos += 2;
                                                                break;
                                                            case "ci":
                                                                flag = PointFlag.SelCircle;
                                                                pos += 2;
                                                                break;
                                                            case "ch":
                                                                flag = PointFlag.SelText;
                                                                pos += 2;
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            if (cmd is null)
                                            {
                                                // The message is whatever follows the number and any
                                                // flag; a number of 0 makes a P0Command.
                                                var msg = General.SubString(cmd_str, pos);
                                                cmd = m switch
                                                {
                                                    0 => new P0Command(msg),
                                                    _ => new PnCommand(m, msg, flag, IsPoinFinishable()),
                                                };
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                // In skip mode, non-menu commands are dropped without being pushed and reading
                // continues; the first HmCommand ends skip mode.
                if (cmd is not null)
                {
                    if (skipUntilHm)
                    {
                        if (cmd is not HmCommand)
                        {
                            cmd = null;
                            continue;
                        }
                        skipUntilHm = false;
                    }
                    // Saving the static state as it stands now lets OnCancel restore it when this
                    // command becomes the top again.
                    mCommandStack.Add((cmd, mLineNumber, BatCommand.LastMessage, BatCommand.LastPointFlag, BatCommand.LastPointIndex));
                    return cmd;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks ahead for a selection or menu title. It returns the text after "hc" when the next
        /// directive line starts with "hc", otherwise "", passing over lines without a directive.
        /// The finally block rebuilds the reader at mLineNumber, so the look-ahead consumes
        /// nothing, and ParseCommand later reads the "hc" line again and ignores it.
        /// </summary>
        private string PeekHcComment()
        {
            try
            {
                while (true)
                {
                    var line = mReader.ReadLine();
                    if (line is null)
                    {
                        break;
                    }
                    var start = LineIndexOfExtTransCmd(line);
                    if (start >= 0)
                    {
                        var cmd = General.SubString(line, start);
                        if (!cmd.StartsWith("hc"))
                        {
                            break;
                        }
                        return General.SubString(cmd, 2);
                    }
                }
                return "";
            }
            finally
            {
                mReader = new StringReader(mText);
                SkipLine();
            }
        }

        /// <summary>
        /// Reports whether an "hm" directive appears before the first directive starting with 'e';
        /// reaching an 'e' directive or the end returns false.
        /// </summary>
        private bool CheckHasHm(string text)
        {
            var reader = new StringReader(text);
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                var start = LineIndexOfExtTransCmd(line);
                if (start >= 0)
                {
                    var cmd = General.SubString(line, start);
                    if (cmd.StartsWith("hm"))
                    {
                        return true;
                    }
                    if (cmd.StartsWith("e"))
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the whole script from its first line, not from the current position. It returns
        /// true when a range directive, a number followed by '#' such as "5#", appears before the
        /// first directive starting with 'e'. Each PnCommand receives this value when constructed.
        /// </summary>
        private bool IsPoinFinishable()
        {
            var reader = new StringReader(mText);
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                var start = LineIndexOfExtTransCmd(line);
                if (start >= 0)
                {
                    var cmd = General.SubString(line, start);
                    if (cmd.Length == 0)
                    {
                        continue;
                    }
                    if (cmd[0] == 'e')
                    {
                        return false;
                    }
                    // Same one-or-two-digit parse as ParseCommand: for "12#" pos becomes 2 and the
                    // '#' is found there.
                    if (cmd[0] >= '0' && cmd[0] <= '9')
                    {
                        var pos = 1;
                        var n = 0;
                        if (int.TryParse(General.SubString(cmd, 0, 1), out n))
                        {
                            if (int.TryParse(General.SubString(cmd, 0, 2), out n))
                            {
                                pos++;
                            }
                            if (pos < cmd.Length)
                            {
                                if (cmd[pos] == '#')
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private void SkipPoint()
        {
            var n = mLineNumber;
            var endLine = -1;
            while (true)
            {
                var line = mReader.ReadLine();
                if (line is null)
                {
                    break;
                }
                n++;
                var start = LineIndexOfExtTransCmd(line);
                if (start >= 0)
                {
                    var cmd = General.SubString(line, start);
                    if (cmd.Length == 0)
                    {
                        continue;
                    }
                    if (cmd[0] == 'e')
                    {
                        break;
                    }
                    if (cmd[0] >= '0' && cmd[0] <= '9')
                    {
                        var pos = 1;
                        var k = 0;
                        if (int.TryParse(General.SubString(cmd, 0, 1), out k))
                        {
                            if (int.TryParse(General.SubString(cmd, 0, 2), out k))
                            {
                                pos++;
                            }
                            if (pos < cmd.Length)
                            {
                                if (cmd[pos] == '#')
                                {
                                    endLine = n;
                                }
                            }
                        }
                    }
                }
            }
            if (endLine > 0)
            {
                mLineNumber = endLine;
            }
            SkipLine();
        }

        /// <summary>
        /// Restarts from the top and stops just after the first ":" directive whose next character
        /// matches label, leaving mLineNumber on that line. Without a match the reader is at the
        /// end, so the next parse returns null.
        /// </summary>
        private void SkipToLabel(int label)
        {
            mLineNumber = 0;
            mReader = new StringReader(mText);
            while (true)
            {
                var line = mReader.ReadLine();
                if (line is null)
                {
                    break;
                }
                mLineNumber++;
                var start = LineIndexOfExtTransCmd(line);
                if (start >= 0)
                {
                    var cmd = General.SubString(line, start);
                    if (cmd.Length == 0)
                    {
                        continue;
                    }
                    if (cmd[0] == ':')
                    {
                        // The character after ':' is compared by its code minus '0', so "rem #:3"
                        // matches label 3.
                        if (cmd[1] - '0' == label)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create a jwc file in the temporary folder
        /// </summary>
        /// <returns>Temporary folder path</returns>
        private string CreateJwcTempToCurrentFolder()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var sb = new StringBuilder();
            // Header lines come first in a fixed order: hq, the optional file=, hk 0, then hs with
            // 16 copies of the reciprocal of the sheet scale. A scale of 0.5 would write 2 sixteen
            // times.
            sb.AppendLine("hq");
            if (mFileNameFlag)
            {
                sb.AppendLine($"file=");
            }
            sb.AppendLine($"hk 0");
            sb.Append($"hs");
            string scaleText = " " + (1 / mTool.CurrentSheet.GetScale()).ToString();
            for (int i = 0; i < 16; i++)
            {
                sb.Append(scaleText);
            }
            sb.AppendLine();
            if (mWritePaperSize)
            {
                sb.AppendLine($"hzs {mTool.PaperSize.Width} {mTool.PaperSize.Height}");
            }
            // Font width, height, spacing and pen tables come from JwExtTransValues; the pen line
            // is separated by six spaces.
            sb.AppendLine($"hcw " + string.Join(" ", JwExtTransValues.JwFontWidths));
            sb.AppendLine($"hch " + string.Join(" ", JwExtTransValues.JwFontHeights));
            sb.AppendLine($"hcd " + string.Join(" ", JwExtTransValues.JwFontSpaces));
            sb.AppendLine($"hcc      " + string.Join("      ", JwExtTransValues.JwFontPens));
            // Scale passed to every point conversion: 1 in paper-size mode, otherwise the sheet
            // scale.
            var point_scale = mIsPaperSize ? 1 : mTool.CurrentSheet.GetScale();
            if (mTrackRect is null)
            {
                // Zeros when no multi-select range was captured.
                sb.AppendLine($"hn 0 0 0 0");
            }
            else
            {
                var bl = BatCommand.ConvertPoint(mTrackRect.BottomLeft(), point_scale);
                var tr = BatCommand.ConvertPoint(mTrackRect.TopRight(), point_scale);
                sb.AppendLine($"hn {bl.X} {bl.Y} {tr.X} {tr.Y}");
            }

            // pb collects "hp" point lines, placed before the layer and pen settings. pb2 collects
            // layer switches and shape lines, placed after the "#" separator.
            var pb = new StringBuilder();
            var pb2 = new StringBuilder();
            var pointIdSortedList = new SortedList<int, (CadPoint, PointFlag)>();
            var shapeSelect = new Dictionary<CadShape, (int, PointFlag)>();
            // Points from every stacked command are merged by id: the first entry for an id wins,
            // and the SortedList writes ids in ascending order. A shape hit by several points
            // keeps the last one.
            foreach (var cmdTuple in mCommandStack)
            {
                foreach (var p in cmdTuple.Item1.GetPointList(point_scale))
                {
                    if (!pointIdSortedList.ContainsKey(p.pointId))
                    {
                        pointIdSortedList.Add(p.pointId, (p.p, p.pointFlag));
                    }
                    if (p.hit != null)
                    {
                        shapeSelect[p.hit.Shape] = (p.pointId, p.pointFlag);
                    }
                }
            }
            foreach (var p in pointIdSortedList)
            {
                // Each point line is "hp", the id, a two-character flag, then G15 coordinates. Id
                // 2 flagged SelLine at (10, 20) gives "hp2ln 10 20"; an unflagged point gets two
                // spaces as its flag.
                var flag = p.Value.Item2 switch
                {
                    PointFlag.Support or PointFlag.Restrict => "- ",
                    PointFlag.SelLine => "ln",
                    PointFlag.SelCircle => "ci",
                    PointFlag.SelText => "ch",
                    _ => "  ",
                };
                var xy = p.Value.Item1;
                pb.AppendLine($"hp{p.Key}{flag} {xy.X:G15} {xy.Y:G15}");
            }

            // Starting from the current layer, an "ly" line in hex is written only when a selected
            // shape's layer differs from the previous one, so consecutive shapes on one layer
            // share a single switch.
            var useLayer = mTool.CurrentLayer;
            foreach (var shapePosition in mTool.SelectedShapes)
            {
                if (useLayer != shapePosition.Hit.Layer)
                {
                    useLayer = shapePosition.Hit.Layer;
                    var layerId = GetLayerId(useLayer);
                    pb2.AppendLine($"ly{layerId.ToString("x")}");
                }
                // A shape that a point picked is written with that point's id and true; other
                // shapes are written with id 0 and false.
                if (shapeSelect.ContainsKey(shapePosition.Shape))
                {
                    var p = shapeSelect[shapePosition.Shape];
                    BatCommand.WriteShape(pb2, p.Item1, shapePosition.Hit, point_scale, true);
                }
                else
                {
                    BatCommand.WriteShape(pb2, 0, shapePosition.Hit, point_scale, false);
                }
            }
            // After the points come group 0, the current layer, line color, line type and the font
            // number (stored index plus one); Jww scripts also name the font.
            var layerId2 = GetLayerId(mTool.CurrentLayer);
            sb.Append(pb);
            sb.AppendLine($"lg0");
            sb.AppendLine($"ly{layerId2.ToString("x")}");
            sb.AppendLine($"lc{JwExtTransValues.JwLineColor}");
            sb.AppendLine($"lt{JwExtTransValues.JwLineType}");
            sb.AppendLine($"cn{JwExtTransValues.JwFontSel + 1}");
            if (mFileType == FileType.Jww)
            {
                sb.AppendLine($"cn\"<{JwExtTransValues.JwFontName}>");
            }

            sb.AppendLine("#");
            if (mIsPaperSize)
            {
                sb.AppendLine($"bz");
            }
            sb.Append(pb2);
            // Written with code page 932 (Shift_JIS) into the batch file's folder, replacing any
            // earlier exchange file.
            File.WriteAllText(Path.Combine(BatFileFolder, mJwcTmpName), sb.ToString(), Encoding.GetEncoding(932));
            return BatFileFolder;
        }

        /// <summary>
        /// Position of the layer in the host's layer list, written as one hex digit. A layer not
        /// found, or at index 16 or above, maps to 15: index 10 writes "lya" and index 20 writes
        /// "lyf".
        /// </summary>
        private int GetLayerId(CadLayer layer)
        {
            int layerId = CollectionHelper.IndexOf(mTool.Layers, layer);
            if (layerId < 0 || layerId >= 16)
            {
                layerId = 15;
            }
            return layerId;
        }

        /// <summary>
        /// Read files in Shift_JIS or UTF8 (with BOM)
        /// Select the reading whose byte count after conversion to UTF8, with a penalty for invalid characters, is smaller.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>String read from file</returns>
        private string ReadAllText(string fileName)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Without an encoding argument, File.ReadAllText decodes as UTF-8 and honours a byte
            // order mark; bytes that are not valid UTF-8 become U+FFFD replacement characters.
            var utf8_text = File.ReadAllText(fileName);
            var sjis_text = File.ReadAllText(fileName, Encoding.GetEncoding(932));
            var utf8_cleaned = utf8_text.Replace("�", "");
            var sjis_cleaned = sjis_text.Replace("�", "");
            var utf8_bytes = Encoding.UTF8.GetByteCount(utf8_text);
            // Each replacement character adds 12 on top of its 3 UTF-8 bytes, so it costs 15 in
            // the UTF-8 reading. An ASCII-only file decodes the same both ways and ties.
            utf8_bytes += 12 * (utf8_text.Length - utf8_cleaned.Length);
            var sjis_bytes = Encoding.UTF8.GetByteCount(sjis_text);
            sjis_bytes += 12 * (sjis_text.Length - sjis_cleaned.Length);
            // Ties go to the Shift_JIS reading; a UTF-8 win returns the text with its replacement
            // characters removed.
            return utf8_bytes >= sjis_bytes ? sjis_text : utf8_cleaned;
        }

        private int LineIndexOfExtTransCmd(string line)
        {
            var index = line.IndexOf("rem", StringComparison.OrdinalIgnoreCase);
            if (index < 0 || index + 3 >= line.Length)
            {
                return -1;
            }
            index = line.IndexOf('#', index + 3);
            if (index < 0 || index >= 10)
            {
                return -1;
            }
            return index + 1;
        }

        /// <summary>
        /// Skip to one line before the current line number
        /// Call ParseCommand() next to parse the command on the current line number
        /// </summary>
        private void SkipLine()
        {
            // StringReader cannot seek, so the reader is rebuilt from the start; reading
            // mLineNumber lines leaves it just after that line.
            mReader = new StringReader(mText);
            for (var i = 0; i < mLineNumber; i++)
            {
                mReader.ReadLine();
            }
        }

        /// <summary>
        /// Builds the preview of everything collected so far: an "x" marker for each point of each
        /// point command, and a circle for each P0Command point. A polyline starts at the first
        /// Support-flagged point command and gathers points from it and the following point
        /// commands. It is added after the first non-support point command, including that
        /// command's points. If a non-point command or the end of the stack comes first, it is
        /// added only when it holds more than one point. Support A, support B, plain C gives the
        /// line A-B-C.
        /// </summary>
        private void MakeUiShape()
        {
            mTool.UIShape = null;
            if (mCommandStack.Count == 0)
            {
                return;
            }
            var shape = new GroupShape();
            PolylineShape? support = null;
            foreach (var stack in mCommandStack)
            {
                var cmd = stack.Item1;
                if (cmd is PointBatCommand pointBat)
                {
                    foreach (var p in pointBat.Points)
                    {
                        var marker = new MarkerShape();
                        marker.P0.Set(p);
                        marker.MarkerStyle.TypeName = "x";
                        shape.Add(marker);
                    }
                    if (pointBat.PointFlag == PointFlag.Support && support is null)
                    {
                        support = new PolylineShape();
                    }
                    if (support is not null)
                    {
                        foreach (var p in pointBat.Points)
                        {
                            support.AddPoint(p.Copy());
                        }
                        if (pointBat.PointFlag != PointFlag.Support)
                        {
                            shape.Add(support);
                            support = null;
                        }
                    }
                }
                else
                {
                    if (cmd is P0Command p0Cmd)
                    {
                        var marker = new MarkerShape();
                        marker.P0.Set(p0Cmd.P);
                        marker.MarkerStyle.TypeName = "circle";
                        shape.Add(marker);
                    }
                    if (support is not null && support.Points.Count > 1)
                    {
                        shape.Add(support);
                    }
                    support = null;
                }
            }
            if (support is not null && support.Points.Count > 1)
            {
                shape.Add(support);
            }
            // An empty group leaves UIShape null, so nothing extra is drawn.
            if (shape.Shapes.Count > 0)
            {
                mTool.UIShape = shape;
            }
            mTool.InvalidateView(false);
        }

    }
}
