/*
 * A modify command that replaces the shape at a target position with a new shape when the new
 * shape is valid in the current draw context, and selects it on success.
 */
using System.Collections.Generic;
using PreCad.Shape;
using PreCad.Document;
using PreCad.ViewModel;
using PreCad.Tool.Helper;

namespace PreCad.Tool;

public class ModifyShapeCommand : ModifyCommand
{
	public ShapePosition Target { get; }
	CadShape Shape { get; }
	public ModifyShapeCommand(ShapePosition target, CadShape shape)
	{
		Target = target;
		Shape = shape;
	}
	public override PreCad.Shape.CadShape GetNewShape()
	{
		return Shape;
	}
	internal override void DoUpdate(DrawController dc, List<HitShape> selectedShapes)
	{
		if(Shape.IsValid(dc.DrawContext)) {
			if(dc.ModifyShape(Target, Shape)) {
				if( selectedShapes != null ) {
					selectedShapes.Add(new HitShape(Shape, Target.Layer));
				}
			}
		} else {
			// An invalid replacement removes the target instead of storing it, and nothing is
			// added to the selection.
			dc.RemoveShape(Target);
		}
	}
}
