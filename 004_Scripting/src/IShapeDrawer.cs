/*
 * Operations for styling, adding, modifying and removing script shapes, plus prompting the user
 * for text input.
 */
using CadMath2D;
using PreCad.Script.Wrapper;

namespace Scripting {
    internal interface IShapeDrawer {
		void ApplyCurrentStyle(PreCad.Script.Wrapper.Shape s);
		void AddShape(Shape shape);
		void ModifyShape(Shape shape,SelectedShape ss);
		void Remove(SelectedShape ss);
		string InputText(string title, string defaultValue, bool isMultiText, int count);
    }
}
