/*
 * Runs a supplied callback as a one-step command: on start it shows its message, invokes the
 * action and returns true so the command ends at once, and cancelling also ends it.
 */
using PreCad.Plugin;
using System;

namespace Scripting.JwExtTrans.Commands
{
    internal class ActionCommand : BatCommand
    {
        private Action mAction;
        private string mMessage;

        public ActionCommand(string message, string subMessage, Action action)
        {
            mMessage = message;
            SubMessage = subMessage;
            this.mAction = action;
        }

        protected override string Message => mMessage;
        public override string SubMessage { get; }

        /// <summary>
        /// The new text is only displayed the next time ShowMessage runs, which in this class
        /// happens only in OnStartCommand.
        /// </summary>
        public void SetMessage(string message)
        {
            mMessage = message;
        }

        public override bool OnCancel(IToolPluginHost tool)
        {
            return true; // コンテキストメニュー表示
        }

        public override bool OnStartCommand(IToolPluginHost tool)
        {
            ShowMessage(tool);
            mAction.Invoke();
            return true; // 終了
        }
    }
}
