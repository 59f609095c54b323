using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Utility;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PreCad.CopyPaste
{
    /// <summary>
    /// Adapts a plugin paste handler to IPaster. The plugin turns the clipboard data into modify
    /// commands; their new shapes are pasted through the select tool, like the built-in pasters do.
    /// </summary>
    class PluginPaster : PluginCopyPasterBase, IEditPastePluginHost, IPaster
    {
        public IEditPastePlugin Plugin { get; }

        public PluginPaster(IEditPastePlugin plugin, PluginDllInfo pluginDllInfo)
            : base(pluginDllInfo)
        {
            Plugin = plugin;
        }

        public SupportClipboardFormat[] SupportFomats => Plugin.SupportFomats;

        public string SupportFormatsSummary => Plugin.SupportFormatsSummary;

        /// <summary>
        /// A settings action is offered only when the plugin provides one. The DrawController
        /// argument is not passed on to the plugin.
        /// </summary>
        public Action<DrawController>? Settings
        {
            get
            {
                if (Plugin.Settings is not null)
                {
                    return SettingsAction;
                }
                else
                {
                    return null;
                }
            }
        }

        private void SettingsAction(DrawController dc)
        {
            Plugin.Settings?.Invoke();
        }

        public int GetClipboardId(string formatName)
        {
            return Plugin.GetClipboardId(formatName);
        }

        /// <summary>
        /// The plugin receives the raw clipboard bytes of the chosen format as a stream (an empty
        /// stream when the clipboard has none, as some plugins read the clipboard themselves).
        /// Nothing is pasted when the plugin makes no shape.
        /// </summary>
        public void Paste(DrawController dc, int supportFomatIndex, bool toSelectedLayer)
        {
            var formats = SupportFomats;
            if (supportFomatIndex < 0 || supportFomatIndex >= formats.Length)
            {
                return;
            }

            var data = ClipboardUtility.GetClipboardData(GetClipboardId(formats[supportFomatIndex].ClipboardFormat));
            using var stream = new MemoryStream(data ?? Array.Empty<byte>());
            var commands = new List<ModifyCommand>();
            Plugin.OnPaste(supportFomatIndex, stream, commands);

            var shapes = new CadShapeArray(commands.Select(x => x.GetNewShape()).OfType<CadShape>());
            if (shapes.Count == 0)
            {
                return;
            }

            SelectTool tool = ToolManager.GetInstance().GetSelectTool();
            dc.CurrentTool = tool;
            tool.SelectedShapes.Clear();
            tool.PasteShapes(shapes);
        }
    }
}
