using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using Xunit;

namespace PreCad.Tests.Engine
{
	/// <summary>
	/// The sheet edits under undo/redo. The ModifyCommands commit through
	/// DrawController.AddShape/InsertShape/ModifyShape/RemoveShape -> DocumentViewModel -> Sheet, and the
	/// undo nodes (UndoAdd/Remove/ModifyShapeNode) turn each edit back by the position the sheet
	/// returned; both ends need the DrawController, so the sheet's returns are checked against what
	/// the nodes do with them.
	/// </summary>
	public class ShapeEditTests
	{
		private static LineShape Line(double x) { var l = new LineShape(); l.P1.Set(new CadPoint(x, 1)); return l; }

		[Fact]
		public void EditsReturnThePositionsTheirUndoRestoresFrom()
		{
			var layer = new CadLayer { Name = "L" };
			var other = new CadLayer { Name = "M" };
			var sheet = new Sheet("S");
			var (a, b, c) = (Line(1), Line(2), Line(3));
			foreach (var s in new[] { a, b, c }) sheet.InsertShape(-1, layer, s);
			var m = Line(9);
			sheet.InsertShape(-1, other, m);
			void AssertOrder(params CadShape[] shapes) => Assert.Equal(shapes, sheet.GetShapes(layer));

			// Add -> UndoAddShapeNode removes at the returned index.
			var d = Line(4);
			var pos = sheet.InsertShape(-1, layer, d);
			Assert.Same(d, sheet.RemoveShapeAt(layer, pos));
			AssertOrder(a, b, c);

			// Remove -> UndoRemoveShapeNode inserts back at the returned index, also for the last one.
			foreach (var s in new[] { b, c })
			{
				pos = sheet.RemoveShape(layer, s);
				Assert.Equal(s == b ? 1 : 2, pos);
				Assert.Equal(pos, sheet.InsertShape(pos, layer, s));
				AssertOrder(a, b, c);
			}
			Assert.Equal(-1, sheet.RemoveShape(layer, m));

			// Modify -> UndoModifyShapeNode swaps back in place.
			var b2 = Line(5);
			Assert.Equal(1, sheet.ChangeShape(layer, b, b2));
			AssertOrder(a, b2, c);
			Assert.Equal(1, sheet.ChangeShape(layer, b2, b));
			AssertOrder(a, b, c);
			// A shape gone meanwhile: the new one is appended (DrawController.ModifyShape then records an add at the end).
			Assert.Equal(-1, sheet.ChangeShape(layer, b2, d));
			AssertOrder(a, b, c, d);

			Assert.Equal(new CadShape[] { m }, sheet.GetShapes(other));
		}

		[Fact]
		public void RestoredSheetTakesItsShapesByLayerNameAndKeepsItsScaleWhenLocked()
		{
			// UndoRemoveSheetNode puts a removed sheet back through RenewSheet onto the page's layers
			// as they are now (new objects after a page reload).
			var (l1, l2) = (new CadLayer { Name = "A" }, new CadLayer { Name = "B" });
			var sheet = new Sheet("S", true, false, true);
			sheet.SetScale(0.02);
			var (x, y) = (Line(1), Line(2));
			sheet.InsertShape(-1, l1, x);
			sheet.InsertShape(-1, l2, y);
			sheet.Editable = false;

			var now = new CadLayer { Name = "A" };
			var restored = sheet.RenewSheet(new[] { now, new CadLayer { Name = "C" } });

			Assert.Equal(("S", true, false, false), (restored.Name, restored.Visible, restored.Printable, restored.Editable));
			Assert.Equal(0.02, restored.GetScale());
			Assert.Equal(new CadShape[] { x }, restored.GetShapes(now));
			// The same shape objects, not magnified again.
			Assert.True(CadPoint.PointEQ(new CadPoint(1, 1), x.P1));
		}
	}
}
