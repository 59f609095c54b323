/*
 * Lets the user position the print capture area: as the pointer moves, a closed four-point
 * polyline shows the print rectangle centred on the cursor, and a button release stores that
 * position as the document's print centre. A panel bound to the tool edits the print scale as a
 * percentage, and commands centre the area on the paper, fit it to the paper, or end the one-shot
 * tool, as cancelling also does.
 */
using CadMath2D;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using PreCad.ViewModel;
using System;
using System.Linq;

namespace PreCad.Tool
{
    internal class PrintAreaTool : DrawTool, System.ComponentModel.INotifyPropertyChanged
    {
        public override string StatusMessageSet { get { return Properties.Resources.ToolStatusMessageSet_PrintArea; } }

        /// <summary>
        /// Percent view of PrintScale: setting 150 stores 1.5. Setting it redraws the view and
        /// raises PropertyChanged for the bound panel.
        /// </summary>
        public double MagnificationPercent
        {
            get { return DrawController.DocumentViewModel.PrintScale*100.0; }
            set
            {
                DrawController.DocumentViewModel.PrintScale = value / 100.0;
                DrawController.InvalidateView(false);
                OnPropertyChanged(nameof(MagnificationPercent));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        protected override void OnActivating()
        {

            base.OnActivating();

            var panel = new PrintAreaPanel();
            var item = new OptionItemControl("panel_1", panel, allowOverflow: true);

            DrawController.AddOptionItem(item, "", 80, "");

            //パネルのDataContextにこのツールを設定する
            panel.DataContext = this;
        }
        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            //未生成の場合は生成する。
            if(ModifyCommands.Count == 0)
            {
                // The four points are placeholders; every call overwrites them with the print
                // rectangle's vertices below.
                var s = new PolylineShape();
                for(int i = 0; i < 4; i++)
                {
                    s.AddPoint(new CadPoint());
                }
                s.IsClosed = true;

                ModifyCommands.Add(new NewShapeCommand(s));
            }

            //システムから裏で書き換えられているので
            //ModifyCommandsに保持されてるシェイプ自体ではなく、参照を取りなおす
            if(ModifyCommands[0].GetNewShape() is PolylineShape shape)
            {
                var r = DrawController.DocumentViewModel.GetPrintArea();
               
                // カーソルキャプチャ中心点を頂点の中心に一致させる
                var offset = p - r.Center();
                // Example: an area centred at (50,40) with the cursor at (70,40) gives offset
                // (20,0), so the rectangle keeps its size and its centre lands on the cursor.
                r.Offset(offset);

                //4つの頂点を変更
                for (var i = 0; i < 4; i++)
                {
                    shape.SetPoint(i, r.GetVertices()[i]);
                }

                //Up時はキャプチャ領域の中心を更新
                if (buttonAction == ButtonAction.Up)
                {
                    // Only the release commits the centre; earlier calls change only the preview
                    // rectangle.
                    DrawController.DocumentViewModel.PrintCenter.Set(p);
                    return false;
                }

            }
            return false;
        }


        internal override bool OnCommand(string cmd, bool checkOnly)
        {
            switch (cmd)
            {
                case "PrintAreaTool_Center":
                    if (!checkOnly)
                    {
                        DrawController.DocumentViewModel.PrintCenter = DrawController.DocumentViewModel.GetPaperArea().Center();
                        DrawController.InvalidateView(false);
                    }
                    return true;
                case "PrintAreaTool_Fit":
                    if (!checkOnly)
                    {
                        //用紙領域に収まるキャプチャ領域サイズを計算
                        var paper = DrawController.DocumentViewModel.GetPaperArea();
                        var print = DrawController.DocumentViewModel.GetPrintPaperSize();
                        // Example: paper 300 by 200 and print size 600 by 200 give magx 0.5 and
                        // magy 1.0; the smaller ratio is used so both sides fit, and the setter
                        // receives 50.
                        var magx = paper.Width() / print.Width;
                        var magy = paper.Height() / print.Height;
                        MagnificationPercent = Math.Min(magx, magy) * 100.0;

                    }
                    return true;
                case "PrintAreaTool_Finish":
                    if (!checkOnly)
                    {
                        DrawController.FinishOneShotTool();
                    }
                    return true;

            }



            return base.OnCommand(cmd, checkOnly);
        }
        protected override bool IsCommandCancelable()
        {
            return true;
        }
        protected override bool OnCommandCancel()
        {
            // Cancelling ends the one-shot tool rather than discarding a shape.
            DrawController.FinishOneShotTool();
            return true;
        }
    }
}
