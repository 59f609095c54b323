/*
 * Flags for a point: none, support, restrict, or selecting a line, circle or text.
 */
using PreCad;
using PreCad.Tool;
using CadMath2D;
using PreCad.Shape;
using PreCad.Tool.Helper;
using PreCad.Script;
using PreCad.Document;

namespace Scripting.JwExtTrans.Commands {
    internal enum PointFlag {
        None,
        Support,
        Restrict,
        SelLine,
        SelCircle,
        SelText
    }
}
