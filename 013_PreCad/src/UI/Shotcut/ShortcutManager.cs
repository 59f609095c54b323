/*
 * Collects keyboard shortcuts into named scopes and keeps them in step with WPF input bindings and
 * a settings file. The main scope is built from menu items and existing key bindings, and its key
 * map is then copied as the default. A tool gets a scope from its context menu items only when
 * these yield commands. UpdateShortcutToInputBindings rebuilds a binding collection from the main
 * scope plus the current tool's scope, and Load and Save move key maps to and from keyboard.par.
 * ShortcutScope holds the registered commands, the live key-to-command map and a default snapshot,
 * and turns either map into per-command item lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Properties;
using PreCad.Tool;
using PreCad.Utility;

namespace PreCad.UI.Shotcut
{
    internal class ShortcutManager
    {
        public const string MainScopeName = "Main";
        /// <summary>
        /// Scopes are found by Name through GetShortcutScope; if two share a name, only the first
        /// is ever returned.
        /// </summary>
        public List<ShortcutScope> ShortcutScopeList { get; } = new List<ShortcutScope>();

        /// <summary>
        /// Save writes this as the first line, and LoadScopes rejects any input whose first line
        /// differs.
        /// </summary>
        private const string mHeader = "filetype(precad_keyboard)";

        #region type Singleton

        private static ShortcutManager mShortcutManager;

        private ShortcutManager()
        {
        }

        /// <summary>
        /// Creates the single instance on first use; every later call returns that same object.
        /// </summary>
        public static ShortcutManager GetInstance()
        {
            if (mShortcutManager == null)
            {
                mShortcutManager = new ShortcutManager();
            }

            return mShortcutManager;
        }

        #endregion

        //メインメニューとメニューに登録されているInputbindでショートカットを登録する
        public void InitShortcutFromMainMenu(Menu menu, InputBindingCollection inputBindings, IReadOnlyList<string> ignoreMenuItemNameList)
        {
            // Menu items are registered as commands first, then existing key bindings are
            // attached. A binding whose CommandParameter matches no menu command is registered as
            // a command of its own, so its key survives the rebuilds of UpdateShortcutToInputBindings.
            var mainScope = new ShortcutScope(MainScopeName, Resources.Shortcut_ScopeName_Main);

            //メインメニューからのショートカットの登録
            foreach (var item in menu.Items)
            {
                // Entries that aren't MenuItem objects are skipped.
                if (item is MenuItem mi)
                {
                    ShortcutFromMenuItem(mainScope, mi, "", ignoreMenuItemNameList);
                }
            }

            //メニュー項目にはないinputBindingsからショートカットの登録
            foreach (var input in inputBindings)
            {
                if (input is KeyBinding key)
                {
                    if (key.CommandParameter is string commandParameter)
                    {
                        // If the binding's parameter matches a registered command, its key is
                        // added to that command; bindings whose CommandParameter isn't a string
                        // are skipped.
                        if (!mainScope.SetShortcutIfExist(commandParameter, key.Key, key.Modifiers))
                        {
                            // The parameter also serves as the header text, and the description is
                            // empty.
                            Add(mainScope, new ShortcutKey(key.Key, key.Modifiers), new ShortcutCommand(key.Command, commandParameter, commandParameter, ""));
                        }
                    }
                }
            }

            // The snapshot is taken after all startup keys are attached; Load later replaces
            // ShortcutMap but leaves this default copy unchanged.
            mainScope.BackupToDefault();
            ShortcutScopeList.Add(mainScope);
        }


        //ツールのコンテキストメニュー項目からショートカットを登録する
        public void InitShortcutFromTool(DrawTool tool, string displayname, ICommand command)
        {
            // The scope is named by ToolID, the name UpdateShortcutToInputBindings uses to find
            // it.
            var scope = new ShortcutScope(tool.ToolID, displayname);
            var contextMenuItemList = new List<ContextMenuItem>();
            tool.GetContextMenuItems(contextMenuItemList);

            // Every tool command shares the single command passed in; menu items are told apart
            // only by their own parameter.
            InitShortcurt(scope, command, "", contextMenuItemList);

            // A tool with no shortcut-enabled items gets no scope, so GetShortcutScope returns
            // null for it and its bindings are skipped.
            if (scope.ShortcutCommandList.Count > 0)
            {
                ShortcutScopeList.Add(scope);
            }
        }

        public List<ShortcutItem> GetShortcutItemList(string scopeName)
        {
            var scope = GetShortcutScope(scopeName);
            // An unknown scope gives an empty list, never null.
            return scope?.GetShortcutItemList() ?? new List<ShortcutItem>();
        }

        public List<ShortcutItem> GetDefaultShortcutItemList(string scopeName)
        {
            var scope = GetShortcutScope(scopeName);
            return scope?.GetDefaultShortcutItemList() ?? new List<ShortcutItem>();
        }

        public void UpdateShortcutToInputBindings(string toolID, InputBindingCollection inputBindings)
        {
            // Clearing first removes bindings left from the previous tool; main bindings are
            // always added, tool bindings only when the tool has a scope.
            inputBindings.Clear();
            AddShortcutToInputBindings(MainScopeName, inputBindings);
            AddShortcutToInputBindings(toolID, inputBindings);
        }

        public ShortcutScope GetShortcutScope(string name)
        {
            var index = ShortcutScopeList.FindIndex(x => x.Name == name);
            if (index < 0)
            {
                return null;
            }

            return ShortcutScopeList[index];
        }

        /// <summary>
        /// A command is always registered, but a key mapping is added only when key is non-null.
        /// The menu and tool initializers pass null, so their commands start unbound.
        /// </summary>
        public void Add(ShortcutScope scope, ShortcutKey key, ShortcutCommand cmd)
        {
            scope.ShortcutCommandList.Add(cmd);
            if (key != null)
            {
                scope.ShortcutMap[key] = cmd;
            }
        }

        public void Load()
        {
            // A missing file leaves all maps as they are; a header mismatch throws FormatException
            // from LoadScopes out of this method.
            var filePath = Path.Combine(SystemUtility.GetSettingRootFolder(), "keyboard.par");
            if (File.Exists(filePath))
            {
                using (var sr = new StreamReader(filePath))
                {
                    var scopeList = LoadScopes(sr);
                    foreach (var kv in scopeList)
                    {
                        // Scopes in the file with no registered match are ignored; registered
                        // scopes absent from the file keep their current map.
                        var scope = GetShortcutScope(kv.Key);
                        scope?.UpdateShortcutFromShortcutMap(kv.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Parses without changing any scope and returns item lists for each registered scope: from
        /// the reader where it names the scope, from defaults otherwise. For example, a file with
        /// only a "Main" block gives Main from the file and every tool scope its default.
        /// </summary>
        public Dictionary<string, List<ShortcutItem>> Load(TextReader reader)
        {
            var result = new Dictionary<string, List<ShortcutItem>>();
            var scopeList = LoadScopes(reader);
            foreach(var scope in this.ShortcutScopeList)
            {
                if (scopeList.ContainsKey(scope.Name))
                {
                    var list = scope.GetShortcutItemList(scopeList[scope.Name]);
                    result[scope.Name] = list;
                }
                else
                {
                    result[scope.Name] = GetDefaultShortcutItemList(scope.Name);
                }
            }

            return result;

        }

        public void Save()
        {
            // The file is overwritten, not appended to.
            using (var sw = new StreamWriter(Path.Combine(SystemUtility.GetSettingRootFolder(), "keyboard.par"), false))
            {

                var shortcutMap = new Dictionary<string, Dictionary<ShortcutKey, ShortcutCommand>>();
                foreach (var scope in ShortcutScopeList)
                {
                    // A scope with an empty map is left out of the file, and on Load a scope
                    // missing from the file keeps the map it already has.
                    if (scope.ShortcutMap.Count > 0)
                    {
                        shortcutMap[scope.Name] = scope.ShortcutMap;
                    }
                }

                Save(sw, shortcutMap);
            }

        }

        public void Save(TextWriter writer, Dictionary<string, Dictionary<ShortcutKey, ShortcutCommand>> shortcutMap)
        {
            writer.WriteLine(mHeader);

            {
                var w = new ParSerializeWriter(writer, true, null);
                foreach (var sc in shortcutMap)
                {
                    // Empty maps produce no Shortcuts block.
                    if (sc.Value.Count == 0)
                    {
                        continue;
                    }

                    w.WriteBody("Shortcuts", (a) =>
                    {
                        w.WriteString("Name", sc.Key);
                        w.Ln();

                        foreach (var v in sc.Value)
                        {
                            w.WriteBody("Shortcut", (_) =>
                            {
                                // The whole modifier value is written, but ReadShortcut keeps only
                                // its Control and Shift bits.
                                w.WriteInt("m", (int)v.Key.Modifier);
                                w.WriteInt("k", (int)v.Key.Key);
                                w.WriteString("c", v.Value.CommandParameter);
                            }, false, false);

                            // Writes the key's text form after each entry; ReadShortcut does not
                            // use it.
                            w.WriteComment($"{v.Key}");
                        }
                    }, true, false);
                }
            }
        }


        //コンテキストメニュー項目からコマンドを登録する
        private void InitShortcurt(ShortcutScope scope, ICommand command, string parent, IReadOnlyList<ContextMenuItem> itemList)
        {
            foreach (var item in itemList)
            {
                if (item is ICommandMenu commandItem)
                {
                    if (commandItem.IsEnableShortcut)
                    {
                        // The pattern removes "..." and an access-key suffix such as "(_C)", e.g.
                        // parent "Edit/" plus "Copy(_C)..." gives "Edit/Copy".
                        var header = Regex.Replace(parent + commandItem.Header, @"(\.\.\.)?(\(_.\))?", "");
                        var shortcutCommand = new ShortcutCommand(
                            command,
                            commandItem.Command,
                            header,
                            commandItem.ToolTip?.ToString() ?? ""
                        );

                        // A null key registers the command with no key.
                        Add(scope, null, shortcutCommand);
                    }
                }
                else if (item is ContextSubMenuItem subMenuItem)
                {
                    // A submenu adds its header and "/" to the path; the submenu itself is not
                    // registered.
                    InitShortcurt(scope, command, parent + subMenuItem.Header + "/", subMenuItem.MenuItemList);
                }
            }
        }

        private void AddShortcutToInputBindings(string scopeName, InputBindingCollection inputBindings)
        {
            var shotcutScope = GetShortcutScope(scopeName);
            if (shotcutScope != null)
            {
                // Each key gets its own binding, so a command with two keys produces two bindings.
                foreach (var info in shotcutScope.ShortcutMap)
                {
                    AddInputbindings(inputBindings, info.Value.Command, info.Value.CommandParameter, info.Key);
                }
            }
        }

        private Dictionary<string, Dictionary<ShortcutKey, string>> LoadScopes(TextReader reader)
        {
            var ret = new Dictionary<string, Dictionary<ShortcutKey, string>>();
            if (reader.ReadLine() != mHeader)
            {
                throw new FormatException("Keyboard shortcut file: header is not found.");
            }

            var r = new ParSerializeReader(reader, null);
            r.ReadTags2((a, tag) =>
            {
                if (tag == "Shortcuts")
                {
                    // A block without a Name tag is filed under the main scope; a second block
                    // with the same name replaces the first.
                    var name = MainScopeName;
                    var shortcutMap = new Dictionary<ShortcutKey, string>();
                    r.ReadTags2((_, tag2) =>
                    {
                        switch (tag2)
                        {
                            case "Name":
                                name = r.ReadString();
                                break;
                            case "Shortcut":
                                ReadShortcut(r, shortcutMap);
                                break;
                            default:
                                return false;

                        }

                        return true;
                    });

                    ret[name] = shortcutMap;
                }
                else
                {
                    return false;
                }

                return true;
            });

            return ret;
        }

        private void ReadShortcut(ParSerializeReader r, Dictionary<ShortcutKey, string> shortcutMap)
        {
            // A missing "k" tag leaves key at 0, and a missing "c" tag leaves cmd null; the checks
            // below then drop the entry.
            var modifiers = 0;
            var key = 0;
            string cmd = null;

            r.ReadTags2((_, tag2) =>
            {
                switch (tag2)
                {
                    case "m":
                        modifiers = r.ReadInt();
                        break;
                    case "k":
                        key = r.ReadInt();
                        break;
                    case "c":
                        cmd = r.ReadString();
                        break;
                    default:
                        return false;
                }

                return true;
            });

            var itemKey = General.IntToEnum(key, Key.None);
            // In ModifierKeys, Control is 2 and Shift is 4, so only those survive: stored 7
            // (Alt|Control|Shift) becomes Control|Shift, and stored 1 (Alt) becomes None.
            var itemModifiers = (ModifierKeys)((2 & modifiers) | (4 & modifiers));
            if (itemKey == Key.None || cmd == null)
            {
                return;
            }

            // If the same key appears twice in a block, the later entry wins.
            shortcutMap[new ShortcutKey(itemKey, itemModifiers)] = cmd;
        }

        private void AddInputbindings(InputBindingCollection inputBindings, ICommand command, string commandParameter, ShortcutKey key)
        {
            var bind = new BareKeyBinding(new BareKeyGesture() { Key = key.Key, ModifierKeys = key.Modifier });
            bind.Command = command;
            bind.CommandParameter = commandParameter;

            inputBindings.Add(bind);
        }

        private void ShortcutFromMenuItem(ShortcutScope scope, MenuItem item, string parent, IReadOnlyList<string> ignoreMenuItemNameList)
        {
            // The check is by item Name, and an ignored item's whole subtree is skipped.
            if (ignoreMenuItemNameList.Contains(item.Name))
            {
                return;
            }

            // Only leaf items become commands; parent items just extend the path.
            if (item.Items.Count == 0)
            {
                // Leaves whose CommandParameter or Header isn't a string are skipped.
                if (item.CommandParameter is string cmd)
                {
                    if (item.Header is string header)
                    {
                        header = Regex.Replace(parent + header, @"(\.\.\.)?(\(_.\))?", "");
                        var shortcutCommand = new ShortcutCommand(
                                item.Command,
                                cmd,
                                header,
                                item.ToolTip?.ToString() ?? ""
                             );

                        Add(scope, null, shortcutCommand);
                    }
                }

                return;
            }

            foreach (var submenu in item.Items)
            {
                if (submenu is MenuItem subItem)
                {
                    // The path grows by one header per level, e.g. "" then "File/" then
                    // "File/Export/".
                    ShortcutFromMenuItem(scope, subItem, $"{parent}{item.Header}/", ignoreMenuItemNameList);
                }
            }
        }
    }

    /// <summary>
    /// Holds one scope's registered commands, its live key-to-command map and a default copy of
    /// that map; keys can point only to commands in this scope.
    /// </summary>
    internal class ShortcutScope
    {
        public string Name;
        public string DisplayName;

        /// <summary>
        /// Commands stay registered even when no key points to them, so item lists can still show
        /// unbound commands.
        /// </summary>
        public HashSet<ShortcutCommand> ShortcutCommandList { get; } = new HashSet<ShortcutCommand>();
        /// <summary>
        /// Each key maps to one command, and a command may have several keys; setting a key already
        /// in use replaces its command.
        /// </summary>
        public Dictionary<ShortcutKey, ShortcutCommand> ShortcutMap { get; } = new Dictionary<ShortcutKey, ShortcutCommand>();
        public Dictionary<ShortcutKey, ShortcutCommand> DefaultShortcutMap { get; } = new Dictionary<ShortcutKey, ShortcutCommand>();

        public ShortcutScope(string name, string displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        public List<ShortcutItem> GetShortcutItemList()
        {
            return this.GetShortcutItemList(this.ShortcutMap);
            
        }

        public List<ShortcutItem> GetDefaultShortcutItemList()
        {
            return this.GetShortcutItemList(this.DefaultShortcutMap);
        }

        public void UpdateShortcutFromItemList(IReadOnlyList<ShortcutItem> list)
        {
            // The map is rebuilt from scratch; if two items claim the same key, the later item's
            // command wins.
            ShortcutMap.Clear();

            foreach (var item in list)
            {
                foreach (var key in item.ShortcutKeys)
                {
                    ShortcutMap[key] = item.Command;
                }
            }
        }

        public void UpdateShortcutFromShortcutMap(Dictionary<ShortcutKey, string> shortcutMap)
        {
            // Saved entries whose command parameter matches no registered command are dropped
            // without error.
            ShortcutMap.Clear();

            foreach (var item in shortcutMap)
            {
                SetShortcutIfExist(item.Value, item.Key);
            }
        }

        public bool SetShortcutIfExist(string cmd, System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifiers)
        {
            return SetShortcutIfExist(cmd, new ShortcutKey(key, modifiers));
        }

        public bool SetShortcutIfExist(string cmd, ShortcutKey k)
        {
            // Uses the first command whose CommandParameter equals cmd; on no match the map is
            // left unchanged and false is returned.
            var shortcutCommand = this.ShortcutCommandList.FirstOrDefault(x => x.CommandParameter == cmd);
            if (shortcutCommand == null)
            {
                return false;
            }

            this.ShortcutMap[k] = shortcutCommand;
            return true;
        }

        public void BackupToDefault()
        {
            // Entries are copied into a separate dictionary, so later edits to ShortcutMap don't
            // change the defaults.
            DefaultShortcutMap.Clear();
            foreach (var item in ShortcutMap)
            {
                DefaultShortcutMap[item.Key] = item.Value;
            }
        }

        public List<ShortcutItem> GetShortcutItemList(Dictionary<ShortcutKey, ShortcutCommand> shotcutMap)
        {
            var list = new List<ShortcutItem>();
            // Produces one item per registered command, including commands with no keys, by
            // scanning the whole map for each command.
            foreach (var cmd in this.ShortcutCommandList)
            {
                var keys = shotcutMap.Where(x => x.Value == cmd).Select(x => x.Key).ToList();

                var item = new ShortcutItem(cmd);
                item.AddRange(keys);
                list.Add(item);
            }

            return list;
        }

        public List<ShortcutItem> GetShortcutItemList(Dictionary<ShortcutKey, string> shotcutMap)
        {
            var list = new List<ShortcutItem>();
            foreach (var cmd in this.ShortcutCommandList)
            {
                // Matches by CommandParameter text rather than command object, because maps read
                // from a file hold only the parameter strings.
                var keys = shotcutMap.Where(x => x.Value == cmd.CommandParameter).Select(x => x.Key).ToList();

                var item = new ShortcutItem(cmd);
                item.AddRange(keys);
                list.Add(item);
            }

            return list;
        }

        public override string ToString()
        {
            return this.DisplayName + "(" + this.Name + ")";
        }

    }
}
