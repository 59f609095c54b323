/*
 * Adapts an IEditCopyPlugin to the ICopyer contract. Formats, summary and copy pass straight to
 * the plugin, and PluginCopyPasterBase supplies the host services the plugin can call. Copy hands
 * the plugin only the shapes and bounds, not the DrawController.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;

namespace PreCad.CopyPaste
{
    class PluginCopyer : PluginCopyPasterBase, IEditCopyPluginHost, ICopyer
    {
        public IEditCopyPlugin Plugin { get; }

        public PluginCopyer(IEditCopyPlugin plugin, PluginDllInfo pluginDllInfo)
            : base(pluginDllInfo)
        {
            Plugin = plugin;
        }

        public SupportClipboardFormat[] SupportFomats => Plugin.SupportFomats;

        public string SupportFormatsSummary => Plugin.SupportFormatsSummary;

        /// <summary>
        /// Returns a wrapper only when the plugin has a settings action, so null still means the
        /// handler has no settings.
        /// </summary>
        public Action<ViewModel.DrawController>? Settings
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

        /// <summary>
        /// Fits the plugin's parameterless settings action to Action&lt;DrawController&gt;; the
        /// controller argument is ignored.
        /// </summary>
        private void SettingsAction(ViewModel.DrawController dc)
        {
            Plugin.Settings?.Invoke();
        }

        public void Copy(DrawController dc, Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds)
        {
            Plugin.Copy(layerShapesMap, bounds);
        }
    }
}
