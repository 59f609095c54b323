/*
 * Checks DocumentHelper.NormalizeSheets and NormalizeLayers on sheets and layers that share a name
 * in one PageManager. None leaves names alone. AddSuffixNumber renames each later duplicate to the
 * next free bracketed number. Unification merges later duplicates into the first sheet or layer of
 * the name, moving their shapes at its scale and redirecting the current sheet and layer. Each
 * test builds on its own PageManager, cleared on Dispose.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// Sheets and layers of one name on a page (an imported page, or pages joined by a plug-in):
	/// DocumentHelper.NormalizeSheets / NormalizeLayers rename them or merge them.
	/// </summary>
	public class NormalizeTests : IDisposable
	{
		private readonly PageManager mPm = new();

		public void Dispose()
		{
			mPm.ClearAllPages();
		}

		private Sheet AddSheet(string name, double scale = 1)
		{
			var s = mPm.CreateNewSheet(name);
			s.SetScale(scale, true);
			mPm.InsertSheet(-1, s);
			return s;
		}

		private CadLayer AddLayer(string name)
		{
			var l = mPm.CreateNewLayer(name);
			mPm.InsertLayer(-1, l);
			return l;
		}

		private static LineShape Line(double length) => new() { P0 = new CadPoint(0, 0), P1 = new CadPoint(length, 0) };

		[Fact]
		public void AddSuffixNumberRenamesLaterDuplicatesOnly()
		{
			foreach (var name in new[] { "A", "B", "A", "A[1]", "A" })
			{
				AddSheet(name);
			}
			var layers = new[] { AddLayer("L"), AddLayer("L") };
			var shape = Line(1);
			mPm.Sheets[4].GetShapes(layers[1]).Add(shape);

			DocumentHelper.NormalizeSheets(mPm, SheetsNormalizeMode.None);
			Assert.Equal(new[] { "A", "B", "A", "A[1]", "A" }, mPm.Sheets.Select(s => s.Name));

			DocumentHelper.NormalizeSheets(mPm, SheetsNormalizeMode.AddSuffixNumber);
			DocumentHelper.NormalizeLayers(mPm, LayersNormalizeMode.AddSuffixNumber);

			// The first "A" stays; the third takes "A[2]" because "A[1]" is taken, and the fifth
			// takes "A[3]".
			Assert.Equal(new[] { "A", "B", "A[2]", "A[1]", "A[3]" }, mPm.Sheets.Select(s => s.Name));
			Assert.Equal(new[] { "L", "L[1]" }, mPm.Layers.Select(l => l.Name));
			// Renaming keeps the layer object, so the shape is still found under the renamed
			// "L[1]".
			Assert.Same(shape, mPm.Sheets[4].GetShapes(mPm.Layers[1]).Single());
		}

		[Fact]
		public void UnificationMovesShapesToTheFirstOfTheNameAtItsScale()
		{
			var a = AddSheet("A");
			var b = AddSheet("B");
			var a2 = AddSheet("A", 0.5);
			var x = AddLayer("X");
			var y = AddLayer("Y");
			var x2 = AddLayer("X");
			a.GetShapes(x).Add(Line(1));
			a2.GetShapes(y).Add(Line(10));
			b.GetShapes(x2).Add(Line(3));
			a.GetShapes(x2).Add(Line(4));
			mPm.CurrentSheet = a2;
			mPm.CurrentLayer = x2;

			DocumentHelper.NormalizeSheets(mPm, SheetsNormalizeMode.Unification);
			DocumentHelper.NormalizeLayers(mPm, LayersNormalizeMode.Unification);

			Assert.Equal(new[] { a, b }, mPm.Sheets);
			Assert.Equal(new[] { x, y }, mPm.Layers);
			// The current sheet a2 and layer x2 were merged away, so the first of each name
			// becomes current.
			Assert.Same(a, mPm.CurrentSheet);
			Assert.Same(x, mPm.CurrentLayer);
			// The length-10 line comes from a2 at scale 0.5 into a at scale 1 and doubles to 20.
			Assert.Equal(20, ((LineShape)a.GetShapes(y).Single()).P1.X, 9);
			// a's own line on x comes first, then the one moved from x2.
			Assert.Equal(new[] { 1.0, 4 }, a.GetShapes(x).Cast<LineShape>().Select(l => l.P1.X));
			Assert.Equal(3, ((LineShape)b.GetShapes(x).Single()).P1.X);
		}
	}
}
