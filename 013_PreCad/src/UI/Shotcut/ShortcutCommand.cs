/*
 * Matches a single key with an exact modifier set, but only for keystrokes that do not start in a
 * text box, range control, button or items control. The binding's Key property writes through to
 * that gesture, so the key can be changed after the binding is created. ShortcutCommand describes
 * a bindable command by its parameter, display name and description. Its identity rests on
 * CommandParameter alone.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PreCad.UI.Shotcut
{
    internal class BareKeyGesture : InputGesture
    {
        public Key Key { get; set; }
        public ModifierKeys ModifierKeys { get; set; }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            // Any non-keyboard input, such as a mouse event, never matches.
            if (inputEventArgs is not KeyEventArgs)
            {
                // キー入力じゃないから処理しない
                return false;
            }

            // テキストボックスに入力中、リピートボタン系とアイテムコントロール系は
            // ショートカットキーを無効にする
            if (((KeyEventArgs)inputEventArgs).OriginalSource is TextBoxBase)
            {
                return false;
            }

            if (((KeyEventArgs)inputEventArgs).OriginalSource is RangeBase)
            {
                return false;
            }

            if (((KeyEventArgs)inputEventArgs).OriginalSource is ButtonBase)
            {
                return false;
            }

            if (((KeyEventArgs)inputEventArgs).OriginalSource is ItemsControl)
            {
                return false;
            }

            KeyEventArgs keyEventArgs = (KeyEventArgs)inputEventArgs;
            // Modifiers must be equal, not merely contained, and are read from the current
            // keyboard state rather than from the event. For example, Key=A with ModifierKeys=None
            // does not match Ctrl+A, because Keyboard.Modifiers is Control.
            return this.Key == keyEventArgs.Key && Keyboard.Modifiers == this.ModifierKeys;
        }
    }

    internal class BareKeyBinding : InputBinding
    {
        private BareKeyGesture _gesture;
        /// <summary>
        /// The binding keeps its own typed reference to the gesture, so Key can reach
        /// BareKeyGesture members without casting Gesture.
        /// </summary>
        public BareKeyBinding(BareKeyGesture gesture)
        {
            this._gesture = gesture;
            this.Gesture = _gesture;
        }

        public Key Key
        {
            get => _gesture.Key;
            // This changes the shared gesture instance in place, so anything else holding that
            // gesture sees the new key too.
            set => _gesture.Key = value;
        }
    }

    internal class ShortcutCommand
    {
        public ICommand Command { get; }
        public string CommandParameter { get; }
        public string DisplayName { get; }
        public string Description { get; }

        public ShortcutCommand(
            ICommand command,
            string commandParameter,
            string displayName,
            string description)
        {
            Command = command;
            CommandParameter = commandParameter;
            DisplayName = displayName;
            Description = description;
        }

        public override string ToString()
        {
            return CommandParameter + ":" + DisplayName;
        }

        /// <summary>
        /// Command, DisplayName and Description are ignored. Two instances with the same parameter
        /// are equal even if they wrap different commands.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ShortcutCommand command &&
                   CommandParameter == command.CommandParameter;
        }

        public override int GetHashCode()
        {
            // The hash uses only CommandParameter, matching Equals.
            return HashCode.Combine(CommandParameter);
        }
    }
}
