/*
 * Runs a calculator window that hands keypad clicks, keyboard keys and function picks to a
 * CalculatorController, and acts on the controller's callbacks to update the display, record
 * history and close the dialog. The history list, memory list and last tab index are static, so
 * every dialog instance shares them. Load reads them from calculator.par in the settings root
 * folder and Save writes them back; neither method lets an exception escape. Keyboard input is
 * mapped to button captions and replayed by raising Click on the matching button, so typed and
 * clicked keys take the same path through OnKeypadButtonClick. Window_Loaded subscribes to the
 * static list change events and records the starting value, and Window_Closing removes those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Properties;
using PreCad.UI.UIControl.Calculator;
using PreCad.Utility;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// CalculatorDialog.xaml の相互作用ロジック
    /// </summary>
    internal partial class CalculatorDialog : Window, CalculatorController.ICalculatorListener
    {
        /// <summary>
        /// Save writes this as the first line and Load compares it. On a mismatch Load throws
        /// before reading any tag, logs the error and leaves the lists untouched.
        /// </summary>
        private const string mHeader = "filetype(precad_calculator)";
        /// <summary>
        /// Size caps passed to ResizeList after every insert and again after Load, for history and
        /// memory respectively.
        /// </summary>
        private const int mMaxHistory = 16;
        private const int mMaxMemory = 16;

        /// <summary>
        /// Caption of the last keypad button processed, except "M". A value of "=" means the
        /// current result is already evaluated, so OK neither presses "=" again nor adds the input
        /// to history. OnCleared resets it to "".
        /// </summary>
        private string mLastKey = "";
        /// <summary>
        /// Static, so it is shared by every dialog and persisted by Save/Load. New entries go in at
        /// index 0, so the newest is first.
        /// </summary>
        private static ObservableCollection<string> mHistoryList = new ();
        private static ObservableCollection<string> mMemoryList = new ();
        private ListViewDragDropManager<string>? mMemoryDragDropManager = null;
        /// <summary>
        /// Static, so the selected tab carries over between dialogs and is saved with the lists.
        /// </summary>
        private static int mLastTabIndex = 0;
        private CalculatorController mController;
        /// <summary>
        /// Value captured in Window_Loaded. OK restores it when ReturnFiniteOnly is set and the
        /// result is NaN or infinity.
        /// </summary>
        private double mInitialValue;

        /// <summary>
        /// When true, OK replaces a non-finite result with mInitialValue before closing.
        /// </summary>
        public bool ReturnFiniteOnly{ get; set; }= true;
        /// <summary>
        /// Single static generator used by the "rand" function entry.
        /// </summary>
        private static Random mRandom = new Random();

        /// <summary>
        /// The list handlers run on mouse-up, after the ListView has updated SelectedIndex, so
        /// clicking an item loads that item into the controller input. DataContext is the window
        /// itself, so bindings can reach HistoryList, MemoryList, LastTabIndex and SimpleCommand.
        /// </summary>
        public CalculatorDialog()
        {
            InitializeComponent();
            InitKeypadClickEvent();
            this.DataContext = this;
            Part_History.MouseLeftButtonUp += (s, e) =>
            {
                SelectValueFromList(Part_History, HistoryList);
                e.Handled = true;
            };
            Part_Memory.MouseLeftButtonUp += (s, e) =>
            {
                SelectValueFromList(Part_Memory, MemoryList);
                e.Handled = true;
            };

            Part_Memory.ContextMenu = (ContextMenu)FindResource("MemoryPopupMenu");
            mController = new CalculatorController(this);
        }

        public double Value
		{
			get
			{
                return mController.GetValue();
            }
            set
			{
                mController.SetValue(value, true);
            }
        }

		public ObservableCollection<string> HistoryList
		{
			get { return mHistoryList; }
		}

		public ObservableCollection<string> MemoryList
		{
			get { return mMemoryList; }
		}


        /// <summary>
        /// Writes the shared static, so the tab chosen in one dialog becomes the starting tab of
        /// the next and is persisted by Save.
        /// </summary>
        public int LastTabIndex
        {
            get
            {
                return mLastTabIndex;
            }
            set
            {
                if (value != mLastTabIndex)
                {
                    mLastTabIndex = value;
                }
            }
        }


        /// <summary>
        /// Created once per dialog on first access and dispatched on the string command parameter.
        /// CanExecute allows copy always, allows paste only when the clipboard text parses as a
        /// double, allows delete only with a selection, and disables any other parameter.
        /// </summary>
        public ICommand SimpleCommand
        {
            get
            {
                if( simpleCommand == null )
                {
                    simpleCommand = new RelayCommand(param => {
                        switch( param )
                        {
                        case "EditCopy":    OnCopy(); break;
                        case "EditPaste":   OnPaste(); break;
                        case "MemoryDelete":
                            {
                                // SelectedIndex is -1 with no selection, so the range check turns
                                // that case into a no-op.
                                int n = Part_Memory.SelectedIndex;
                                if( 0 <= n && n < MemoryList.Count )
                                {
                                    MemoryList.RemoveAt(n);
                                }
                            }
                            break;
                        }
                    }, param =>{
                        switch( param )
                        {
                        case "EditCopy":    return true;
                        case "EditPaste":   return OnCanPaste();
                        case "MemoryDelete":return Part_Memory.SelectedIndex >= 0;
                        default:            return false;
                        }
                    } );
                }
                return simpleCommand;
            }
        }
        private RelayCommand? simpleCommand;


        /// <summary>
        /// Overwrites the file in a fixed order: header, LastTabIndex, History, Memory. Any
        /// exception is logged and swallowed, so callers never see a failure.
        /// </summary>
        public static void Save()
        {
            try
            {
                using( var sw = new StreamWriter( Path.Combine( SystemUtility.GetSettingRootFolder(), "calculator.par" ), false ) )
                {
                    sw.WriteLine(mHeader);
                    var w = new ParSerializeWriter(sw, true, null);
                    w.WriteInt("LastTabIndex", mLastTabIndex); w.Ln();
                    WriteList(w, "History", mHistoryList);
                    WriteList(w, "Memory", mMemoryList);
                    sw.Flush();
                }
            }
            catch( Exception ex )
            {
                DebugLog.Log( "CalculatorDialog", "Save(): " + ex.ToString());
            }
        }

        /// <summary>
        /// A missing file leaves the static defaults in place. Tags are matched by name, not
        /// position. Values read before an exception, such as LastTabIndex, stay applied, because
        /// the catch only logs.
        /// </summary>
        public static void Load()
        {
            try
            {
                string fileName = Path.Combine( SystemUtility.GetSettingRootFolder(), "calculator.par" );
                if( !File.Exists( fileName ) )
                {
                    return;
                }

                using( var sr = new StreamReader(fileName) )
                {
                    if( sr.ReadLine() != mHeader )
                    {
                        throw new FormatException( "calculator file: header is not found." );
                    }

                    var r = new ParSerializeReader( sr, null );
                    r.ReadTags2((r,tag) =>{
                        switch( tag )
                        {
                        case "LastTabIndex":    mLastTabIndex = r.ReadInt(); break;
                        case "History":         ReadList(r, mHistoryList); break;
                        case "Memory":          ReadList(r, mMemoryList); break;
                        default:                return false;
                        }
                        return true;
                    } );
                    // Applies the 16-entry caps again, so a file holding more entries than
                    // mMaxHistory or mMaxMemory is trimmed to the caps.
                    ResizeHistoryList();
                    ResizeMemoryList();
                }
            }
            catch( Exception ex )
            {
                DebugLog.Log( "CalculatorDialog", "Load(): " + ex.ToString());
            }
        }


		/// <summary>
		/// Controller callback: shows the controller's formatted text in the result box.
		/// </summary>
		public void OnUpdateDisplay(CalculatorController cc, string value)
		{
            Part_Result.Text = value;
        }
		/// <summary>
		/// An evaluated result is added to the front of the history list.
		/// </summary>
		public void OnEqualed(CalculatorController cc, string result)
		{
            AddHistory(result);
        }

		public void OnCleared(CalculatorController cc)
		{
            mLastKey = "";
        }
		/// <summary>
		/// Returns true for the keys the dialog consumes itself ("Fn", "M", "OK", "OFF") and false
		/// for any other key.
		/// </summary>
		public bool OnUserKey(CalculatorController cc, string key)
		{
			switch (key)
			{
            case "Fn":
                OpenFunction(Part_FnButton);
                break;
            case "M":
				AddMemory(cc.GetInput() );
				break;
			case "OK":
				// If "=" was not the last key, the displayed input has not been recorded yet, so
				// it is added to history here.
				if (mLastKey != "=")
				{
					AddHistory(cc.GetInput());
				}
				DialogResult = true;
                // Example: the dialog opens with 10 and the user applies 1/x to 0, giving
                // infinity; Value is set back to 10 before the dialog closes.
                if( ReturnFiniteOnly && !double.IsFinite( Value ) )
                {
                    Value = mInitialValue;
                }
				Close();
				break;
			case "OFF":
				Close();
				break;
			default:
				return false;
			}
			return true;
		}
		/// <summary>
		/// The id is an index into CalcFunctionList, the same index OpenFunction passes to
		/// ExecFunction. Out-of-range ids return null.
		/// </summary>
		public CalcFunction? GetFunction(CalculatorController cc, int id)
		{
            if( 0 <= id && id < CalcFunctionList.Count )
            {
                return CalcFunctionList[id];
            }
            return null;
		}



        /// <summary>
        /// Enter is handled in the preview phase, so it becomes the OK key before other handlers
        /// see it. The event is marked handled only if a matching button was found.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if( e.Key == Key.Enter )
			{
				if (SimulateKeyDown("OK"))
				{
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// s is the character the current keyboard layout produces for the key, upper-cased; k is
		/// the key's invariant name. Named keys such as numpad operators, Backspace, Tab, F and C
		/// map to button captions. Any other key falls back to the typed character, so D5 becomes
		/// "5". A key with no matching button stays unhandled.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			string s = KeyCodeToUnicode(e.Key).ToUpper();
			var converter = new KeyConverter();
			string k = converter.ConvertToInvariantString(e.Key);
			DebugLog.Log( this, "key:" + k + " " + s );

			switch (converter.ConvertToInvariantString(e.Key))
			{
			case "Decimal": k = "."; break;
			case "Add":     k = "+"; break;
			case "Minus":   k = "-"; break;
			case "Divide":  k = "/"; break;
			case "Multiply":k = "*"; break;
			case "Backspace": k = "DEL"; break;
			case "Tab": k = "±"; break;
            case "F":   k = "Fn"; break;
            case "C":   k = "AC"; break;
            default:    k = s; break;
			}
			if (SimulateKeyDown(k))
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// OK becomes "=" unless "=" was the last key, so the first OK evaluates and the next one
		/// confirms. Example: type 2+3 and press Enter; "=" is clicked and 5 is shown, and a second
		/// Enter clicks OK and closes the dialog. Only direct logical children of Part_KeyGrid are
		/// searched, the Content must equal the key exactly, and the first match wins.
		/// </summary>
		private bool SimulateKeyDown(string key)
		{
			if (key == "OK")
			{
				if( mLastKey != "=" )
				{
					key = "=";
				}
			}

			foreach (object o in LogicalTreeHelper.GetChildren(Part_KeyGrid))
			{
				if (o is Button button)
				{
					if ((button.Content as string) == key)
					{
						button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Scans the same direct children of Part_KeyGrid as SimulateKeyDown, so every button
		/// SimulateKeyDown can find routes to OnKeypadButtonClick.
		/// </summary>
		private void InitKeypadClickEvent()
        {
            foreach( object o in LogicalTreeHelper.GetChildren(Part_KeyGrid))
            {
                if( o is Button button )
                {
                    button.Click += OnKeypadButtonClick;
                }
            }
        }

        /// <summary>
        /// The button caption is the key passed to the controller. "M" is not stored in mLastKey,
        /// so saving to memory right after "=" still lets OK skip the history add. Any exception
        /// from the controller puts it into the "Error" state instead of propagating.
        /// </summary>
        private void OnKeypadButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    string key = button.Content?.ToString() ?? "";
                    mController.ProcessKey(key);
                    if (key != "M")
                    {
                        mLastKey = key;
                    }
                }
            }
            catch( Exception )
            {
                mController.Clear("Error");
            }
        }

        /// <summary>
        /// Copies the display text; an empty display copies nothing. Clipboard exceptions are
        /// reported to the user.
        /// </summary>
        private void OnCopy()
        {
            try
            {
                if( !String.IsNullOrEmpty(Part_Result.Text) )
                {
                    Clipboard.Clear();
                    Clipboard.SetText(Part_Result.Text);
                }
            }
            catch( Exception )
            {
                UIManager.ShowErrorMessage(Properties.Resources.Err_CopyFailed); 
            }
        }

        /// <summary>
        /// double.TryParse without a format provider uses the current culture, so the decimal
        /// separator follows the user's locale.
        /// </summary>
        private bool OnCanPaste()
        {
            if( !Clipboard.ContainsText() )
            {
                return false;
            }
            return double.TryParse(Clipboard.GetText(), out _);
        }

        /// <summary>
        /// Non-numeric clipboard text is ignored silently. A parsed number goes through the Value
        /// setter to the controller.
        /// </summary>
        private void OnPaste()
        {
            try
            {
                if( Clipboard.ContainsText() && double.TryParse(Clipboard.GetText(),out double value) )
                {
                    Value = value;
                }
            }
            catch( Exception )
            {
                UIManager.ShowErrorMessage(Properties.Resources.Err_PasteFailed);
            }
        }

        /// <summary>
        /// Newest entry goes first, then the list is cut back to mMaxHistory.
        /// </summary>
        private void AddHistory(string s)
        {
            HistoryList.Insert(0, s);
            ResizeHistoryList();
        }

        /// <summary>
        /// Same insert-then-cap rule as AddHistory, using mMaxMemory.
        /// </summary>
        private void AddMemory(string s)
        {
            MemoryList.Insert(0, s);
            ResizeMemoryList();
        }


        /// <summary>
        /// Loads the selected string into the controller input. Index -1 (no selection) is ignored.
        /// </summary>
        private void SelectValueFromList( ListView lv, IList<string>list )
        {
            int index = lv.SelectedIndex;
            if( 0 <= index && index < list.Count )
            {
                mController.SetInput(list[index]);
            }
        }

		/// <summary>
		/// Converts the WPF key to a Win32 virtual key and scan code, then asks ToUnicodeEx for its
		/// character using the current keyboard state and the thread's layout. Shift state and
		/// layout therefore decide the result. Returns "" when the keyboard state cannot be read.
		/// </summary>
		private string KeyCodeToUnicode(Key key)
		{
			var keyboardState = new byte[256];

			if (!Win32.GetKeyboardState(keyboardState))
			{
				return "";
			}

			int virtualKey = KeyInterop.VirtualKeyFromKey(key);
			uint scanCode = Win32.MapVirtualKey((uint)virtualKey, Win32.MAPVK_VK_TO_VSC);

			IntPtr keyboardLayout = Win32.GetKeyboardLayout(0);

			var result = new StringBuilder();
			Win32.ToUnicodeEx((uint)virtualKey, scanCode, keyboardState, result, (int)5, (uint)0, keyboardLayout);
			return result.ToString();
		}



		/// <summary>
		/// Each list is written as its own tagged block holding one "Values" string list.
		/// </summary>
		private static void WriteList(ParSerializeWriter w, string tag, ObservableCollection<string> list )
        {
            w.WriteBody(tag, a =>
            {
                a.WriteStringList("Values", list, 5);
            });
        }

        /// <summary>
        /// The "Values" entry replaces the list contents (Clear, then AddRange) rather than
        /// appending. Other tags are reported as unhandled.
        /// </summary>
        private static void ReadList(ParSerializeReader r, ObservableCollection<string> list)
        {
            r.ReadTags2( (_, tag2) =>
            {
                if( tag2 == "Values" )
                {
                    var array = r.ReadStringList();
                    list.Clear();
                    list.AddRange(array);
                }
                else
                {
                    return false;
                }
                return true;
            });
        }

		private static void ResizeHistoryList()
        {
            mHistoryList.ResizeList(mMaxHistory);
        }

        private static void ResizeMemoryList()
        {
            mMemoryList.ResizeList( mMaxMemory );
        }



        #region GridMenu

        /// <summary>
        /// Static, built on first use, and shared by every dialog. Entry order matters, because an
        /// entry's position is the id passed to the controller.
        /// </summary>
        private static List<CalcFunction>? mCalcFunctions = null;

        /// <summary>
        /// The popup is placed at the Fn button, and StaysOpen is false, so clicking outside closes
        /// it. A pick looks up its index and passes the function and index to the controller;
        /// errors set the "Error" state. The popup closes after every pick.
        /// </summary>
        private void OpenFunction(Button btn)
        {
            var gmc = new GridMenuControl();
            gmc.ItemsSource = CalcFunctionList;

            var popup = new Popup();
            popup.PlacementTarget = btn;
            gmc.OnSelected = (item)=> 
            {
                try
                {
                    int index = CalcFunctionList.IndexOf(item);
                    if (0 <= index)
                    {
                        if (item is CalcFunction cf)
                        {
                            mController.ExecFunction(cf, index );
                        }
                    }
                }
                catch (Exception)
                {
                    mController.Clear("Error");
                }
                popup.IsOpen = false;
            };
            popup.StaysOpen = false;

            popup.DataContext = this;
            popup.Child = gmc;
            popup.IsOpen = true;
        }

        private IReadOnlyList<CalcFunction> CalcFunctionList
        {
            get
            {
                if( mCalcFunctions == null )
                {
                    // None-arity entries (PI, rand) take no operand, One-arity entries use x[0],
                    // and Two-arity entries use x[0] and x[1]. Example: "x * 25.4" on 2 gives
                    // 50.8. round uses AwayFromZero, so 2.5 gives 3 and -2.5 gives -3 instead of
                    // the banker's result of 2 and -2.
                    mCalcFunctions = new List<CalcFunction>()
                    {
                        new CalcFunction( "x * 10", Properties.Resources.ToolTip_CalcMul10, CalcFunction.ArgSize.One, x=>x[0] * 10 ),
                        new CalcFunction( "x * 100", Properties.Resources.ToolTip_CalcMul100, CalcFunction.ArgSize.One, x=>x[0] * 100 ),
                        new CalcFunction( "x * 1000", Properties.Resources.ToolTip_CalcMul1000, CalcFunction.ArgSize.One, x=>x[0] * 1000 ),
                        new CalcFunction( "x * 25.4", Properties.Resources.ToolTip_CalcMul25_4, CalcFunction.ArgSize.One, x=>x[0] * 25.4 ),
                        new CalcFunction( "x / 10", Properties.Resources.ToolTip_CalcDiv10, CalcFunction.ArgSize.One, x=>x[0] / 10 ),
                        new CalcFunction( "x / 100", Properties.Resources.ToolTip_CalcDiv100, CalcFunction.ArgSize.One, x=>x[0] / 100 ),
                        new CalcFunction( "x / 1000", Properties.Resources.ToolTip_CalcDiv1000, CalcFunction.ArgSize.One, x=>x[0] / 1000 ),
                        new CalcFunction( "x / 25.4", Properties.Resources.ToolTip_CalcDiv25_4, CalcFunction.ArgSize.One, x=>x[0] / 25.4 ),

                        new CalcFunction( "PI", Properties.Resources.ToolTip_CalcPi, CalcFunction.ArgSize.None, _=>Math.PI ),
                        new CalcFunction( "1/x", Properties.Resources.ToolTip_CalcInverse , CalcFunction.ArgSize.One, x=>(1.0/x[0]) ),
                        new CalcFunction( "x^2", Properties.Resources.ToolTip_CalcSquared, CalcFunction.ArgSize.One, x=>(x[0]*x[0]) ),
                        new CalcFunction( "sqrt(x)", Properties.Resources.ToolTip_CalcSquareRoot, CalcFunction.ArgSize.One, x=>Math.Sqrt(x[0]) ),
                        new CalcFunction( "x^y", Properties.Resources.ToolTip_CalcPower, CalcFunction.ArgSize.Two, x=>Math.Pow(x[0],x[1]) ),
                        new CalcFunction( "hypot(x,y)", Properties.Resources.ToolTip_CalcHypot, CalcFunction.ArgSize.Two, x=>Math.Sqrt(x[0]*x[0]+x[1]*x[1]) ),
                
                        new CalcFunction( "log10(x)", Properties.Resources.ToolTip_CalcLog10, CalcFunction.ArgSize.One, x=>Math.Log10(x[0]) ),
                        new CalcFunction( "log(x)", Properties.Resources.ToolTip_CalcLog, CalcFunction.ArgSize.One, x=>Math.Log(x[0]) ),
                        new CalcFunction( "e(x)", Properties.Resources.ToolTip_CalcE, CalcFunction.ArgSize.One, x=>Math.Exp(x[0]) ),
                        new CalcFunction( "rand", Properties.Resources.ToolTip_CalcRand, CalcFunction.ArgSize.None, _=>mRandom.NextDouble() ),

                        new CalcFunction( "sin(x)", Properties.Resources.ToolTip_CalcSin, CalcFunction.ArgSize.One, x=>FunctionHelper.SinX(x[0]) ),
                        new CalcFunction( "cos(x)", Properties.Resources.ToolTip_CalcCos, CalcFunction.ArgSize.One, x=>FunctionHelper.CosX(x[0]) ),
                        new CalcFunction( "tan(x)", Properties.Resources.ToolTip_CalcTan, CalcFunction.ArgSize.One, x=>Math.Tan(x[0]) ),
                        new CalcFunction( "asin(x)", Properties.Resources.ToolTip_CalcAsin, CalcFunction.ArgSize.One, x=>Math.Asin(x[0]) ),
                        new CalcFunction( "acos(x)", Properties.Resources.ToolTip_CalcAcos, CalcFunction.ArgSize.One, x=>Math.Acos(x[0]) ),
                        new CalcFunction( "atan(x)", Properties.Resources.ToolTip_CalcAtan, CalcFunction.ArgSize.One, x=>Math.Atan(x[0]) ),
                        new CalcFunction( "DegToRad(x)", Properties.Resources.ToolTip_CalcDegToRad, CalcFunction.ArgSize.One, x=>CadMath.DegToRad(x[0]) ),
                        new CalcFunction( "RadToDeg(x)", Properties.Resources.ToolTip_CalcRadToDeg, CalcFunction.ArgSize.One, x=>CadMath.RadToDeg(x[0]) ),

                        new CalcFunction( "round(x)", Properties.Resources.ToolTip_CalcRound, CalcFunction.ArgSize.One, x=>Math.Round(x[0],0,MidpointRounding.AwayFromZero) ),
                        new CalcFunction( "ceil(x)", Properties.Resources.ToolTip_CalcCeil, CalcFunction.ArgSize.One, x=>Math.Ceiling(x[0]) ),
                        new CalcFunction( "floor(x)", Properties.Resources.ToolTip_CalcFloor, CalcFunction.ArgSize.One, x=>Math.Floor(x[0]) ),
                    };
                }
                return mCalcFunctions;
            }
        }

        #endregion GridMenu


        #region event

        /// <summary>
        /// The drop callback clamps the target index to the last slot, because Move needs an
        /// in-range index; with 4 items, a drop at index 4 moves the item to 3. The lists are
        /// static, so the change handlers added here must be removed in Window_Closing, or the
        /// lists would keep the closed window referenced and keep updating its buttons.
        /// mInitialValue is read here, so it includes any Value set before the window is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mMemoryDragDropManager = new ListViewDragDropManager<string>(Part_Memory, () => MemoryList, "MemoryListItem", true, (oldIndex,newIndex,a) => 
            {
                var list = MemoryList;
                if( newIndex >= list.Count ) {
                    newIndex = list.Count-1;
                }
                list.Move(oldIndex, newIndex);
            });

            HistoryList.CollectionChanged += HistoryList_CollectionChanged;
            // Sets the clear button's state now, because CollectionChanged only fires on later
            // changes.
            Part_HistoryClear.IsEnabled = ( HistoryList.Count > 0 );

            MemoryList.CollectionChanged += MemoryList_CollectionChanged;
            Part_MemoryClear.IsEnabled = ( MemoryList.Count > 0 );
            mInitialValue = Value;
        }

        /// <summary>
        /// Removes the handlers added in Window_Loaded from the shared static lists.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            HistoryList.CollectionChanged -= HistoryList_CollectionChanged;
            MemoryList.CollectionChanged -= MemoryList_CollectionChanged;
        }

        /// <summary>
        /// Keeps the clear button enabled only while there is something to clear.
        /// </summary>
        private void HistoryList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Part_HistoryClear.IsEnabled = (HistoryList.Count > 0);
        }

        private void MemoryList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Part_MemoryClear.IsEnabled = (MemoryList.Count > 0);
        }

        /// <summary>
        /// Clears only after the user confirms. The Clear then fires CollectionChanged, which
        /// disables the button.
        /// </summary>
        private void Part_HistoryClear_Click(object sender, RoutedEventArgs e)
        {
            if( MessageBox.Show(Properties.Resources.Message_ClearList, Properties.Resources.Confirmation, MessageBoxButton.YesNo ) == MessageBoxResult.Yes )
            {
                HistoryList.Clear();
            }
        }

        /// <summary>
        /// Same confirmation rule as the history clear, applied to the memory list.
        /// </summary>
        private void Part_MemoryClear_Click(object sender, RoutedEventArgs e)
        {
            if( MessageBox.Show(Properties.Resources.Message_ClearList, Properties.Resources.Confirmation, MessageBoxButton.YesNo ) == MessageBoxResult.Yes )
            {
                MemoryList.Clear();
            }
        }
        #endregion // event
    }
}
