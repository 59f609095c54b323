/*
 * Terminal step with no messages: starting and cancelling both return true, and the inherited
 * OnEndCommand clears LastSetPoint.
 */
using PreCad.Plugin;

namespace Scripting.JwExtTrans.Commands
{
    internal class EndCommand : BatCommand
    {
        protected override string Message => "";
        public override string SubMessage => "";

        public override bool OnCancel(IToolPluginHost tool)
        {
            return true;
        }

        public override bool OnStartCommand(IToolPluginHost tool)
        {
            return true;
        }
    }
}
