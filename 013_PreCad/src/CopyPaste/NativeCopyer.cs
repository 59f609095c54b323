/*
 * Copies shapes in the application's own format. The current tool serialises them to a string,
 * which goes on the clipboard as UTF-8 bytes under the registered "PreCAD_Data" format. That is
 * the same name NativePaster reads.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Utility;
using PreCad.ViewModel;
using System.Collections.Generic;
using System.Text;

namespace PreCad.CopyPaste
{
    internal class NativeCopyer : ICopyer
    {
        public SupportClipboardFormat[] SupportFomats => 
            new SupportClipboardFormat[]
            {
                new SupportClipboardFormat("PreCAD_Data", "PreCad", "Standard format for PreCad.")
            };
        public string SupportFormatsSummary => "Copy PreCad shapes";
        public void Copy(DrawController dc, Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds)
        {
            string data = dc.CurrentTool.CreateCopyString(layerShapesMap);
            Encoding encode = Encoding.GetEncoding("UTF-8");
            // The format name registered here must match the one NativePaster reads, or copied
            // data cannot be pasted back.
            ClipboardUtility.SetClipboardData(ClipboardUtility.RegisterClipboardFormat("PreCAD_Data"), encode.GetBytes(data));
        }
    }
}
