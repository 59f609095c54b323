/*
 * Plain data objects that describe context menu entries. A command action pairs a command name
 * with an optional enable check and an optional action. Menu items form a tree: submenus hold
 * child items, separators divide them, and command and checkable items each carry a command name,
 * header and tooltip. The checkable item adds a function that reports its checked state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PreCad.Tool
{
    public class ContextMenuAction
    {
        
        public string Command;
        /// <summary>
        /// Null when no enable check is given, so callers test it before invoking.
        /// </summary>
        public Func<bool>? IsEnableFunc;
        public Action? DoAction;

        public ContextMenuAction(string command, Func<bool>? isEnableFunc, Action? doAction)
        {
            Command = command;
            IsEnableFunc = isEnableFunc;
            DoAction = doAction;
        }
        
    }

    /// <summary>
    /// This has no members and only serves as the common element type for menu lists.
    /// </summary>
    public abstract class ContextMenuItem
    {
    }

    public class ContextMenuSeparator : ContextMenuItem
    {
        
    }

    public class ContextSubMenuItem : ContextMenuItem
    {

        public string Header { get; }
        public Bitmap? Icon { get; }
        public string? ToolTip { get; }

        private readonly List<ContextMenuItem> mMenuItemList = new();

        public ContextSubMenuItem( string header )
        {
            Header = header;
        }

        public ContextSubMenuItem( string header, IReadOnlyList<ContextMenuItem> items, Bitmap? icon = null)
            : this(header)
        {
            // AddRange copies the items, so later changes to the caller's list do not reach this
            // submenu.
            mMenuItemList.AddRange(items);
            Icon = icon!;
        }

        /// <summary>
        /// This is a read-only view, but Add can still extend the list behind it.
        /// </summary>
        public IReadOnlyList<ContextMenuItem> MenuItemList => mMenuItemList;


        public void Add( ContextMenuItem item )
        {
            mMenuItemList.Add( item );
        }
    }

    public class ContextCommandMenuItem : ContextMenuItem, ICommandMenu
    {

        public string Header { get; }
        public Bitmap? Icon { get; }
        public string? ToolTip { get; }

        public string Command { get; }
        public bool IsEnableShortcut { get; }

        public ContextCommandMenuItem(string command, string header, string? toolTip = null, Bitmap? icon = null ,
            bool isEnableShortcut = false)
        {
            Header = header;
            ToolTip = toolTip;
            Icon = icon!;

            Command = command;
            IsEnableShortcut = isEnableShortcut;
        }
    }

    public class ContextCheckableMenuItem: ContextMenuItem, ICommandMenu
    {
        public string Header { get; }
        public string? ToolTip { get; }


        public string Command { get; }

        public bool IsEnableShortcut { get; }
        /// <summary>
        /// Unlike the other delegates here, this one is not nullable and is required by the
        /// constructor.
        /// </summary>
        public Func<bool> CheckFunc { get; }

        public ContextCheckableMenuItem(string command, string header, Func<bool> checkFunc, string? toolTip = null , bool isEnableShortcut = false)
        {
            Command = command;
            Header = header;
            CheckFunc = checkFunc;
            ToolTip = toolTip;
            IsEnableShortcut = isEnableShortcut;
        }
    }

}
