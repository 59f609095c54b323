/*
 * Connects the CAD core to the WPF main window, the shape editor, the option panel and the drawing
 * preview. Work that touches controls goes to the dispatcher captured at construction:
 * UiThreadAccess, ShowDialog and ShowWindow run inline on that thread and block on Invoke from any
 * other, while Scroll and the toast methods are queued with BeginInvoke. A lock-guarded counter
 * nests the busy state so the overlay, progress bar and wait cursor appear once and clear once.
 * Zoom and scroll helpers turn paper coordinates into editor screen coordinates. File dialogs map
 * the chosen filter index to a registered reader or writer, and context menus are built
 * recursively from menu item descriptions.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Document.Serialize;
using PreCad.UI.Dialog;
using PreCad.UI.DocumentControl;
using PreCad.UI.ShapeEditor;
using PreCad.UI.ToolControl;
using PreCad.UI.UIControl;
using PreCad.Utility;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using Graphics = System.Drawing.Graphics;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using PreCad.CopyPaste;
using System.IO;
using Microsoft.Win32;
using PreCad.Tool;
using PreCad.UI.Shotcut;
using System.Windows.Threading;

namespace PreCad.UI
{
    internal class UIManager
    {
        /// <summary>
        /// Mutable holder for the nesting depth of the busy state; the instance is also the lock
        /// object, so Count is only changed while it is locked.
        /// </summary>
        class WaitState
        {
            public int Count;

            public WaitState()
            {
                Count = 0;
            }
        }
        readonly MainWindow mMainWindow;
        readonly ShapeEditorControl mEditorControl;
        readonly OptionControl mOptionControl;
        readonly DrawingPreviewControl mPreviewControl;
        /// <summary>
        /// Shared by every thread that enters or leaves the busy state; EnterWaitingState and
        /// ExitWaitingState lock this instance.
        /// </summary>
        WaitState mWaitState = new WaitState();
        /// <summary>
        /// Dispatcher of the thread that ran the constructor; IsUiThreadAccess compares against its
        /// thread, and the blocking marshalling helpers send work to it.
        /// </summary>
        public Dispatcher EventDispatcher { get; }
        /// <summary>
        /// Values passed straight to the Win32 MessageBeep call declared below, so each number must
        /// match the value that API expects for that sound.
        /// </summary>
        public enum MessageBeepType
        {
            SimpleBeep = -1,
            MB_OK = 0,
            MB_ICONHAND = 16,
            MB_ICONQUESTION = 32,
            MB_ICONEXCLAMATION = 48,
            MB_ICONASTERISK = 64,
        }

        /// <summary>
        /// P/Invoke into user32; called with no argument, it passes SimpleBeep.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBeep")]
        public static extern bool MessageBeep(MessageBeepType uType = MessageBeepType.SimpleBeep);

        /// <summary>
        /// Must be constructed on the UI thread, because Dispatcher.CurrentDispatcher captures the
        /// calling thread as the one every later UI call is marshalled to.
        /// </summary>
        public UIManager(MainWindow mainWindow, ShapeEditorControl editorControl, OptionControl optionControl, DrawingPreviewControl previewControl)
        {
            mMainWindow = mainWindow;
            mEditorControl = editorControl;
            mOptionControl = optionControl;
            mPreviewControl = previewControl;
            // Each time the editor recomputes its view, the preview is repainted to follow it.
            mEditorControl.OnViewCalculated += MEditorView_OnViewCalculated;
            EventDispatcher = Dispatcher.CurrentDispatcher;
        }
        /// <summary>
        /// Always queued with BeginInvoke, even on the UI thread, so the scroll happens after this
        /// method returns and after work already queued on the window's dispatcher.
        /// </summary>
        public void Scroll(ScrollDirection direction)
        {
            ((DispatcherObject)mMainWindow).Dispatcher!.BeginInvoke(() =>
            {
                mEditorControl.Scroll(direction);
            });
        }

        public void FocusOnOptionControl()
        {
            // Focus is only moved when it lies outside the panel, so a field inside the panel that
            // already has focus keeps it.
            if (!mMainWindow.Part_OptionControl.IsKeyboardFocusWithin)
            {
                mMainWindow.Part_OptionControl.SetFocus();
            }
        }
        public void UpdateShortcut(string toolID)
        {
            ShortcutManager.GetInstance().UpdateShortcutToInputBindings(toolID, mMainWindow.InputBindings);
        }

        /// <summary>
        /// Queued asynchronously; a ShowToast queued earlier still runs first, because the
        /// dispatcher keeps the order of equal-priority items.
        /// </summary>
        public void HideToast()
        {
            ((DispatcherObject)mMainWindow).Dispatcher.BeginInvoke(() =>
            {
                mMainWindow.Part_Toast.Visibility = System.Windows.Visibility.Collapsed;
            });
        }
        /// <summary>
        /// Makes the toast visible, sets its text, then starts the storyboard from the toast's own
        /// resources. The whole sequence is queued, so callers on any thread return at once.
        /// </summary>
        public void ShowToast(string text)
        {
            ((DispatcherObject)mMainWindow).Dispatcher.BeginInvoke(() =>
            {
                mMainWindow.Part_Toast.Visibility = System.Windows.Visibility.Visible;
                mMainWindow.Part_ToastText.Text = text;
                var storyBoard = mMainWindow.Part_Toast.Resources["ToastStoryboard"] as System.Windows.Media.Animation.Storyboard;
                storyBoard.Begin();
            });
        }

        public void AddRecentOpenedFile(string path)
        {
            mMainWindow.RecentFileList.InsertFile(path);
        }

        /// <summary>
        /// True only on the thread whose dispatcher was captured at construction, not on any thread
        /// that merely owns some dispatcher.
        /// </summary>
        public bool IsUiThreadAccess
        {
            get { return EventDispatcher.Thread == Thread.CurrentThread; }
        }
        void MEditorView_OnViewCalculated(object? sender, EventArgs e)
        {
            mPreviewControl.InvalidateVisual();
        }

        /// <summary>
        /// Creates a GDI+ Graphics over the main window's native handle; Graphics is IDisposable,
        /// so the caller must dispose it.
        /// </summary>
        public Graphics CreateGraphics()
        {
            return Graphics.FromHwnd(GetMainWindowHandle());
        }
        public System.Windows.Window GetMainWindow()
        {
            return mMainWindow;
        }

        public nint GetMainWindowHandle()
        {
            WindowInteropHelper windowInter = new WindowInteropHelper(mMainWindow);
            return windowInter.Handle;
        }

        /// <summary>
        /// Mouse position relative to the editor control, converted to a System.Drawing point;
        /// (0,0) when there is no editor.
        /// </summary>
        public Point CurrentMousePosition
        {
            get { return mEditorControl == null ? new Point(0, 0) : WindowHelper.ToDrawingPoint(System.Windows.Input.Mouse.GetPosition(mEditorControl)); }
        }
        public float TranslateScale
        {
            get
            {
                return mEditorControl.TranslateScale;
            }
        }

        public CadPoint ScreenCenter
        {
            // Half of the editor's actual size, truncated to whole pixels, then mapped to paper.
            // For example, 801 x 600 gives the screen point (400, 300).
            get { return ScreenToPaper(new Point((int)(mEditorControl.ActualWidth / 2), (int)(mEditorControl.ActualHeight / 2))); }
        }
        public OptionControl OptionControl
        {
            get { return mOptionControl; }
        }

        /// <summary>
        /// Blocks until the repaint request has been issued on the UI thread.
        /// </summary>
        public void InvalidateView(bool full)
        {
            UiThreadAccess(() =>
            {
                InvalidateViewSub(full);
            });
        }

        /// <summary>
        /// Drops the cached background image and sets the flag; no repaint is requested here, so
        /// callers follow with InvalidateView.
        /// </summary>
        public void InvalidateBackground(bool useBackgroundImage)
        {
            mEditorControl.BackgroundImage = null;
            mEditorControl.UseBackgroundImage = useBackgroundImage;
        }
        /// <summary>
        /// The editor is always invalidated, but the preview only when a full update is asked for;
        /// a partial update leaves the preview as it was.
        /// </summary>
        void InvalidateViewSub(bool full)
        {
            mEditorControl.FullScreenUpdate = full;
            mEditorControl.InvalidateVisual();
            mPreviewControl.FullScreenUpdate = full;
            if (mPreviewControl.FullScreenUpdate)
            {
                mPreviewControl.InvalidateVisual();
            }
        }
        public Color GetPixel(CadPoint point)
        {
            return mEditorControl.GetPixel(point);
        }

        /// <summary>
        /// Lazy depth-first search of the visual tree. Each child is yielded before its own
        /// descendants, and a match nested inside another match is yielded as well. A null root
        /// yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(System.Windows.DependencyObject depObj) where T : System.Windows.DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// Repaints every ColorControl anywhere under the main window, which lets swatches pick up
        /// changed colours.
        /// </summary>
        public void InvalidateUI()
        {
            foreach (ColorControl? c in FindVisualChildren<ColorControl>(mMainWindow))
            {
                c.InvalidateVisual();
            }
        }
        public void InitPreview()
        {
            mPreviewControl.InitView();
            mPreviewControl.InvalidateVisual();
        }
        public void SetPreviewMode(DrawingPreviewMode mode)
        {
            mPreviewControl.PreviewMode = mode;
        }
        /// <summary>
        /// Blocking modal dialog callable from any thread. Off the UI thread, Invoke waits until
        /// the dialog closes and its result is copied out. A Control passed as control positions
        /// the dialog next to it.
        /// </summary>
        public bool ShowDialog(System.Windows.Window d, Object? control = null)
        {
            if (IsUiThreadAccess)
            {
                return ShowDialogSub(d, control);
            }
            else
            {
                bool ret = false;
                EventDispatcher.Invoke(() =>
                {
                    ret = ShowDialogSub(d, control);
                });
                return ret;
            }
        }
        /// <summary>
        /// Modeless; off the UI thread it still blocks, but only until Show returns, not until the
        /// window closes.
        /// </summary>
        public void ShowWindow(System.Windows.Window w)
        {
            if (IsUiThreadAccess)
            {
                ShowWindowSub(w);
            }
            else
            {
                EventDispatcher.Invoke(() =>
                {
                    ShowWindowSub(w);
                });
            }
        }

        /// <summary>
        /// Only the 0-to-1 transition locks the screen and shows the progress bar and wait cursor;
        /// nested entries only count. For example, Enter, Enter, Exit leaves Count at 1 and the
        /// screen still locked. The UI changes run synchronously while the lock is held.
        /// </summary>
        public void EnterWaitingState()
        {
            lock (mWaitState)
            {
                DebugLog.Log(this, $"EnterWaitingState {mWaitState.Count}");


                if (mWaitState.Count == 0)
                {
                    LockScreen(true);
                    ShowProgressBar(true);
                    ShowWaitCursor(true);
                }
                mWaitState.Count++;

                DebugLog.Log(this, $"EnterWaitingState Done {mWaitState.Count}");

            }
        }
        /// <summary>
        /// Undoes the effects of EnterWaitingState in reverse order once the count reaches zero.
        /// </summary>
        public void ExitWaitingState()
        {
            lock (mWaitState)
            {
                mWaitState.Count--;
                DebugLog.Log(this, $"ExitWaitingState {mWaitState.Count}");
                if (mWaitState.Count <= 0)
                {
                    // Clamps to zero, so an unmatched Exit cannot leave a negative count that a
                    // later Enter would fail to bring back to 1.
                    mWaitState.Count = 0;
                    ShowWaitCursor(false);
                    ShowProgressBar(false);
                    LockScreen(false);
                }
                DebugLog.Log(this, $"ExitWaiting Done  {mWaitState.Count}");

            }
        }

        /// <summary>
        /// Read without taking the lock, so it is a snapshot that another thread may change at
        /// once.
        /// </summary>
        public bool IsWaitingState
        {
            get
            {
                return mWaitState.Count > 0;
            }
        }

        public void ShowProgressBar(bool show)
        {
            UiThreadAccess(() =>
            {
                mMainWindow.Part_Progress.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            });
        }
        public void ShowWaitCursor(bool wait)
        {
            UiThreadAccess(() =>
            {
                mMainWindow.Cursor = wait ? System.Windows.Input.Cursors.Wait : null;
            });
        }
        public void LockScreen(bool lockScreen)
        {
            UiThreadAccess(() =>
            {
                mMainWindow.Part_WaitingOverlay.Visibility = lockScreen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Runs the action inline on the UI thread, because Invoke from that thread would only run
        /// it anyway. Elsewhere Invoke waits for it, so exceptions and side effects are visible
        /// before this returns.
        /// </summary>
        public void UiThreadAccess(System.Action action)
        {
            if (IsUiThreadAccess)
            {
                action();
                return;
            }
            EventDispatcher.Invoke(() =>
            {
                action();
            });
        }

        public CadRect GetEditorViewClientRect()
        {
            // Visible client area expressed in paper coordinates.
            return mEditorControl.ScreenToPaper(mEditorControl.ClientRectangle);
        }

        /// <summary>
        /// Moves the view so the paper point lands at the client centre. The offset is the target's
        /// screen position minus the centre, truncated to int. For example, a target at screen
        /// (500, 300) and a centre at (400, 300) pass (100, 0).
        /// </summary>
        public void ScrollTo(CadPoint center)
        {
            var uiCenter = WindowHelper.GetCenter(mEditorControl.ClientRectangle);
            var paperCenter = mEditorControl.PaperToScreen(center);

            mEditorControl.ScrollOffset((int)(paperCenter.X - uiCenter.X), (int)(paperCenter.Y - uiCenter.Y));
        }

        /// <summary>
        /// Scale factor that makes the whole paper fit: the smaller of the width and height ratios.
        /// For example, a client of 800 x 600 and paper of 400 x 200 give sx 2 and sy 3, so 2. The
        /// zoom is anchored at the screen position of the paper origin.
        /// </summary>
        public void FitToPaper(CadSize paper)
        {
            var paperTopLeft = mEditorControl.PaperToScreen(new CadPoint(0, 0));

            var sx = mEditorControl.ClientRectangle.Width / paper.Width;
            var sy = mEditorControl.ClientRectangle.Height / paper.Height;

            // A zero or negative ratio, such as from a collapsed editor, would collapse or flip
            // the view, so the zoom is skipped.
            if (CadMath.FloatLE(sx, 0) || CadMath.FloatLE(sy, 0)) return;

            mEditorControl.Zoom((float)Math.Min(sx, sy), paperTopLeft, false);
        }
        /// <summary>
        /// Fits the paper rectangle to the view. A null rectangle is ignored.
        /// </summary>
        public void Zoom(CadRect r)
        {
            if (r.IsNull()) return;

            // Scrolling has to come first, because the corner positions below are read after the
            // scroll and so are measured around the client centre.
            ScrollTo(r.Center());

            var upperLeft = mEditorControl.PaperToScreen(r.TopLeft());
            var lowerRight = mEditorControl.PaperToScreen(r.BottomRight());
            var zoomCenter = new PointF((upperLeft.X + lowerRight.X) / 2, (upperLeft.Y + lowerRight.Y) / 2);

            // Abs allows for a screen Y axis running opposite to paper Y, where the corners come
            // out reversed. For example, a rectangle 200 x 100 pixels on screen in an 800 x 600
            // client gives sx 4 and sy 6, so a factor of 4 keeps all of it visible.
            var sx = Math.Abs(mEditorControl.ClientRectangle.Width / (lowerRight.X - upperLeft.X));
            var sy = Math.Abs(mEditorControl.ClientRectangle.Height / (lowerRight.Y - upperLeft.Y));

            if (CadMath.FloatLE(sx, 0) || CadMath.FloatLE(sy, 0)) return;

            mEditorControl.Zoom((float)Math.Min(sx, sy), zoomCenter, true);
        }

        public void Zoom(float scale, bool relative)
        {
            mEditorControl.Zoom(scale, relative);
        }
        public double ScreenToPaper(double a)
        {
            return mEditorControl.ScreenToPaper(a);
        }
        public CadPoint ScreenToPaper(Point p)
        {
            return mEditorControl.ScreenToPaper((PointF)p);
        }
        /// <summary>
        /// Returns the option control's own list, not a copy.
        /// </summary>
        public List<OptionItem> OptionItems
        {
            get
            {
                return mOptionControl.Values;
            }
        }

        public void ClearOptionPanel()
        {
            mOptionControl.Clear();
        }
        public void AddOptionItem(OptionItem item)
        {
            mOptionControl.AddOptionItem(item);
        }

        public void AddOptionItem(OptionItem item, string title, int width, string toolTip)
        {
            mOptionControl.AddOptionItem(item, title, width, toolTip);
        }
        /// <summary>
        /// オプションパネルのアイテムの有効/無効を切り替える
        /// </summary>
        public void EnableOptionItem(string tag, bool enable)
        {
            mOptionControl.EnableItem(tag, enable);
        }

        public void ShowSnapSettingDialog(DrawController vm)
        {
            // The dialog binds straight to the controller, so its edits apply through bindings and
            // the dialog result is ignored.
            var dlg = new SnapSettingDialog() { DataContext = vm };
            ShowDialog(dlg);
        }
        public void ShowPaperSettingDialog(DocumentViewModel vm)
        {
            var dlg = new PaperSizeSettingDialog();
            dlg.SetPaperSize(vm.PaperSize);
            // The paper size is written back only when the dialog is confirmed; cancelling leaves
            // the view model unchanged.
            if (ShowDialog(dlg))
            {
                vm.PaperSize = dlg.GetPaperSize();
            }
        }

        public void ShowPaperScaleDialog(DocumentViewModel vm)
        {
            // No sheet means no scale to edit, so the call is logged and ignored.
            if (vm.CurrentSheet == null)
            {
                DebugLog.Log(this, "Dialog cannot open. CurrentSheet is null");
                return;
            }
            var dlg = new PaperScaleSettingDialog() { PaperScale = vm.CurrentSheet.PaperScale };
            if (ShowDialog(dlg))
            {
                vm.CurrentSheet.SetPaperScale(dlg.PaperScale);
            }
        }

        public void ShowLayerSettingDialog(DocumentViewModel vm)
        {
            var dlg = new LayerSettingDialog(vm);
            ShowDialog(dlg);
        }
        public void ShowSheetSettingDialog(DocumentViewModel vm)
        {
            var dlg = new SheetSettingDialog(vm);
            ShowDialog(dlg);
        }

        public void ShowSheetListDialog(DrawController vm)
        {
            var dlg = new SheetListDialog(vm);
            ShowDialog(dlg);
        }

        /// <summary>
        /// Opens the style dialog on the style; with OK the edits are written into the style
        /// itself and true is returned.
        /// </summary>
        public bool ShowShapeStyleSettingDialog(PreCad.Shape.Style.ShapeStyle style)
        {
            var dlg = new ShapeStyleSettingDialog();
            dlg.SetShapeStyle(style);
            return ShowDialog(dlg);
        }

        /// <summary>
        /// Edits the text of a text shape in place; other shapes have nothing to edit here and
        /// give false.
        /// </summary>
        public bool ShowShapePropertyDialog(PreCad.Shape.CadShape shape)
        {
            if (shape is not PreCad.Shape.ITextShape textShape)
            {
                return false;
            }
            // A null text is shown as an empty string, so the dialog always gets a value.
            var dlg = new ShapePropertyDialog(textShape.Text ?? "");
            if (!ShowDialog(dlg))
            {
                return false;
            }
            textShape.Text = dlg.Text;
            return true;
        }

        public CopyPasteManager.PasteSpecialItem? ShowPasteSpecialDialog(IReadOnlyList<CopyPasteManager.PasteSpecialItem> items)
        {
            var dlg = new PasteSpecialDialog(items);
            if (ShowDialog(dlg))
            {
                // SelectedIndex indexes the same list the dialog was built from, so the returned
                // item is one of the caller's own objects.
                return items[dlg.SelectedIndex];
            }
            return null;
        }
        /// <summary>
        /// Returns true when the user confirmed a file name, whether or not saveAction succeeds;
        /// exceptions from saveAction propagate to the caller.
        /// </summary>
        public bool FileSaveAs(string path, Action<string, IDocumentWriter> saveAction)
        {
            var writerMgr = DocumentWriterManager.GetInstance();
            string filterString = writerMgr.GetFilterString();

            // Configure save file dialog box
            SaveFileDialog dlg = new SaveFileDialog()
            {
                InitialDirectory = Path.GetDirectoryName(path),
                FileName = Path.GetFileNameWithoutExtension(path),
                FilterIndex = 1,
                Filter = filterString
            };

            // Show save file dialog box
            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);

            // Process save file dialog box results
            if (result == true)
            {
                // FilterIndex is 1-based and lines up with the writer order in the filter string.
                // With three writers, index 2 picks ElementAt(1). An index past the writers, such
                // as a trailing extra filter, passes null and leaves the caller to choose a
                // format.
                if (dlg.FilterIndex <= writerMgr.Writers.Count())
                {
                    saveAction(dlg.FileName, writerMgr.Writers.ElementAt(dlg.FilterIndex - 1));
                }
                else
                {
                    saveAction(dlg.FileName, null);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Same filter-to-reader mapping as FileSaveAs. A cancelled dialog calls nothing, and no
        /// result is returned, so the caller cannot tell cancel from load.
        /// </summary>
        public void FileOpen(string path, Action<string, IDocumentReader?> loadAction)
        {
            var readerMgr = DocumentReaderManager.GetInstance();
            var filterString = readerMgr.GetFilterString();

            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog()
            {
                InitialDirectory = Path.GetDirectoryName(path),
                FileName = "",
                FilterIndex = 1,
                Filter = filterString
            };

            // Show open file dialog box
            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);

            // Process open file dialog box results
            if (result == true)
            {
                // A FilterIndex beyond the registered readers passes a null reader, for example
                // when a catch-all filter is chosen.
                if (dlg.FilterIndex <= readerMgr.Readers.Count())
                {
                    loadAction(dlg.FileName, readerMgr.Readers.ElementAt(dlg.FilterIndex - 1));
                }
                else
                {
                    loadAction(dlg.FileName, null);
                }
            }
        }

        /// <summary>
        /// Builds a context menu with the shared template and opens it over the main window.
        /// Without the template resource it returns silently.
        /// </summary>
        public void OpenContextMenu(IReadOnlyList<ContextMenuItem> menuItems, System.Windows.Input.ICommand iCommand)
        {
            var template = mMainWindow.Resources["MyContextMenuTemplate"] as System.Windows.Controls.ControlTemplate;
            if (template == null) return;

            var menu = new System.Windows.Controls.ContextMenu();
            menu.Template = template;
            menu.Opened += (sender, e) =>
            {
                // The tab control only exists once the template is applied, so it is looked up in
                // Opened. The saved index is restored only if it is still in range.
                var tab = WindowHelper.GetDescendantByType(menu, typeof(System.Windows.Controls.TabControl), "Part_Tab") as System.Windows.Controls.TabControl;
                if (tab != null)
                {
                    if (Properties.Settings.Default.ContextMenuToolTabIndex < tab.Items.Count)
                    {
                        tab.SelectedIndex = Properties.Settings.Default.ContextMenuToolTabIndex;
                    }
                }
            };
            // Remembers the tab the user left selected, so the next menu opens on the same tab.
            menu.Closed += (sender, e) =>
            {
                var tab = WindowHelper.GetDescendantByType(menu, typeof(System.Windows.Controls.TabControl), "Part_Tab") as System.Windows.Controls.TabControl;
                if (tab != null)
                {
                    Properties.Settings.Default.ContextMenuToolTabIndex = tab.SelectedIndex;
                }
            };

            menu.Items.Clear();
            InitContextMenu(menu.Items, menuItems, iCommand);

            menu.PlacementTarget = this.mMainWindow;
            // The main window gets focus before the menu opens.
            this.mMainWindow.Focus();
            menu.IsOpen = true;
        }

        /// <summary>
        /// Turns the item descriptions into WPF menu items, recursing into submenus. Every command
        /// item goes through the single iCommand, with its own Command as the parameter. Types not
        /// handled here are skipped.
        /// </summary>
        void InitContextMenu(System.Windows.Controls.ItemCollection items, IReadOnlyList<ContextMenuItem> menuItems, System.Windows.Input.ICommand iCommand)
        {
            foreach (var menu in menuItems)
            {
                if (menu is ContextCommandMenuItem commandItem)
                {
                    var mi = new System.Windows.Controls.MenuItem
                    {
                        Header = commandItem.Header,
                        Command = iCommand,
                        CommandParameter = commandItem.Command
                    };
                    if (commandItem.ToolTip != null)
                    {
                        mi.ToolTip = commandItem.ToolTip;
                    }

                    if (commandItem.Icon != null)
                    {
                        mi.Icon = BitmapUtility.BitmapToControlsImage(commandItem.Icon);
                    }
                    items.Add(mi);
                }
                else if (menu is ContextCheckableMenuItem checkableItem)
                {
                    var mi = new System.Windows.Controls.MenuItem
                    {
                        Header = checkableItem.Header,
                        Command = iCommand,
                        CommandParameter = checkableItem.Command,
                        IsCheckable = true,
                    };
                    // The check state is read once, when the menu is built, and is not refreshed
                    // while the menu stays open.
                    mi.IsChecked = checkableItem.CheckFunc();
                    if (checkableItem.ToolTip != null)
                    {
                        mi.ToolTip = checkableItem.ToolTip;
                    }
                    items.Add(mi);
                }
                else if (menu is ContextSubMenuItem subMenu)
                {
                    var mi = new System.Windows.Controls.MenuItem
                    {
                        Header = subMenu.Header,
                    };
                    if (subMenu.ToolTip != null)
                    {
                        mi.ToolTip = subMenu.ToolTip;

                    }
                    if (subMenu.Icon != null)
                    {
                        mi.Icon = BitmapUtility.BitmapToControlsImage(subMenu.Icon);
                    }
                    items.Add(mi);

                    // Children are added after the submenu item is already in the collection, so
                    // nesting follows the order of the description tree.
                    InitContextMenu(mi.Items, subMenu.MenuItemList, iCommand);
                }
                else if (menu is ContextMenuSeparator)
                {
                    items.Add(new System.Windows.Controls.Separator());
                }
            }
        }
        public void ShowErrorMessage(Exception e)
        {
            // The message is the short text, and the exception's full ToString, including the
            // stack trace, is the detail.
            ShowErrorMessage(e.Message, e.ToString());
        }
        public void ShowErrorMessage(string message, string detail)
        {
            var dlg = new ErrorDialog(message, detail);
            // The application's main window is a Control, so ShowDialogSub places the dialog with
            // PlaceWindow against it instead of centring it.
            ShowDialog(dlg, System.Windows.Application.Current.MainWindow);

        }
        public void ShowWarningMessage(string message)
        {
            // Shown without an owner window, unlike the error helpers that pass the main window.
            System.Windows.MessageBox.Show(message, Properties.Resources.Warning);
        }

        /// <summary>
        /// Main Windowを親に持つMessageBox.Show()
        /// </summary>
        public static System.Windows.MessageBoxResult ShowErrorMessage(string message, System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.OK)
        {
            return System.Windows.MessageBox.Show(
                System.Windows.Application.Current.MainWindow, message, "Error", messageBoxButton);
        }
        public static System.Windows.MessageBoxResult ShowMessageBox(string message, string caption, System.Windows.MessageBoxButton messageBoxButton)
        {
            // Owned by the application's main window; unlike the instance helpers, it does not
            // switch to the UI thread.
            return System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, messageBoxButton);
        }

        /// <summary>
        /// Must run on the UI thread. The owner is always the main window. The dialog is placed
        /// next to a given Control, or otherwise centred on the owner. A null ShowDialog result
        /// counts as cancelled.
        /// </summary>
        bool ShowDialogSub(System.Windows.Window d, Object? control = null)
        {
            d.Owner = mMainWindow;
            d.ShowInTaskbar = false;

            if (control is System.Windows.Controls.Control ctrl)
            {
                WindowHelper.PlaceWindow(d, ctrl);
            }
            else
            {
                d.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                d.ShowInTaskbar = false;
            }
            return d.ShowDialog() ?? false;
        }
        /// <summary>
        /// Modeless counterpart of ShowDialogSub, always centred on the main window.
        /// </summary>
        void ShowWindowSub(System.Windows.Window w)
        {
            w.Owner = mMainWindow;
            w.ShowInTaskbar = false;
            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            w.Show();
        }

        /// <summary>
        /// Tabs of the document panel that SelectDocumentControl can bring forward.
        /// </summary>
        public enum DocumentControlTab
        {
            None = 0,
            Layer,
            Sheet,
            Page,
            Parts,
        }
        /// <summary>
        /// Selects the matching tab item. None, or any value not listed, leaves the current tab
        /// unchanged.
        /// </summary>
        public void SelectDocumentControl(DocumentControlTab tab)
        {
            switch (tab)
            {
                case DocumentControlTab.Layer:
                    mMainWindow.Part_TabLayer.IsSelected = true;
                    break;
                case DocumentControlTab.Sheet:
                    mMainWindow.Part_TabSheet.IsSelected = true;
                    break;
                case DocumentControlTab.Page:
                    mMainWindow.Part_TabPage.IsSelected = true;
                    break;
                case DocumentControlTab.Parts:
                    mMainWindow.Part_TabParts.IsSelected = true;
                    break;
                default:
                    break;
            }
        }
    }
}
