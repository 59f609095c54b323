/*
 * Pastes shapes written by NativeCopyer. It reads the "PreCAD_Data" clipboard stream as text,
 * makes sure the select tool is current, and lets that tool rebuild the shapes from the string,
 * into the selected layer when toSelectedLayer asks for it.
 */
using PreCad.CopyPaste;
using PreCad.Utility;
using PreCad.ViewModel;
using System.IO;
using System.Windows.Forms;

namespace PreCad.CopyPaste
{
    internal class NativePaster : IPaster
    {
        public SupportClipboardFormat[] SupportFomats =>
            new SupportClipboardFormat[]
            {
                new SupportClipboardFormat("PreCAD_Data", "PreCad", Properties.Resources.Paste_Desc_PreCad)
            };
        public string SupportFormatsSummary => "Paste PreCad shapes";
        public int GetClipboardId(string formatName)
        {
            if (formatName == "PreCAD_Data")
            {
                return ClipboardUtility.RegisterClipboardFormat("PreCAD_Data");
            }
            return 0;
        }
        public void Paste(DrawController dc, int i, bool toSelectedLayer)
        {
            // Only one format is listed, so any index other than 0 is ignored.
            if (i != 0)
            {
                return;
            }
            MemoryStream? data = System.Windows.Forms.Clipboard.GetData("PreCAD_Data") as MemoryStream;
            if (data == null)
            {
                return;
            }

            // StreamReader decodes UTF-8 by default, matching the bytes NativeCopyer writes.
            // Disposing the reader also closes the clipboard stream.
            using (var sr = new StreamReader(data))
            {
                string result = sr.ReadToEnd();
                if (dc.CurrentTool is not Tool.SelectTool)
                {
                    Tool.SelectTool tool = Tool.ToolManager.GetInstance().GetSelectTool();
                    dc.CurrentTool = tool;
                }
                // This second test binds the typed variable. It returns without pasting if the
                // current tool is still not a SelectTool after the switch.
                if (dc.CurrentTool is not Tool.SelectTool selectTool)
                {
                    return;
                }
                selectTool.PasteFromeCopyString(result, toSelectedLayer);
            }
        }
    }
}
