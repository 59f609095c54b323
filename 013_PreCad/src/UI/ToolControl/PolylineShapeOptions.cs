/*
 * Holds the polyline tool's options and exposes them three ways: as option items registered with
 * the draw controller, as checkable context-menu entries, and as named commands that toggle the
 * Close and Polyline flags. The Options flags chosen at construction gate all three. A flag that
 * is off leaves its option out of the panel, the menu and command handling alike. The context-menu
 * entries and the menu actions share the names "Option::Closed" and "Option::Polyline", and
 * OnCommand looks up exactly these names.
 */
using PreCad.Tool;
using PreCad.UI.UIControl;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PreCad.UI.ToolControl
{
    public class PolylineShapeOptions : ShapeOptions
    {
        [Flags]
        public enum Options
        {
            None = 0x00,
            Length = 0x01,
            Angle = 0x02,
            Close = 0x04,
            Polyline = 0x08
        }

        private readonly Options mUseOptions;
        private readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 100, true);
        private readonly OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0);
        private readonly OptionItemBoolean mClose = new OptionItemBoolean("Close", false);
        private readonly OptionItemBoolean mPolyline = new OptionItemBoolean("Polyline", false);

        /// <summary>
        /// Length and Angle expose the option items themselves rather than their values.
        /// </summary>
        public OptionItemDouble Length => mLength;
        public OptionItemDouble Angle => mAngle;
        public bool IsCloseEnable { get => mClose.IsChecked; set => mClose.IsChecked = value; }
        public bool IsPolylineEnable { get => mPolyline.IsChecked; set => mPolyline.IsChecked = value; }

        public PolylineShapeOptions(
            Options useOptions)
        {
            mUseOptions = useOptions;
        }


        /// <summary>
        /// Only Close and Polyline produce menu entries, in that order. Each entry reads its
        /// checked state through a lambda, so it shows the flag's value at the time it is queried
        /// rather than at the time it is built.
        /// </summary>
        public List<ContextMenuItem> GetContextMenuItems(
            bool enableShortcut)
        {
            List<ContextMenuItem> menues = new List<ContextMenuItem>();
            if (mUseOptions.HasFlag(Options.Close))
            {
                menues.Add(new ContextCheckableMenuItem(
                    "Option::Closed", Properties.Resources.ToolOption_Close, () => IsCloseEnable, null, enableShortcut));
            }

            if (mUseOptions.HasFlag(Options.Polyline))
            {
                menues.Add(new ContextCheckableMenuItem(
                    "Option::Polyline", Properties.Resources.ToolOption_Polyline, () => IsPolylineEnable, null, enableShortcut));
            }

            return menues;
        }

        /// <summary>
        /// A fresh list is built on every call. Each action is always enabled and flips its flag.
        /// </summary>
        public List<ContextMenuAction> GetMenuActionList()
        {
            List<ContextMenuAction> res = new List<ContextMenuAction>();

            if (mUseOptions.HasFlag(Options.Polyline))
            {
                res.Add(new ContextMenuAction(
                    "Option::Polyline", () => true, () =>
                    {
                        IsPolylineEnable = !IsPolylineEnable;
                    }));
            }

            if (mUseOptions.HasFlag(Options.Close))
            {
                res.Add(new ContextMenuAction(
                    "Option::Closed", () => true, () =>
                    {
                        IsCloseEnable = !IsCloseEnable;
                    }));
            }
            return res;
        }

        /// <summary>
        /// With Close enabled, OnCommand("Option::Closed", true) returns true and leaves the flag
        /// alone. With checkOnly false, it flips IsCloseEnable and returns true. An unknown name,
        /// or a name whose flag was not chosen at construction, returns false.
        /// </summary>
        public bool OnCommand(string cmd, bool checkOnly)
        {
            foreach (var item in GetMenuActionList())
            {
                if (item.Command == cmd)
                {
                    if (!item.IsEnableFunc())
                    {
                        return false;
                    }

                    if (!checkOnly)
                    {
                        item.DoAction();
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Items are registered in the fixed order Length, Angle, Close, Polyline.
        /// </summary>
        internal override void InitOptions(DrawController dc)
        {
            if (mUseOptions.HasFlag(Options.Length))
            {
                dc.AddOptionItem(mLength, Properties.Resources.ToolOption_Length);
            }

            if (mUseOptions.HasFlag(Options.Angle))
            {
                dc.AddOptionItem(mAngle, Properties.Resources.ToolOption_Angle);
            }

            if (mUseOptions.HasFlag(Options.Close))
            {
                dc.AddOptionItem(mClose, Properties.Resources.ToolOption_Close);
            }

            if (mUseOptions.HasFlag(Options.Polyline))
            {
                dc.AddOptionItem(mPolyline, Properties.Resources.ToolOption_Polyline);
            }
        }
    }
}
