/*
 * Copies the text of the selected text shapes as plain Unicode text. Shapes that are not
 * ITextShape are skipped. Each text is converted for print with its own layer set in the draw
 * context, and the results are joined with newlines.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Utility;
using PreCad.ViewModel;
using System.Collections.Generic;
using System.Text;

namespace PreCad.CopyPaste
{
    internal class TextCopyer : ICopyer
    {
        public SupportClipboardFormat[] SupportFomats =>
            new SupportClipboardFormat[]
            {
                new SupportClipboardFormat(System.Windows.Forms.DataFormats.UnicodeText,
                Properties.Resources.CopyPaste_Name_Text)
            };
        public string SupportFormatsSummary => "Copy text";
        public void Copy(DrawController dc, Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds)
        {
            List<string>? textList = new List<string>();
            foreach (var key in layerShapesMap.Keys)
            {
                var shapes = layerShapesMap[key];
                foreach (CadShape shape in shapes)
                {
                    if (shape is not ITextShape textShape)
                    {
                        continue;
                    }
                    // The layer is set before conversion so that it sees the shape's own layer.
                    // Afterwards DrawContext.Layer stays on the last layer that had text.
                    dc.DrawContext.Layer = key;
                    string text = ShapeHelper.ConvertToPrintText(dc.DrawContext, textShape.Text);
                    textList.Add(text);
                }

            }
            // When no text shapes were found, the clipboard is left untouched.
            if (textList.Count > 0)
            {
                // Unicode clipboard text needs a terminating null character. For example, "A" and
                // "B" become "A\nB\0", encoded as UTF-16.
                string data = string.Join("\n", textList) + "\0";
                Encoding encode = Encoding.Unicode;
                ClipboardUtility.SetClipboardData((uint)Utility.ClipboardFormat.UnicodeText, encode.GetBytes(data));
            }
        }
    }
}
