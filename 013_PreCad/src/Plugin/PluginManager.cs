/*
 * Loads plugin DLLs at startup and hooks each plugin into the part of the application it extends.
 * Initialize scans the subfolders of the Plugins folder and records a PluginDllInfo for each DLL
 * that exports a plugin-info class and at least one plugin class. It then creates each plugin, and
 * InitPlugin wraps it in a host adapter registered with the tool, document reader, document
 * writer, parts import or copy/paste manager. Load errors are collected rather than thrown and
 * shown together in one message. Module settings are cached in a static map keyed by product name.
 */
using Microsoft.Win32;
using PreCad.Document;
using PreCad.Setting;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Utility;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using PreCad.UI;
using System.Windows;
using PreCad.CopyPaste;

namespace PreCad.Plugin
{
    /// <summary>
    /// プラグイン情報
    /// </summary>
    internal class PluginDllInfo
    {
        /// <summary>
        /// Full path of the DLL file the plugins were loaded from; the settings folder name is
        /// derived from it.
        /// </summary>
        public string Path { get; }
        public IPreCadPluginInfo PluginInfo { get; }

        #region パーツ情報
        /// <summary>
        /// Product name and version from the DLL's file version resource; either can be null when
        /// the resource lacks them.
        /// </summary>
        public string Name { get; }
        public string Version { get; }
        #endregion

        /// <summary>
        /// Every plugin instance created from this DLL, kept whether or not its registration
        /// succeeded.
        /// </summary>
        public List<IPlugin> Plugins { get; } = new();

        public PluginDllInfo(string name, string version, string path, IPreCadPluginInfo info)
        {
            Name = name;
            Version = version;
            Path = path;
            PluginInfo = info;
        }
    }

    /// <summary>
    /// プラグイン用Helperクラス
    /// </summary>
    public static class PluginHelper
    {
        public static void AddNewShape(this IList<ModifyCommand> list, CadShape newShape)
        {
            // Lets plugins queue a new shape without building NewShapeCommand themselves; its
            // second argument is passed as null.
            list.Add(new NewShapeCommand(newShape, null));
        }
    }

    /// <summary>
    /// プラグインマネージャークラス
    /// </summary>
    internal class PluginManager
    {
        public List<PluginDllInfo> PluginDllInfoList { get; } = new();

        private PluginManager()
        {
            // PluginPath が無ければ作る
            if (!Directory.Exists(PluginPath))
            {
                // Directory.GetDirectories throws for a missing folder, so the folder is created
                // here before LoadPlugins scans it.
                Directory.CreateDirectory(PluginPath);
            }
        }

        public static PluginManager GetInstance()
        {
            if (pluginManager == null)
            {
                pluginManager = new PluginManager();
            }
            return pluginManager;
        }

        private void LoadPlugins(DrawController dc)
        {
            List<string> errMessageList = new();
            LoadPlugins(dc, errMessageList);
            if (errMessageList.Count > 0)
            {
                // All collected errors go into one message box, one per line, so a bad plugin
                // doesn't stop the rest from loading.
                StringBuilder sb = new StringBuilder();
                foreach (String s in errMessageList)
                {
                    sb.AppendLine(s);
                }
                UIManager.ShowErrorMessage("Plugin error\n " + sb.ToString());
            }
        }

        /// <summary>
        /// プラグインのパスを取得する
        /// </summary>
        string PluginPath => SystemUtility.GetAppFolder() + "\\Plugins";

        static PluginManager pluginManager = null;

        /// <summary>
        /// プラグイン設定のフォルダーパスを取得する。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string GetPluginSettingFolderName(PluginDllInfo info)
        {
            // The settings folder comes from the DLL file name: Plugins\Foo\Foo.dll maps to the
            // Plugin\Foo setting folder.
            var path = Path.GetFileNameWithoutExtension(info.Path);
            return SystemUtility.GetSettingFolder("Plugin\\" + path);
        }

        /// <summary>
        /// プラグインを読み込む、初期化する
        /// </summary>
        public static void Initialize(DrawController dc)
        {
            GetInstance().LoadPlugins(dc);
        }

        /// <summary>
        /// プラグイン共有設定を取得する。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static ModuleSetting GetModuleSetting(PluginDllInfo info)
        {
            // The cache is keyed by product name (or by DLL path when there is none), so every
            // DLL reporting the same ProductName shares one ModuleSetting instance.
            var key = info.Name ?? info.Path;
            // The first request for a key reads the setting from that DLL's folder. Later requests
            // with the same key get the cached instance even when another DLL asks, so the folder
            // used is the first requester's.
            if (_moduleSettingMap.ContainsKey(key))
            {
                return _moduleSettingMap[key];
            }
            else
            {
                var setting = new ModuleSetting();
                _moduleSettingMap[key] = setting;
                var folderName = GetPluginSettingFolderName(info);
                setting.Read(folderName);
                return setting;
            }
        }

        /// <summary>
        /// プラグイン共有設定がなければ false。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool HasModuleSetting(PluginDllInfo info)
        {
            // True only once GetModuleSetting has run for this key; settings on disk are not
            // checked.
            return _moduleSettingMap.ContainsKey(info.Name ?? info.Path);
        }

        // Plugin フォルダからプラグイン読み込んで初期化
        private void LoadPlugins(DrawController dc, List<string> errMessageList)
        {
            // Only DLLs directly inside each immediate subfolder are tried; DLLs in the Plugins
            // folder itself or nested deeper are not.
            foreach (var dir in Directory.GetDirectories(PluginPath))
            {
                foreach (string file in Directory.GetFiles(dir, "*.dll", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        var assembly = Assembly.LoadFrom(file);
                        // Types are matched by interface full name; when several classes implement
                        // the info interface, Array.Find keeps the first.
                        var types = assembly.GetExportedTypes();
                        // 「パラグインの説明クラス」を取り出す
                        var info = Array.Find(types, t => t.IsClass && t.IsPublic && !t.IsAbstract &&
                            t.GetInterface(typeof(IPreCadPluginInfo).FullName) != null);

                        // プラグインの実装クラスを集める
                        var plugins = Array.FindAll(types, t => t.IsClass && t.IsPublic && !t.IsAbstract &&
                            t.GetInterface(typeof(IPlugin).FullName) != null);

                        // DLLs lacking an info class or any plugin class are skipped without an
                        // error message.
                        if (info == null || plugins.Length == 0)
                        {
                            continue;
                        }

                        // プラグイン情報の取得。便利そうなので、DLL のバイナリバージョン情報を使うようにしておく。
                        var pluginInstance = (IPreCadPluginInfo)assembly.CreateInstance(info.FullName);
                        var dllVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                        var pluginInfo = new PluginDllInfo(dllVersion.ProductName, dllVersion.ProductVersion, file, pluginInstance);
                        // The DLL entry is listed before its plugins are created, so it stays
                        // listed even if every plugin fails.
                        PluginDllInfoList.Add(pluginInfo);

                        foreach (var p in plugins)
                        {
                            try
                            {
                                var o = (IPlugin)assembly.CreateInstance(p.FullName);
                                pluginInfo.Plugins.Add(o);
                                InitPlugin(dc, o, pluginInfo, errMessageList);
                            }
                            catch (Exception e)
                            {
                                // A failing plugin class is reported as file: type: message, and
                                // the DLL's other plugins still load.
                                var message = file + ": " + p.FullName + ": " + e.Message;
                                errMessageList.Add(message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures outside the per-plugin loop, such as a DLL that can't be
                        // loaded, are reported as file: message, and the scan moves on.
                        var message = file + ": " + e.Message;
                        errMessageList.Add(message);
                    }
                }
            }
        }

        private void InitPlugin(DrawController dc, IPlugin p, PluginDllInfo pluginDllInfo, List<string>errMessageList)
        {
            try
            {
                // Cases are tried in order: tool, import, export, parts import, paste, then copy.
                // A class implementing several plugin interfaces is registered only under the
                // first match, and a plugin matching none is kept but not registered.
                switch (p)
                {
                    case IToolPlugin ptp:
                        {
                            var pt = new PluginTool(ptp, pluginDllInfo);
                            ToolManager tm = ToolManager.GetInstance();
                            // The plugin is initialised with its host before AddTool reads its
                            // display name, icon and tooltip.
                            ptp.Initialize(pt);
                            tm.AddTool(pt, ptp.ToolCategory, ptp.DisplayName, ptp.Icon, ptp.ToolTip);
                            DebugLog.Log(this, ptp.Name + ptp.ToolCategory.ToString());
                        }
                        break;
                    case IImportPlugin pip:
                        {
                            var pa = new PluginFileReader(pip, pluginDllInfo);
                            var readerManager = DocumentReaderManager.GetInstance();
                            pip.Initialize(pa);
                            readerManager.AddReader(pa);
                        }
                        break;

                    case IExportPlugin pep:
                        {
                            var pfw = new PluginFileWriter(pep, pluginDllInfo);
                            var writerManager = PreCad.Document.Serialize.DocumentWriterManager.GetInstance();
                            pep.Initialize(pfw);
                            writerManager.AddWriter(pfw);
                        }
                        break;

                    case IImportPartsPlugin pip:
                        {
                            var readerManager = PreCad.Parts.PartsImportReaderManager.GetInstance();
                            var pf = new PreCad.Parts.PluginPartsReader(pip, pluginDllInfo);
                            pip.Initialize(pf);
                            readerManager.AddReader(pf);
                        }
                        break;

                    case IEditPastePlugin pasteShapePlugin:
                        {
                            var pasteManager = new PluginPaster(pasteShapePlugin, pluginDllInfo);
                            // The paster's Initialize(dc) runs before the plugin's Initialize
                            // receives it as host.
                            pasteManager.Initialize(dc);
                            pasteShapePlugin.Initialize(pasteManager);
                            dc.CopyPasteManager.AddPaster(pasteManager);
                        }
                        break;
                    case IEditCopyPlugin copyShapePlugin:
                        {
                            var copyManager = new PluginCopyer(copyShapePlugin, pluginDllInfo);
                            // The copier's Initialize(dc) runs before the plugin's Initialize
                            // receives it as host.
                            copyManager.Initialize(dc);
                            copyShapePlugin.Initialize(copyManager);
                            dc.CopyPasteManager.AddCopyer(copyManager);
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                // Registration errors are reported as product::plugin::message; a null product
                // name leaves the first part empty.
                var message = $"{pluginDllInfo.Name}::{p.Name}::{e.Message}";
                errMessageList.Add(message);
            }
        }

        // プラグイン共有設定。
        // PluginDllInfo のメンバーに入れて、PluginDllInfo をバラバラした時に一緒に消えると
        // 設定の共有にならないので、マネージャークラスのメンバーに持っておく。
        static Dictionary<string, ModuleSetting> _moduleSettingMap = new();
    }
}
