using System;
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Tool;
using HitShape = PreCad.Tool.Helper.HitShape;
using PreCad.UI.ToolControl;

// プラグイン側から、ツールプラグインの操作に必要なプログラム本体の機能群を定義しています。
// このインターフェースオブジェクトは IToolPlugin.Initialize で渡され、ツールが有効な間だけ使用できます。

namespace PreCad.Plugin
{
    /// <summary>
    /// What a tool plug-in may use of its host tool (PluginTool). Coordinates are paper
    /// coordinates; values typed by the user are document units, converted with DocToPaper.
    /// </summary>
    public interface IToolPluginHost : IPluginHost, IDocumentInfo, IImageCreator
    {
        //--------------------- ツールの状態 ---------------------
        /// <summary>Shapes picked while IsSelectMode is on, with the picked point.</summary>
        List<HitShape> SelectedShapes { get; }

        /// <summary>Pending edits; drawn as a preview and committed by UpdateShape.</summary>
        List<ModifyCommand> ModifyCommands { get; }

        /// <summary>Clicks go to shape selection instead of OnSetPoint while on.</summary>
        bool IsSelectMode { get; set; }

        /// <summary>Step of the current operation; counts up on each button release.</summary>
        int ProcessCount { get; set; }

        /// <summary>Which shapes a pick may select.</summary>
        SelectType SelectType { get; set; }

        /// <summary>Temporary guide shape drawn over the drawing, never stored.</summary>
        CadShape? UIShape { get; set; }

        /// <summary>Draws UIShape in the thin bone style.</summary>
        bool IsUIShapeBone { get; set; }

        bool IsNewShapeSnappable { get; set; }
        bool IsSnapEnable { get; set; }
        bool IsHandleVisible { get; set; }
        bool IsShapeControlLineVisible { get; set; }
        ShiftKeyMode ShiftKeyMode { get; set; }

        /// <summary>Grid angle in degrees.</summary>
        double GridAngle { get; }

        CadLayer CurrentLayer { get; }
        Sheet CurrentSheet { get; }
        IReadOnlyList<CadLayer> Layers { get; }

        //--------------------- 図形の操作 ---------------------
        /// <summary>The new shape held by ModifyCommands[0]; with create, one is made when there is none.</summary>
        T? GetNewShape<T>(bool create = false, Action<T>? init = null) where T : CadShape, new();

        /// <summary>Commits ModifyCommands as one undo step and clears them.</summary>
        void UpdateShape();

        /// <summary>Discards pending edits and returns to the first step.</summary>
        void ResetProcess(bool clearSelection = true);

        void ApplyAttributes(CadShape shape, params int[] attrs);
        object? GetShapeAttribute(int id);
        void ApplyDimensionShapeOptions(DimensionShapeBase shape, DimensionShapeOptions options);

        CadRect GetTrackingRectangle();
        int HitTestHandle(CadPoint p);
        CadPoint GetRestrictedPoint(CadPoint p0, CadPoint p1, double length, bool isLength, double angle, bool isAngle);

        List<ShapePosition> CaptureAllShapes(Func<CadShape, bool> filter);
        List<ShapePosition> CaptureShapesByRectangle(CadRect r, bool whole, Func<CadShape, bool> filter);
        EnumLayerOrder GetHitTestOrder();
        bool EnumLayer(EnumLayerOrder order, Func<CadLayer, bool, bool> f);
        IReadOnlyList<CadShape> GetShapes(CadLayer layer);
        bool IsNewLayerNameValid(string name);

        //--------------------- 座標変換 ---------------------
        double DocToPaper(double x, bool enableUnit = true);
        CadPoint DocToPaper(CadPoint p, bool enableUnit = true);
        double DocToPaper(OptionItemDouble item, bool enableUnit = true);
        double PaperToDoc(double x, bool enableUnit = true);
        CadPoint PaperToDoc(CadPoint p, bool enableUnit = true);

        //--------------------- UI ---------------------
        void AddOptionItem(OptionItem item, string title = "", int width = 80, string toolTip = "");
        void AddShapeOptions(ShapeOptions options);
        System.Windows.Controls.Control? GetOptionItemControl(string tag);
        void SetStatusMessage(string setMessage, string selectMessage = "");
        /// <summary>Shows a message in the status bar for the given milliseconds.</summary>
        void SetStatusMessage(string message, int duration);
        void SetErrorMessage(string message);
        void ShowErrorDialog(Exception e);
        void ShowToast(string message);
        void InvalidateView(bool full = true);
        void SetAnchorPoint(CadPoint p);
        void HideAnchorPoint();
        void SetSupportLine(CadPoint p0, CadPoint p1);
        void HideSupportLine();
        void OpenStyleSettingDialog(int styleId);
        bool OpenShapePropertyDialog(CadShape shape);

        ContextCommandMenuItem CreateOkCommandMenuItem();
        ContextMenuAction CreateOkCommandAction(Func<bool>? isEnable, Action? action);
        ContextMenuAction CreateCancelCommandAction(Func<bool>? isEnable, Action? action);
    }
}
