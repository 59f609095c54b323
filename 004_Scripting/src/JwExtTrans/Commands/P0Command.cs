/*
 * Base-point step: it waits for points from the host, keeps the latest one in P, and finishes when
 * the button is released. On end, it moves the shared Origin to P, resets the point numbering and
 * publishes P as the anchor, so later steps convert and chain relative to it.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Tool;

namespace Scripting.JwExtTrans.Commands
{
    /// <summary>
    /// Jw基点
    /// </summary>
    internal class P0Command : BatCommand
    {
        private string mMessage;
        public CadPoint P { get; } = new CadPoint();

        public P0Command(string message)
        {
            mMessage = message;
        }

        protected override string Message => MakeNumberMessage(mMessage, 0);
        public override string SubMessage => Properties.Resources.Message_P0;

        public override bool OnStartCommand(IToolPluginHost tool)
        {
            LastSetPoint = null; // 基点ではチェインはなし
            tool.HideAnchorPoint();
            tool.IsSelectMode = false;
            ShowMessage(tool);
            return false; // 外部イベント待ち
        }

        public override void OnEndCommand(IToolPluginHost tool)
        {
            SetLastMessage(mMessage);
            LastPointFlag = PointFlag.None;
            // Origin is overwritten in place and LastSetPoint receives a copy of P, so the next
            // numbered step anchors at the base point.
            Origin.Set(P);
            LastPointIndex = 0;
            LastSetPoint = P.Copy();
        }

        public override bool OnSetPoint(IToolPluginHost tool, CadPoint p, ButtonAction buttonAction)
        {
            ShowMessage(tool);
            // Each call overwrites P, so only the position at button release is kept.
            P.Set(p);
            return buttonAction == ButtonAction.Up; // 確定ボタンなら終了
        }

        public override bool OnCancel(IToolPluginHost tool)
        {
            // A cancelled base point leaves P at (0,0).
            P.Set(0, 0);
            return true; // 終了
        }
    }
}
