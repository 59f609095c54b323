/*
 * A modify command that removes the shape at its stored position through the draw controller and
 * adds nothing to the selection list.
 */
using PreCad.Shape;
using PreCad.Document;
using System.Collections.Generic;
using PreCad.ViewModel;
using PreCad.Tool.Helper;

namespace PreCad.Tool;

public class RemoveShapeCommand : ModifyCommand
{
	public ShapePosition Target { get; }
	public RemoveShapeCommand(ShapePosition target)
	{
		Target = target;
	}
	internal override void DoUpdate(DrawController dc, List<HitShape> selectedShapes)
	{
		dc.RemoveShape(Target);
	}
}
