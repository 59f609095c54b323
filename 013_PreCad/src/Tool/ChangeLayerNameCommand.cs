/*
 * A modify command that asks the document view model to rename the stored layer to the stored
 * name; it leaves the selected-shape list untouched.
 */
using System.Collections.Generic;
using PreCad.Tool.Helper;
using PreCad.Document;
using PreCad.ViewModel;


namespace PreCad.Tool;

public class ChangeLayerNameCommand : ModifyCommand
{
	public CadLayer Layer { get; }
	public string Name { get; }
	public ChangeLayerNameCommand(CadLayer layer, string name)
	{
		Layer = layer;
		Name = name;
	}
	internal override void DoUpdate(DrawController dc, List<HitShape> selectedShapes)
	{
		dc.DocumentViewModel.ChangeLayerName(Layer, Name);
	}
}
