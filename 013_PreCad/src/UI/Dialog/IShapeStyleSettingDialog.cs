/*
 * Exchanges a ShapeStyle with a style setting dialog through a setter and a getter.
 */
using PreCad.Shape.Style;

namespace PreCad.UI.Dialog {
    interface IShapeStyleSettingDialog {
        void SetShapeStyle(ShapeStyle style);
        void GetShapeStyle(ShapeStyle style);
    }
}
