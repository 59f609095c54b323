/*
 * A modify command that inserts its target shape at a stored index through the draw controller. It
 * adds the shape to the selection list only when the insert succeeds and a list is given.
 */
using PreCad.Shape;
using PreCad.Document;
using System.Collections.Generic;
using PreCad.ViewModel;
using PreCad.Tool.Helper;

namespace PreCad.Tool;

public class InsertShapeCommand : ModifyCommand
{
	private int Pos { get; }
	public InsertShapeCommand(int pos, ShapePosition target)
	{
		Pos = pos;
		Target = target;
	}
	public override CadShape GetNewShape()
	{
		return Target.Shape;
	}
	public ShapePosition Target { get; }
	internal override void DoUpdate(DrawController dc, List<HitShape> selectedShapes)
	{
		if(dc.InsertShape(Pos, Target)) {
			selectedShapes?.Add(new HitShape(Target.Shape, Target.Layer));
		}
	}
}
