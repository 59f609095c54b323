/*
 * Parses a gesture string into a key-and-modifier pair and formats such pairs as text like
 * "Ctrl+Shift+Alt+Key". It also collects a set of these pairs for each command and raises change
 * notifications for binding. ShortcutKey compares both of its fields by value, so the HashSet in
 * ShortcutItem drops duplicate keys. Each change to ShortcutItem raises PropertyChanged for both
 * ShortcutSummary and ShortcutKeys, which keeps the joined summary text in step with the set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;

namespace PreCad.UI.Shotcut
{
    // Key + ModifierKeys の組み合わせ
    internal class ShortcutKey
    {
        public readonly Key Key;
        public readonly ModifierKeys Modifier;

        /// <summary>
        /// Only a bare key name with no modifiers is accepted, and case is ignored. "F5" and "f5"
        /// give Key.F5 with Modifier None. "Ctrl+S" splits into two parts and returns null. Null,
        /// empty and unknown names also return null.
        /// </summary>
        public static ShortcutKey GestureToShortcut(string gesture)
        {
            if (string.IsNullOrEmpty(gesture))
            {
                return null;
            }

            var sl = gesture.Split('+');
            if (sl.Length == 0)
            {
                return null;
            }

            if (sl.Length == 1)
            {
                if (Enum.TryParse(typeof(Key), sl[0], true, out object key))
                {
                    if (key != null)
                    {
                        return new ShortcutKey((Key)key);
                    }
                }
            }

            return null;
        }

        public ShortcutKey(Key key = Key.None, ModifierKeys modifier = ModifierKeys.None)
        {
            Key = key;
            Modifier = modifier;
        }

        public ShortcutKey Copy()
        {
            return new ShortcutKey(Key, Modifier);
        }

        public override bool Equals(object obj)
        {
            return obj is ShortcutKey key &&
                   Key == key.Key &&
                   Modifier == key.Modifier;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Key, Modifier);
        }

        /// <summary>
        /// Modifiers are written in the fixed order Ctrl, Shift, Alt, then the key name, and other
        /// modifier flags are not printed. For example, Control|Shift with Key.S gives
        /// "Ctrl+Shift+S".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if ((Modifier & ModifierKeys.Control) != 0)
            {
                sb.Append("Ctrl+");
            }

            if ((Modifier & ModifierKeys.Shift) != 0)
            {
                sb.Append("Shift+");
            }

            if ((Modifier & ModifierKeys.Alt) != 0)
            {
                sb.Append("Alt+");
            }

            sb.Append(Key.ToString());

            return sb.ToString();
        }
    }


    // 一つのコマンドにセットされられたショートカットキー
    internal class ShortcutItem : INotifyPropertyChanged
    {
        public ShortcutCommand Command { get; }
        /// <summary>
        /// Keys are joined in the set's enumeration order, for example "Ctrl+S; F2", and an empty
        /// set gives "".
        /// </summary>
        public string ShortcutSummary => string.Join("; ", ShortcutKeys);
        public HashSet<ShortcutKey> ShortcutKeys { get; } = new HashSet<ShortcutKey>();

        public ShortcutItem(ShortcutCommand command)
        {
            Command = command;
        }

        /// <summary>
        /// Adding a key the set already holds leaves the set unchanged, but both notifications are
        /// still raised.
        /// </summary>
        public void Add(ShortcutKey key)
        {
            ShortcutKeys.Add(key);
            OnPropertyChanged(nameof(ShortcutSummary));
            OnPropertyChanged(nameof(ShortcutKeys));
        }

        /// <summary>
        /// Both notifications are raised once after the whole list is added, even when the list is
        /// empty.
        /// </summary>
        public void AddRange(IReadOnlyList<ShortcutKey> keys)
        {
            foreach (var x in keys)
            {
                ShortcutKeys.Add(x);
            }
            OnPropertyChanged(nameof(ShortcutSummary));
            OnPropertyChanged(nameof(ShortcutKeys));
        }

        /// <summary>
        /// Notifications fire only when a key was actually removed. The return value tells the
        /// caller whether it was.
        /// </summary>
        public bool Remove(ShortcutKey key)
        {
            if (ShortcutKeys.Remove(key))
            {
                OnPropertyChanged(nameof(ShortcutSummary));
                OnPropertyChanged(nameof(ShortcutKeys));
                return true;
            }

            return false;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// ShortcutKeys uses the default HashSet comparer, which compares references. Two items are
        /// therefore equal only when their commands are equal and they hold the very same set
        /// instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ShortcutItem item &&
                   EqualityComparer<ShortcutCommand>.Default.Equals(Command, item.Command) &&
                   EqualityComparer<HashSet<ShortcutKey>>.Default.Equals(ShortcutKeys, item.ShortcutKeys);
        }

        public override int GetHashCode()
        {
            // The hash uses the set's reference hash, which stays consistent with Equals as keys
            // are added or removed.
            return HashCode.Combine(Command, ShortcutKeys);
        }
    }
}
