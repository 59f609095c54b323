using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Utility;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PreCad.CopyPaste
{
    /// <summary>
    /// Holds the copy and paste handlers, built-in and from plugins. Copy runs every copy handler,
    /// so the clipboard gets every format they offer; paste picks the first paste handler (in the
    /// order they were added) whose format is on the clipboard, and paste special lets the user
    /// choose among all formats present.
    /// </summary>
    internal class CopyPasteManager
    {
        /// <summary>
        /// One clipboard format that a paste handler can read from the current clipboard.
        /// </summary>
        public class PasteSpecialItem
        {
            public IPaster Paster { get; }

            /// <summary>
            /// Position of Format in the paster's SupportFomats, as IPaster.Paste expects it.
            /// </summary>
            public int Index { get; }

            public SupportClipboardFormat Format { get; }

            public string Name => Format.Name;

            public string Description => Format.Description;

            public string ClipboardFormat => Format.ClipboardFormat;

            public PasteSpecialItem(IPaster paster, int index, SupportClipboardFormat format)
            {
                Paster = paster;
                Index = index;
                Format = format;
            }

            public override string ToString()
            {
                return Format.ToString();
            }
        }

        private readonly List<ICopyer> mCopyers = new();
        private readonly List<IPaster> mPasters = new();

        /// <summary>
        /// The built-in handlers come first, so the native format wins over images and text when a
        /// plain paste finds several formats.
        /// </summary>
        public CopyPasteManager()
        {
            mCopyers.Add(new NativeCopyer());
            mCopyers.Add(new TextCopyer());

            mPasters.Add(new NativePaster());
            mPasters.Add(new BitmapPaster());
            mPasters.Add(new TextPaster());
        }

        public void AddCopyer(ICopyer copyer)
        {
            mCopyers.Add(copyer);
        }

        public void AddPaster(IPaster paster)
        {
            mPasters.Add(paster);
        }

        /// <summary>
        /// Empties the clipboard once, then lets every copy handler add its format. A failing
        /// handler is reported and the others still run.
        /// </summary>
        public void Copy(DrawController dc, Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds)
        {
            try
            {
                ClipboardUtility.Clear();
            }
            catch (Exception e)
            {
                dc.UIManager.ShowErrorMessage(e);
                return;
            }

            foreach (var copyer in mCopyers)
            {
                try
                {
                    copyer.Copy(dc, layerShapesMap, bounds);
                }
                catch (Exception e)
                {
                    DebugLog.Log(this, e.ToString());
                    dc.UIManager.ShowErrorMessage(e);
                }
            }
        }

        /// <summary>
        /// Every format of every paste handler that the clipboard holds now, in handler order.
        /// </summary>
        private List<PasteSpecialItem> GetPasteSpecialItems()
        {
            var items = new List<PasteSpecialItem>();
            foreach (var paster in mPasters)
            {
                var formats = paster.SupportFomats;
                for (var i = 0; i < formats.Length; i++)
                {
                    if (IsAvailable(paster, formats[i]))
                    {
                        items.Add(new PasteSpecialItem(paster, i, formats[i]));
                    }
                }
            }
            return items;
        }

        public bool CanPaste()
        {
            return mPasters.Any(paster => paster.SupportFomats.Any(f => IsAvailable(paster, f)));
        }

        /// <summary>
        /// Pastes with the first format found; does nothing when no handler can read the clipboard.
        /// </summary>
        public void Paste(DrawController dc, bool toSelectedLayer)
        {
            var item = GetPasteSpecialItems().FirstOrDefault();
            if (item != null)
            {
                Paste(dc, item, toSelectedLayer);
            }
        }

        /// <summary>
        /// Lets the user choose the format; nothing happens when no format is available or the
        /// dialog is cancelled.
        /// </summary>
        public void PasteSpecial(DrawController dc, bool toSelectedLayer = false)
        {
            var items = GetPasteSpecialItems();
            if (items.Count == 0)
            {
                return;
            }
            var item = dc.UIManager.ShowPasteSpecialDialog(items);
            if (item != null)
            {
                Paste(dc, item, toSelectedLayer);
            }
        }

        /// <summary>
        /// Opens the settings of a copy or paste handler. The handlers that have settings are
        /// offered in a menu at the mouse position, named by their summaries; nothing opens when no
        /// handler has settings.
        /// </summary>
        public void OpenSettings(DrawController dc)
        {
            var handlers = mCopyers.Cast<ICopyPaste>().Concat(mPasters).Where(x => x.Settings != null).ToList();
            if (handlers.Count == 0)
            {
                return;
            }

            var menu = new System.Windows.Controls.ContextMenu
            {
                Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint,
            };
            foreach (var handler in handlers)
            {
                var item = new System.Windows.Controls.MenuItem { Header = handler.SupportFormatsSummary };
                item.Click += (sender, e) =>
                {
                    try
                    {
                        handler.Settings?.Invoke(dc);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log(this, ex.ToString());
                        dc.UIManager.ShowErrorMessage(ex);
                    }
                };
                menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        private void Paste(DrawController dc, PasteSpecialItem item, bool toSelectedLayer)
        {
            try
            {
                item.Paster.Paste(dc, item.Index, toSelectedLayer);
            }
            catch (Exception e)
            {
                DebugLog.Log(this, e.ToString());
                dc.UIManager.ShowErrorMessage(e);
            }
        }

        /// <summary>
        /// A format is looked up by the ID its handler gives; a handler that has no ID for it falls
        /// back to the format name.
        /// </summary>
        private static bool IsAvailable(IPaster paster, SupportClipboardFormat format)
        {
            try
            {
                var id = paster.GetClipboardId(format.ClipboardFormat);
                if (id != 0)
                {
                    return ClipboardUtility.IsClipboardFormatAvailable(id);
                }
                return System.Windows.Forms.Clipboard.ContainsData(format.ClipboardFormat);
            }
            catch (Exception e)
            {
                DebugLog.Log(typeof(CopyPasteManager), e.ToString());
                return false;
            }
        }
    }
}
