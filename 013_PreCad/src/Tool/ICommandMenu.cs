/*
 * Describes a command menu entry: header, tooltip, command string and whether its shortcut is
 * enabled.
 */
namespace PreCad.Tool;

interface ICommandMenu
{
    string Header { get; }
    string ToolTip { get; }
    string Command { get; }
    bool IsEnableShortcut { get; }
}
