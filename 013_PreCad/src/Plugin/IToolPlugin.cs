/*
 * Contract for a drawing tool plugin. Only Icon, ToolCategory and Initialize must be implemented;
 * every other member has a default body. A tool overrides just the events it handles. The defaults
 * do nothing or return false, null, zero or an empty array, and treat every shape as selectable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.PropertyEditor;

namespace PreCad.Plugin
{
    public interface IToolPlugin : IPlugin
    {
        Bitmap Icon { get; }
        ToolCategory ToolCategory { get; }
        void Initialize(IToolPluginHost host);
        /// <summary>
        /// Passed to the tool manager together with the display name and icon when the tool is
        /// registered.
        /// </summary>
        string ToolTip => "";
        void OnActivating() { }
        void OnActivated() { }
        void OnDeactivating() { }
        void OnDeactivated() { }
        void OnPeriodicUpdate() { }
        bool IsCancelable => false;
        bool OnCancel() => false;
        bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) => false;
        bool OnProcessCountChanged(int oldValue, int newValue) => false;
        bool OnRButtonUp(CadPoint p, ModifierKey key) => false;
        bool IsShapeSelectable(CadShape shape) => true;
        string GetCouldNotSelectMessage(CadShape shape) => null;
        bool OnPreSelectShape(CadPoint p, ButtonAction buttonAction, ModifierKey key) => false;
        bool OnSelectSingleShape(ShapePosition shapePosition, CadPoint p) => false;
        bool OnSelectMultipleShapes(List<ShapePosition> captured) => false;
        bool OnShapeSelected(CadPoint p) => false;
        void GetContextMenuItems(IList<ContextMenuItem> menus) { }
        ContextMenuAction[] GetContextMenuActions() => Array.Empty<ContextMenuAction>();
        int NumHandle() => 0;
        HandlePoint GetHandle(int i) => null;
        void OnSetShapeAttribute(int id, object attrValue) { }
        void OnCurrentLayerChanged() { }
        void OnNotifyChanged(NotifyMessage message, NotifyArgs args) { }
    }
}
