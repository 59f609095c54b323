using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Snap;
using Xunit;

namespace PreCad.Tests.Engine
{
	/// <summary>
	/// Paper, document and grid coordinates. Shapes live in paper mm (Y up); a document length is
	/// paper / sheet scale / unit rate. DrawController.DocToPaper/PaperToDoc (x * scale * rate and its
	/// inverse, for tool options) need the view model; the same conversion runs in
	/// DrawContext.PaperToDoc, which the dimension shapes use for their values, and the grid snap in
	/// SnapFlagManager.GetNearestGridPoint. The dimension text reads Settings.Default (pen table),
	/// hence the collection.
	/// </summary>
	[Collection("Document")]
	public class UnitConversionTests
	{
		private static CadPoint P(double x, double y) => new CadPoint(x, y);

		[Fact]
		public void DimensionShowsItsPaperLengthInTheUnitAtItsSheetScale()
		{
			var sheet = new Sheet("S");
			sheet.SetScale(0.02);   // 1:50
			var d = DrawContext.CreateDrawDC();
			var dim = new DimensionShape();
			dim.P1.Set(P(30, 0));
			dim.DimensionStyle.FormatStyle = new DimensionFormat(3, true, "", "");

			string Measure(UnitOfLength unit, Sheet? s)
			{
				d.Sheet = s;
				dim.GetDimensionStyle().UnitOfLength = unit;
				dim.Invalidate();
				dim.GetExtentWithExtra(d);
				return dim.Text;
			}

			Assert.Equal("1500", Measure(UnitOfLength.Millimeter, sheet));
			Assert.Equal("150", Measure(UnitOfLength.Centimeter, sheet));
			Assert.Equal("1.5", Measure(UnitOfLength.Meter, sheet));
			Assert.Equal("59.055", Measure(UnitOfLength.Inch, sheet));
			// Without a sheet the scale is 1:1.
			Assert.Equal("30", Measure(UnitOfLength.Millimeter, null));
		}

		[Fact]
		public void ScaleChangeMagnifiesTheShapesByTheRatioOfTheScaleItSettlesOn()
		{
			var layer = new CadLayer { Name = "L" };
			var sheet = new Sheet("S");
			var line = new LineShape();
			line.P1.Set(P(10, 4));
			sheet.GetShapes(layer).Add(line);

			// Not forced: the nearest standard scale at or below, 0.03 -> 1:50.
			sheet.SetScale(0.03, false);
			Assert.Equal("1:50", sheet.PaperScale.Name);
			Assert.True(CadPoint.PointEQ(P(0.2, 0.08), line.P1));
			// Forced: the exact value, named by its number.
			sheet.SetScale(0.025);
			Assert.Equal((".025", 0.025), (sheet.PaperScale.Name, sheet.GetScale()));
			Assert.True(CadPoint.PointEQ(P(0.25, 0.1), line.P1));
			sheet.SetPaperScale(PaperScaleManager.GetScale(1));
			Assert.True(CadPoint.PointEQ(P(10, 4), line.P1));

			// A locked sheet keeps its scale and shapes.
			sheet.Editable = false;
			sheet.SetScale(0.5);
			Assert.Equal(1.0, sheet.GetScale());
			Assert.True(CadPoint.PointEQ(P(10, 4), line.P1));
		}

		[Fact]
		public void CanvasIsThePaperWithYTurnedDown()
		{
			Assert.Equal(new System.Drawing.PointF(3, -5), DrawContext.PaperToCanvas(P(3, 5)));
			// Top is the larger paper Y and becomes the canvas rectangle's Y.
			Assert.Equal(new System.Drawing.RectangleF(1, -8, 4, 6), DrawContext.PaperToCanvas(new CadRect(1, 2, 5, 8)));
			Assert.Equal(-30f, DrawContext.PaperToCanvasAngle(30));
		}

		[Fact]
		public void GridSnapRoundsOnTheSubGridTurnedAboutTheGridOrigin()
		{
			var grid = new Grid { GridSizeOnPaper = 10, GridDiv = 2, Origin = P(1, 2), Angle = 30 };
			var rad = CadMath.DegToRad(30);
			// Sub-grid point (2, -1) of spacing 5 in the turned grid.
			var node = P(10, -5).RotatePoint(rad) + P(1, 2);
			var near = node + P(0.8, -1.1).RotatePoint(rad);
			Assert.True(CadPoint.PointEQ(node, SnapFlagManager.GetNearestGridPoint(grid, near)!));

			// No division counts as one; no size gives no grid point.
			grid.GridDiv = 0;
			var main = P(10, 0).RotatePoint(rad) + P(1, 2);
			Assert.True(CadPoint.PointEQ(main, SnapFlagManager.GetNearestGridPoint(grid, main + P(2.9, 0).RotatePoint(rad))!));
			grid.GridSizeOnPaper = 0;
			Assert.Null(SnapFlagManager.GetNearestGridPoint(grid, near));
		}
	}
}
