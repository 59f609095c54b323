/*
 * Shows a menu dialog built from the given titles, passes the chosen index to a callback, and then
 * ends the step.
 */
using PreCad.Plugin;
using Scripting.UI;
using System;

namespace Scripting.JwExtTrans.Commands
{
    internal class HmCommand : BatCommand
    {
        private string[] mMenuTitles;
        private string mComment;
        private Action<int> mAction;

        public HmCommand(string[] menuTitles, string comment, Action<int> action)
        {
            mMenuTitles = menuTitles;
            mComment = comment;
            mAction = action;
        }

        protected override string Message => mComment;
        public override string SubMessage => Properties.Resources.Message_ExtTransSelectFromButtons;

        public override bool OnCancel(IToolPluginHost tool)
        {
            return true;
        }

        public override bool OnStartCommand(IToolPluginHost tool)
        {
            ShowMessage(tool);
            var dialog = new ExtTransMenuDialog(mMenuTitles);
            if (tool.OpenDialog(dialog))
            {
                // Only indexes 1–9 are passed through; a dialog that is not confirmed or an
                // out-of-range index falls through to mAction(0), so the callback runs exactly
                // once per start.
                if (dialog.Index > 0 && dialog.Index < 10)
                {
                    mAction(dialog.Index);
                    return true;
                }
            }
            mAction(0);
            return true;
        }
    }
}
