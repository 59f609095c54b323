/*
 * Pastes clipboard text as text shapes through the select tool. Index 0 makes a single shape with
 * tabs turned into spaces. Index 1 treats the text as tab-separated rows and lays out one shape
 * per non-empty cell in a grid. Both go through ChangeSelectTool, which makes the select tool
 * current, clears its selection, lets the callback fill a shape array, and then pastes that array.
 */
using CadMath2D;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Utility;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PreCad.CopyPaste
{
    internal class TextPaster : IPaster
    {
        /// <summary>
        /// Both entries use Unicode text; only the index tells Paste which layout to build.
        /// </summary>
        public SupportClipboardFormat[] SupportFomats =>
            new SupportClipboardFormat[]
            {
                new SupportClipboardFormat(DataFormats.UnicodeText, Properties.Resources.CopyPaste_Name_Text, Properties.Resources.Paste_Desc_Text),
                new SupportClipboardFormat(DataFormats.UnicodeText, "TSV", Properties.Resources.Paste_Desc_TSV)
            };

        public string SupportFormatsSummary => "Paste text, TSV format";
        /// <summary>
        /// Only Unicode text has an id; any other name gives 0.
        /// </summary>
        public int GetClipboardId(string formatName)
        {
            if (formatName == DataFormats.UnicodeText)
            {
                return (int)Utility.ClipboardFormat.UnicodeText;
            }
            return 0;
        }
        public void Paste(DrawController dc, int index, bool toSelectedLayer)
        {
            // With no text, or empty text, nothing changes and the tool is not switched.
            if (Clipboard.ContainsText() == false) { return; }
            string text = Clipboard.GetText();
            if (text == "")
            {
                return;
            }

            switch (index)
            {
                case 0:  // テキスト貼り付け
                    PasteSimpleText(dc, text, toSelectedLayer);
                    break;
                case 1:  // Tsv貼り付け
                    PasteTsv(dc, text, toSelectedLayer);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The selection is cleared before the shapes are built, and the paste comes after the
        /// callback has filled the array.
        /// </summary>
        private void ChangeSelectTool(DrawController dc, Action<SelectTool, CadShapeArray> action)
        {
            CadShapeArray shapes = new CadShapeArray();
            SelectTool tool = ToolManager.GetInstance().GetSelectTool();
            dc.CurrentTool = tool;
            tool.SelectedShapes.Clear();
            action.Invoke(tool, shapes);
            tool.PasteShapes(shapes);
        }

        private void PasteSimpleText(DrawController dc, string text, bool toSelectedLayer)
        {
            ChangeSelectTool(dc, (tool, shapes) =>
            {
                // Tabs become single spaces; line breaks stay in the text.
                text = text.Replace("\t", " ");
                TextShape textShape = new TextShape();
                textShape.Text = text;
                tool.ApplyAttributes(textShape,
                    PreCad.Shape.Style.ShapeAttribute.ATTR_TEXT_STYLE,
                    PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE);
                shapes.Add(textShape);
            });
        }
        private void PasteTsv(DrawController dc, string text, bool toSelectedLayer)
        {
            ChangeSelectTool(dc, (tool, shapes) =>
            {
                List<string[]>? lines = new List<string[]>();
                // Splitting on "\n" and then removing "\r" handles both LF and CRLF text. A
                // trailing newline adds a last row with one empty cell, which creates no shape.
                var tsvLines = text.Split("\n");
                foreach (var tsvLine in tsvLines)
                {
                    var cells = tsvLine.Replace("\r", "").Split("\t");
                    lines.Add(cells);
                }
                // Split always returns at least one element, so lines is never empty and Max has
                // values to compare.
                int maxColumnLength = lines.Max(x => x.Length);
                int maxRowLength = lines.Count;
                // The text height serves as the row pitch and as the base for the gap between
                // columns.
                float fontSize = tool.GetShapeAttributeFloat(PreCad.Shape.Style.ShapeAttribute.ATTR_TEXT_STYLE_HEIGHT_FLOAT);
                double tX = 0;

                // Columns are filled outer and rows inner. Each row moves down by one font height,
                // so Y goes negative.
                for (int i = 0; i < maxColumnLength; i++)
                {
                    double tY = 0;
                    double keepX = 0;
                    for (int j = 0; j < maxRowLength; j++)
                    {
                        // Rows shorter than the widest row simply have no cell in the later
                        // columns.
                        if (i < lines[j].Length)
                        {
                            string cell = lines[j][i];
                            if (!string.IsNullOrEmpty(cell))
                            {
                                TextShape textShape = new TextShape();
                                textShape.Text = cell;
                                textShape.P0.Set(tX, tY);
                                tool.ApplyAttributes(textShape,
                                    PreCad.Shape.Style.ShapeAttribute.ATTR_TEXT_STYLE,
                                    PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE);
                                // Sizing comes after the attributes are applied, so Width reflects
                                // the applied text style.
                                textShape.InitSize(dc.DrawContext);
                                if (textShape.Width > keepX)
                                {
                                    keepX = textShape.Width;
                                }
                                shapes.Add(textShape);
                            }
                        }
                        tY -= fontSize;
                    }
                    // The next column starts after the widest cell plus half a font height. For
                    // example, with font 10 and widest cell 42, tX moves on by 47.
                    tX += keepX + fontSize * 0.5;
                }
            });
        }
    }
}
