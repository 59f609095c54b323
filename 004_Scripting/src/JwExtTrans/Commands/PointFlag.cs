using PreCad;
using PreCad.Tool;
using CadMath2D;
using PreCad.Script.Sketch;
using cv = PreCad.CadView;
using PreCad.Shape;
using PreCad.Clipboard;
using PreCad.Tool.ShapeHitTest;
using PreCad.Tool.Helper;
using PreCad.Script;
using PreCad.Document;
using PreCad.Plotter;

namespace Scripting.JwExtTrans.Commands {
    /// <summary>
    /// Tags a point by its role, either as a helper point or as a pick of a given shape kind.
    /// </summary>
    internal enum PointFlag {
        None,
        Support,
        Restrict,
        SelLine,
        SelCircle,
        SelText
    }
}
