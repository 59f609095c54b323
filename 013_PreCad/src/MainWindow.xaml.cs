/*
 * Builds and runs the application's main WPF window: it restores saved window, grid and toolbar
 * layout, creates the DrawController as DataContext with a UIManager over the editor, option and
 * preview parts, and starts plugins. Loading is split in two: the constructor handles settings and
 * layout, while the Loaded handler builds the tool menus and shortcuts, loads tool data, starts a
 * 600 ms refresh timer and opens a file or a new document. Menu commands and routed commands all
 * funnel into the controller, either through SimpleCommand with a tool-select parameter or through
 * OnCommand. On closing, the document is checked first and every settings store is saved before
 * the window may close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Properties;
using PreCad.Tool;
using PreCad.UI;
using PreCad.UI.Dialog;
using PreCad.UI.DocumentControl;
using PreCad.UI.Shotcut;
using PreCad.UI.ToolControl;
using PreCad.UI.UIControl;
using PreCad.Utility;
using PreCad.ViewModel;

namespace PreCad
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor after RecoverWindowBounds, so handlers that run earlier must
        /// not depend on it; event lambdas read it only when they fire.
        /// </summary>
        private readonly DrawController mDrawController;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            // The constructor's order matters: settings migration first, then InitializeComponent
            // so named parts like MainGrid exist, then layout restore, then controller and
            // plugins.
            DebugLog.Log(this, "Start");
            // アップグレードを有効化
            if (!Settings.Default.IsUpgrade)
            {
                // While IsUpgrade is false, Settings.Upgrade pulls values in from an earlier
                // settings store, and saving the flag as true makes this run only once for that
                // store.
                Settings.Default.Upgrade();
                Settings.Default.IsUpgrade = true;
                Settings.Default.Save();
                DebugLog.Log(this, "Upgraded");
            }


            // Must run before RecoverWindowBounds and the UIManager, which use the named parts it
            // creates.
            InitializeComponent();

            RecentFileList.UseXmlPersister(SystemUtility.GetSettingRootFolder() + "\\RecentFiles.xml");
            // The lambda reads mDrawController at click time, which is after the constructor has
            // assigned it.
            RecentFileList.MenuClick += (s, e)=> mDrawController.DocumentViewModel.OnFileOpen(e.Filepath);

            // Lets tooltips appear on disabled elements of every FrameworkElement type, so
            // disabled buttons can still show why they exist.
            System.Windows.Controls.ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(true));

            RecoverWindowBounds();

            // MVVM の ViewModel クラスを，この View クラスの DataContext に登録します
            this.mDrawController = new DrawController();
            // The controller is the binding source for the whole XAML tree, including the
            // SimpleCommand used by the generated menus.
            DataContext = this.mDrawController;

            // UIManagerを作成
            var uiManager = new UIManager(this, Part_ShapeEditor, Part_OptionControl, Part_DrawingPreview);
            mDrawController.SetUIManager(uiManager);

            // The plugin manager receives the controller before the window is loaded.
            PluginManager.Initialize(mDrawController);

            // Added after RecoverWindowBounds, which may already have attached its own Loaded
            // handler for maximizing; handlers on one element run in the order they were added.
            Loaded += MainWindow_Loaded;

            // A class handler catches Click for every Button in the application, not only those in
            // this window.
            EventManager.RegisterClassHandler(
            typeof(System.Windows.Controls.Button),
            System.Windows.Controls.Button.ClickEvent,
            new RoutedEventHandler(GenericButtonClickHandler)
            );
        }


        /// <summary>
        /// ツールメニューの作成
        /// </summary>
        public void SetupToolMenu(System.Windows.Controls.MenuItem toolMenu)
        {
            // Items are appended, so the menu's items declared in XAML stay ahead of the generated
            // ones.
            System.Windows.Controls.ItemCollection items = toolMenu.Items;

            // The select tool gets its own top entry; it is chosen by SelectToolName, not by
            // category.
            var menuSelectTool = new System.Windows.Controls.MenuItem();
            menuSelectTool.Header = PreCad.Properties.Resources.Menu_Edit_SelectTool;
            menuSelectTool.Command = mDrawController.SimpleCommand;
            // The parameter is the string that SimpleCommand executes to switch tools.
            menuSelectTool.CommandParameter = DrawTool.GetToolSelectCommand(DrawController.SelectToolName);
            menuSelectTool.Icon = BitmapUtility.BitmapToControlsImage(PreCad.Properties.Resources.DirectSelection_16x);
            items.Add(menuSelectTool);

            
            // Walks every ToolCategory value in declaration order, giving one submenu per
            // remaining category.
            foreach (ToolCategory cat in Enum.GetValues(typeof(ToolCategory)))
            {
                // The NONE category is never shown as a menu. Categories with no menu name are
                // skipped as well.
                if (cat == ToolCategory.NONE)
                {
                    continue;
                }

                string header = ToolManager.GetToolCategoryMenuName(cat);
                if (string.IsNullOrEmpty(header))
                {
                    continue;
                }

                var items2 = new Collection<object>();
                var menu = new System.Windows.Controls.MenuItem { Header = header };

                // Fills the submenu's item collection for this category from the controller.
                ToolTabControl.SetupToolMenuItems(mDrawController, items2, cat);

                menu.ItemsSource = items2;
                toolMenu.Items.Add(menu);
            }
        }


        /// <summary>
        /// ツールメニューの作成
        /// </summary>
        public void SetupRecentToolsMenu(System.Windows.Controls.MenuItem recentMenu)
        {
            // Each call rebuilds the whole submenu from the current RecentToolList; nothing is
            // updated in place.
            var list = ToolManager.GetInstance().RecentToolList;
            var items = new Collection<object>();

            foreach (var itm in list)
            {
                var menu = new System.Windows.Controls.MenuItem { Header = itm.DisplayName };
                menu.Icon = BitmapUtility.BitmapToControlsImage(itm.Icon);
                menu.Command = mDrawController.SimpleCommand;
                menu.CommandParameter = DrawTool.GetToolSelectCommand(itm.Tool.ToolID);
                // A tooltip is set only for a non-empty text, so tools without one show no empty
                // popup.
                if (!string.IsNullOrEmpty(itm.ToolTip))
                {
                    menu.ToolTip = itm.ToolTip;
                }
                items.Add(menu);
            }

            recentMenu.ItemsSource = items;
        }

        /// <summary>
        /// ツールメニューの作成
        /// </summary>
        public void SetupFavoriteToolsMenu(System.Windows.Controls.MenuItem recentMenu)
        {
            // Built once from FavoriteToolList when the window loads; unlike the recent tools,
            // nothing here rebuilds it later.
            var list = ToolManager.GetInstance().FavoriteToolList;
            var items = new Collection<object>();

            foreach (var itm in list)
            {
                var menu = new System.Windows.Controls.MenuItem { Header = itm.DisplayName };
                menu.Icon = BitmapUtility.BitmapToControlsImage(itm.Icon);
                menu.Command = mDrawController.SimpleCommand;
                menu.CommandParameter = DrawTool.GetToolSelectCommand(itm.Tool.ToolID);
                if (!string.IsNullOrEmpty(itm.ToolTip))
                {
                    menu.ToolTip = itm.ToolTip;
                }
                items.Add(menu);
            }
            recentMenu.ItemsSource = items;
        }


        /// <summary>
        /// buttonクリック時にデフォルトボタンにfocusをあてる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GenericButtonClickHandler(object sender, RoutedEventArgs e)
        {
            // Non-button senders are ignored.
            var button = sender as System.Windows.Controls.Button;
            if (button == null)
            {
                return;
            }

            // Only a button marked IsDefault takes focus on click; other buttons are left as they
            // are.
            if (button.IsDefault)
            {
                button.Focus();
            }
        }

        //ウィンドウが初めて表示される時
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DebugLog.Log(this, "Loaded");
            // Menus and shortcuts are built before ToolManager.Load runs below.
            SetupToolMenu(Part_ToolMenu);
            InitShortcut();

            // ツールメニューから選択を除外したため、デフォルトを設定
            mDrawController.CurrentTool = ToolManager.GetInstance().GetTool(0);
            
            // A failure in any of the three loads skips the remaining loads in the block but is
            // reported, and startup continues.
            try
            {
                // ツールの読み込み
                ToolManager.GetInstance().Load();
                DrawTool.LoadAttribute();
                CalculatorDialog.Load();
            }
            catch (Exception ex)
            {
                mDrawController.UIManager.ShowErrorMessage(ex);
            }

            // Both lists are read after ToolManager.Load so they reflect the loaded data.
            SetupRecentToolsMenu(Part_RecentToolMenu);
            SetupFavoriteToolsMenu(Part_FavoriteToolMenu);
            // Every tool change reorders the recent tools, so their menu is rebuilt each time.
            ToolManager.GetInstance().RecentToolList.CollectionChanged += (s, a) => SetupRecentToolsMenu(Part_RecentToolMenu);

            // Polls on the UI thread every 600 ms to refresh command states and let the controller
            // do periodic work.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 600);
            
            timer.Tick += (a, f) =>
            {
                // Stopping first and restarting at the end means the next tick comes 600 ms after
                // this one's work finishes, however long that work took.
                timer.Stop();

                // Nothing is refreshed until the document reports ready.
                if (mDrawController.DocumentViewModel.IsDocumentReady)
                {
                    CommandManager.InvalidateRequerySuggested();
                    mDrawController.PeriodicUpdate();
                }
                timer.Start();
            };
            timer.Start();

            // 起動時引数の解析
            var args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so exactly two entries means one argument, e.g.
            // "PreCad.exe drawing.pcd" opens drawing.pcd; no argument or several start a new
            // document.
            if (args.Length == 2)
            {
                mDrawController.DocumentViewModel.OnFileOpen(args[1]);
            }
            else
            {
                mDrawController.DocumentViewModel.OnFileNew();
            }

            // Runs after the document is opened or created.
            mDrawController.InvalidateProperty();
        }


        //閉じるボタンを押したとき
        void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Cancel starts true, so an early return or an exception anywhere below keeps the
                // window open.
                e.Cancel = true;

                // ドキュメント確認
                if (!mDrawController.DocumentViewModel.OnApplicationClosing())
                {
                    return;
                }

                mDrawController.OnClose();
                
                //ツールの保存
                ToolManager.GetInstance().Save();
                // Window and toolbar layout are written into Settings before Settings.Default.Save
                // persists them.
                SaveWindowBounds();

                Settings.Default.Save();
                ColorSelectDialog.Save();
                ShortcutManager.GetInstance().Save();
                CalculatorDialog.Save();
                // Reached only after every save succeeded; only then may the window close.
                e.Cancel = false;
            }
            catch (Exception ex)
            {
                mDrawController.UIManager.ShowErrorMessage(ex);
            }
        }


        /// <summary>
        /// ウィンドウの位置・サイズを保存します
        /// </summary>
        void SaveWindowBounds()
        {
            var settings = Settings.Default;

            // ウィンドウの位置を取得し，設定ファイルに保存しておきます
            settings.WindowMaximized = this.WindowState == WindowState.Maximized;
            // The window is switched to Normal before reading, so the stored Left, Top, Width and
            // Height are those of the normal state; the maximized flag is kept separately.
            WindowState = WindowState.Normal;
            settings.WindowLeft = Left;
            settings.WindowTop = Top;
            settings.WindowWidth = Width;
            settings.WindowHeight = Height;

            // グリッドの列幅を取得し，設定ファイルに保存しておきます
            var mainGridWidth1 = this.MainGrid.ColumnDefinitions[0].ActualWidth;
            var mainGridWidth2 = this.MainGrid.ColumnDefinitions[1].ActualWidth;
            settings.MainGridWidth1 = mainGridWidth1;
            settings.MainGridWidth2 = mainGridWidth2;

            // ツールバーの位置を保存
            var toolBarsettings = new System.Text.StringBuilder();

            // 一行目の最大位置を求める
            Dictionary<int, int> maxBandPos = new Dictionary<int, int>();
            // Finds the highest BandIndex in each band; GetValueOrDefault with -1 lets the first
            // toolbar of a band always win.
            foreach (System.Windows.Controls.ToolBar toolbar in this.Part_MainTooBarTray.ToolBars)
            {
                if (maxBandPos.GetValueOrDefault(toolbar.Band, -1) < toolbar.BandIndex)
                {
                    maxBandPos[toolbar.Band] = toolbar.BandIndex;
                }
            }

            // ツールバーの保存
            foreach (System.Windows.Controls.ToolBar toolbar in this.Part_MainTooBarTray.ToolBars)
            {
                // 名前,Band,bandIndex,Width
                toolBarsettings.Append(toolbar.Name);
                toolBarsettings.Append(',');
                toolBarsettings.Append(toolbar.Band);
                toolBarsettings.Append(',');
                toolBarsettings.Append(toolbar.BandIndex);

                // The last toolbar of each band stores -1 for width, so on restore its width is
                // left unset and it takes the rest of the band. Three toolbars in band 0 at
                // indices 0, 1, 2 give "...,0,2,-1" for the third.
                if (maxBandPos[toolbar.Band] == toolbar.BandIndex)
                {
                    toolBarsettings.Append(',');
                    toolBarsettings.Append(-1);
                }
                else
                {
                    toolBarsettings.Append(',');
                    toolBarsettings.Append(toolbar.ActualWidth);
                }
                toolBarsettings.AppendLine();
            }
            settings.ToolBars = toolBarsettings.ToString();
        }


        /// <summary>
        /// ウィンドウの位置・サイズを設定値から復元します
        /// </summary>
        void RecoverWindowBounds()
        {
            DebugLog.Log(this, "RecoverWindowBounds");
            var settings = Settings.Default;
            var mainGridWidth1 = settings.MainGridWidth1;
            var mainGridWidth2 = settings.MainGridWidth2;

            // グリッドの列幅を復元します
            this.MainGrid.ColumnDefinitions[0].Width = new GridLength(mainGridWidth1, GridUnitType.Star);
            this.MainGrid.ColumnDefinitions[1].Width = new GridLength(mainGridWidth2, GridUnitType.Star);


            // ウィンドウの位置・サイズを復元します
            if (settings.WindowLeft >= 0
                && settings.WindowLeft + settings.WindowWidth < SystemParameters.VirtualScreenWidth)
            {
                Left = settings.WindowLeft;
            }

            if (settings.WindowTop >= 0 && settings.WindowTop + settings.WindowHeight < SystemParameters.VirtualScreenHeight)
            {
                Top = settings.WindowTop;
            }

            // A saved size is used only if it is positive and no larger than the work area;
            // otherwise the XAML default stays.
            if (settings.WindowWidth > 0)
            {
                if (settings.WindowWidth <= SystemParameters.WorkArea.Width)
                {
                    Width = settings.WindowWidth;
                }
            }

            if (settings.WindowHeight > 0)
            {
                if (settings.WindowHeight <= SystemParameters.WorkArea.Height)
                {
                    Height = settings.WindowHeight;
                }
            }

            // 最大化
            if (settings.WindowMaximized)
            {
                // Maximizing is put off until Loaded, after the normal bounds above have been
                // applied.
                Loaded += (o, e) =>
                {
                    WindowState = WindowState.Maximized;
                };
            }

            // A reset requested by ResetToolBar_Click takes effect here on the next start: the
            // saved layout is skipped and the XAML layout is kept.
            if (!Settings.Default.ResetToolBar)
            {
                using var tbSetting = new StringReader(settings.ToolBars);
                var line = tbSetting.ReadLine();
                while (line != null)
                {
                    var ss = line.Split(",");
                    // Lines with fewer than three fields, or naming a toolbar that no longer
                    // exists, are ignored.
                    if (ss.Length >= 3)
                    {
                        var tb = this.Part_MainTooBarTray.ToolBars.FirstOrDefault(x => x.Name == ss[0]);
                        if (tb != null)
                        {
                            // An unparsable or negative band or index leaves that toolbar property
                            // as it is.
                            if (!int.TryParse(ss[1], out var band))
                            {
                                band = -1;
                            }

                            if (band >= 0)
                            {
                                tb.Band = band;
                            }

                            if (!int.TryParse(ss[2], out band))
                            {
                                band = -1;
                            }

                            if (band >= 0)
                            {
                                tb.BandIndex = band;
                            }

                            double w;
                            // A missing, unparsable or non-positive width (such as the -1 saved
                            // for the last toolbar of a band) leaves the width as it is.
                            if (ss.Length < 4 || !double.TryParse(ss[3], out w))
                            {
                                w = -1;
                            }

                            if (w > 0)
                            {
                                DebugLog.Log(this, $"ToolBar:{tb.Name}({w}, {tb.Width}, {tb.MinWidth})");
                                // The saved width never goes below the toolbar's MinWidth.
                                tb.Width = Math.Max(w, tb.MinWidth);
                            }
                        }
                    }

                    line = tbSetting.ReadLine();
                }
            }

            // The reset flag is cleared at once, so a reset applies to one start only unless it is
            // requested again.
            Settings.Default.ResetToolBar = false;
        }


        /// <summary>
        /// コマンド実行時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.mDrawController != null)
            {
                // A null parameter becomes an empty string, so OnCommand always gets a string.
                string s = e.Parameter?.ToString() ?? "";
                // The second argument false runs the command; CommandBinding_CanExecute below
                // passes true to the same method to ask only whether it can run.
                this.mDrawController.OnCommand(s, false);
            }
        }


        /// <summary>
        /// コマンド実行可否判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.mDrawController != null)
            {
                string s = e.Parameter?.ToString() ?? "";
                // While the controller is missing, CanExecute keeps its default of false.
                e.CanExecute = this.mDrawController.OnCommand(s, true);
            }
        }


        /// <summary>
        /// Windowにドロップした時の処理
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            DebugLog.Log(this, "Window_Drop");
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                // Only the first dropped file is opened; any others are ignored.
                if (e.Data.GetData(DataFormats.FileDrop) is string[] fileList)
                {
                    mDrawController.DocumentViewModel.OnFileOpen(fileList[0]);
                }
            }
        }


        /// <summary>
        /// Windowにドラッグした時の処理
        /// </summary>
        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            DebugLog.Log(this, "Window_PreviewDragOver");
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                // Effects is None unless the document reader manager accepts the first file, so
                // the cursor shows that unsupported files cannot be dropped.
                e.Effects = DragDropEffects.None;
                if (e.Data.GetData(DataFormats.FileDrop) is string[] fileList && DocumentReaderManager.GetInstance().IsAcceptable(fileList[0]))
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// 編集領域にドラッグした時の処理
        /// </summary>
        private void Part_ShapeEditor_PreviewDragOver(object sender, DragEventArgs e)
        {
            DebugLog.Log(this, "Part_ShapeEditor_PreviewDragOver");
            // Handles only data in the "PreCad.CadParts" format; file drops are left to the window
            // handlers.
            if (e.Data.GetDataPresent("PreCad.CadParts", false))
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;

                var mousePoint = e.GetPosition(Part_ShapeEditor);
                // The position is truncated to whole pixels, e.g. (12.7, 40.2) becomes (12, 40),
                // and passed on as a mouse move so the editor follows the pointer during the drag.
                var point = new System.Drawing.Point((int)mousePoint.X, (int)mousePoint.Y);
                mDrawController.OnMouseMove(point);
            }
        }

        /// <summary>
        /// 編集領域にドロップした時の処理
        /// </summary>
        private void Part_ShapeEditor_Drop(object sender, DragEventArgs e)
        {
            DebugLog.Log(this, "Part_ShapeEditor_Drop");
            if (e.Data.GetDataPresent("PreCad.CadParts", false))
            {
                // The drop itself is only marked handled, which stops the bubbling Drop event from
                // reaching handlers that skip handled events.
                e.Handled = true;
            }
        }


        /// <summary>
        /// マニュアルを開く
        /// </summary>
        private void HelpManual_Click(object sender, RoutedEventArgs e)
        {
            SystemUtility.OpenURL(PreCad.Properties.Resources.Help_Url);
        }

        /// <summary>
        /// バージョン情報を表示する
        /// </summary>
        private void HelpAbout_Click(object sender, RoutedEventArgs e)
        {
            var fi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            var dlg = new AboutBox()
            {
                Version = $"{fi.ProductMajorPart}.{fi.ProductMinorPart}.{fi.ProductBuildPart}.{fi.ProductPrivatePart}",
            };

            mDrawController.UIManager.ShowDialog(dlg);
        }

        /// <summary>
        /// 問い合わせメールを作成する
        /// </summary>
        private void HelpContact_Click(object sender, RoutedEventArgs e)
        {
            // The subject joins the resource text, the application version and the OS description
            // in parentheses.
            var subject = $"{PreCad.Properties.Resources.MailSubject} {SystemUtility.GetAppVersion()}({RuntimeInformation.OSDescription})";
            var uri = $"mailto:contact@mail.example?subject=" + subject;
            // UseShellExecute is set so the mailto URI is passed to the shell's handler rather
            // than started as an executable.
            var psi = new ProcessStartInfo
            {
                FileName = uri,
                UseShellExecute = true,
            };
            Process.Start(psi);
        }

        /// <summary>
        /// プラグイン情報を表示する
        /// </summary>
        private void HelpPlugin_Click(object sender, RoutedEventArgs e)
        {
            // The plugin dialog binds directly to the plugin manager instance.
            var pm =PluginManager.GetInstance();
            var dlg = new PluginInfoDialog()
            {
                DataContext = pm,
            };

            mDrawController.UIManager.ShowDialog(dlg);
        }

        private void HelpCheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is shown through the UIManager, like the other help dialogs.
            var dlg = new CheckUpdateDialog();
            mDrawController.UIManager.ShowDialog(dlg);
        }

        private void ResetToolBar_Click(object sender, RoutedEventArgs e)
        {
            // Answering No clears a reset requested earlier in this session; the choice is read
            // only by RecoverWindowBounds at the next start.
            var mret = MessageBox.Show(PreCad.Properties.Resources.Message_ResetToolbar,
            PreCad.Properties.Resources.Confirmation,
            MessageBoxButton.YesNo);
            PreCad.Properties.Settings.Default.ResetToolBar = mret == MessageBoxResult.Yes;
        }

        private void ViewPreview_Click(object sender, RoutedEventArgs e)
        {
            // The preview row gets a star height of 4, so its share is set relative to the star
            // heights of the other rows.
            this.Part_PreviewGridRow.Height = new GridLength(4, GridUnitType.Star);
        }

        private void Part_Tab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Tabs 0, 1 and 2 map to the Layer, Sheet and Page previews; any other index, such as
            // -1 when nothing is selected, changes nothing.
            switch (this.Part_Tab.SelectedIndex)
            {
                case 0:
                    this.mDrawController.UIManager?.SetPreviewMode(DrawingPreviewMode.Layer);
                    break;

                case 1:
                    this.mDrawController.UIManager?.SetPreviewMode(DrawingPreviewMode.Sheet);
                    break;

                case 2:
                    this.mDrawController.UIManager?.SetPreviewMode(DrawingPreviewMode.Page);
                    break;
            }
        }

        private void FileExit_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through Window_Closing, so the document check and saves still run.
            this.Close();
        }

        /// <summary>
        /// ショートカットの初期化
        /// </summary>
        void InitShortcut()
        {
            try
            {
                var sm = ShortcutManager.GetInstance();

                // メニュー
                sm.InitShortcutFromMainMenu(Part_TopMenu, InputBindings, new[] { "Part_FavoriteToolMenu", "Part_RecentToolMenu" });

                // Every tool gets a shortcut entry that runs its selection through SimpleCommand.
                foreach (var itm in ToolManager.GetInstance().ToolList)
                {
                    sm.InitShortcutFromTool(itm.Tool, itm.DisplayName, mDrawController.SimpleCommand);
                }

                // Load runs last, after every menu and tool entry has been registered.
                sm.Load();
            }
            catch (Exception e)
            {
                mDrawController.UIManager.ShowErrorMessage(e);
            }
        }

        /// <summary>
        /// Closes the context menu that contains the clicked button by walking up the visual tree;
        /// a sender that is not a Visual, or one with no ContextMenu above it, is ignored.
        /// </summary>
        private void ContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Visual visual)
            {
                var contextMenu = WindowHelper.FindAnchestor<System.Windows.Controls.ContextMenu>(visual);
                if (contextMenu != null)
                {
                    contextMenu.IsOpen = false;
                }
            }
        }
    }
}
