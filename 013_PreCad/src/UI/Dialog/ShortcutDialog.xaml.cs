using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PreCad.UI.Shotcut;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// The shortcut keys of each scope (the main window and each tool with shortcut commands).
    /// Keys are edited on copies of the scopes' item lists; OK gives them to the scopes and saves
    /// keyboard.par, and the caller rebuilds the window's bindings.
    /// </summary>
    internal partial class ShortcutDialog : Window
    {
        private readonly ShortcutManager mManager = ShortcutManager.GetInstance();
        private Dictionary<string, List<ShortcutItem>> mItems;

        public ShortcutDialog()
        {
            InitializeComponent();
            mItems = mManager.ShortcutScopeList.ToDictionary(s => s.Name, s => mManager.GetShortcutItemList(s.Name));
            Part_Scope.ItemsSource = mManager.ShortcutScopeList;
            Part_Scope.SelectedIndex = 0;
        }

        private ShortcutScope? Scope => Part_Scope.SelectedItem as ShortcutScope;

        private ShortcutItem? Item => Part_Items.SelectedItem as ShortcutItem;

        private void ShowItems()
        {
            Part_Items.ItemsSource = Scope == null ? null : mItems[Scope.Name];
            ShowKeys();
        }

        private void ShowKeys()
        {
            Part_Keys.ItemsSource = Item?.ShortcutKeys.ToList();
        }

        private void Scope_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowItems();

        private void Items_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowKeys();

        /// <summary>
        /// A key runs one command of its scope: one that another command has is taken from it
        /// once the user agrees.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var key = Part_Input.Shortcut;
            if (Scope == null || Item == null || key == null)
            {
                return;
            }
            var other = mItems[Scope.Name].FirstOrDefault(i => i != Item && i.ShortcutKeys.Contains(key));
            if (other != null)
            {
                if (MessageBox.Show(this, Properties.Resources.Shortcut_OverwriteWarnMessage, Properties.Resources.Confirmation, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                other.Remove(key);
            }
            Item.Add(key);
            ShowKeys();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (Item != null && Part_Keys.SelectedItem is ShortcutKey key)
            {
                Item.Remove(key);
                ShowKeys();
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, Properties.Resources.ShortcutResetConfirmMessage, Properties.Resources.Confirmation, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                mItems = mManager.ShortcutScopeList.ToDictionary(s => s.Name, s => mManager.GetDefaultShortcutItemList(s.Name));
                ShowItems();
            }
        }

        /// <summary>
        /// Reads a shortcut file into the lists; scopes that it does not hold take their defaults.
        /// </summary>
        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "keyboard(*.par)|*.par" };
            if (dlg.ShowDialog(this) != true)
            {
                return;
            }
            try
            {
                using var reader = new StreamReader(dlg.FileName);
                mItems = mManager.Load(reader);
                ShowItems();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
        }

        /// <summary>
        /// Writes the lists as a shortcut file, each scope's keys mapped as the scope maps them.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog { Filter = "keyboard(*.par)|*.par", FileName = "keyboard.par" };
            if (dlg.ShowDialog(this) != true)
            {
                return;
            }
            var map = new Dictionary<string, Dictionary<ShortcutKey, ShortcutCommand>>();
            foreach (var (name, items) in mItems)
            {
                var scope = new ShortcutScope(name, name);
                scope.UpdateShortcutFromItemList(items);
                map[name] = scope.ShortcutMap;
            }
            using var writer = new StreamWriter(dlg.FileName);
            mManager.Save(writer, map);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var scope in mManager.ShortcutScopeList)
            {
                scope.UpdateShortcutFromItemList(mItems[scope.Name]);
            }
            mManager.Save();
            DialogResult = true;
        }
    }
}
