using CadMath2D;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using Standard;
using Xunit;
using static PreCad.Tests.Plugins.Geo;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 005_Standard's measuring tools. The dimension tools (Angle2Line, ArcDimension, LineDimension)
	/// build their option panel's WPF tolerance control when they are made, so they cannot be made here; the
	/// dimension shapes they make are tested with the program's shapes.
	/// </summary>
	[Collection("Document")]
	public class StandardMeasureTests
	{
		[Fact]
		public void MeasureAreaShowsLengthAndAreaOfTheDoubleClickedPolygon()
		{
			using var t = new ToolScope(new MeasureAreaTool());
			t.Host.DoubleClick(P(0, 0));
			t.Host.Move(P(10, 0));
			t.Host.DoubleClick(P(10, 0));
			t.Host.Move(P(10, 10));
			t.Host.DoubleClick(P(10, 10));
			t.Host.RightClick(P(10, 10));

			Assert.Equal($"Length : {20 + Math.Sqrt(200)}\nArea : 50", t.Option<OptionItemText>("Info").Value);
			// A measurement only: nothing is added to the drawing.
			Assert.Empty(t.Shapes);
		}

		[Fact]
		public void MeasureShapeTotalsThePickedShapes()
		{
			using var t = new ToolScope(new MeasureShapeTool());
			var line = t.Add(Line(0, 0, 30, 40));
			var square = new PolylineShape();
			square.AddPoints(new[] { P(0, 0), P(10, 0), P(10, 10), P(0, 10) });
			square.IsClosed = true;
			t.Add(square);
			t.Pick(line, P(15, 20));
			t.Pick(square, P(10, 5));

			Assert.Equal("Length : 90\nArea : 100", t.Option<OptionItemText>("Info").Value);
		}

		[Fact]
		public void MeasureCoordinateListsThePointsFromTheFirstPick()
		{
			// OnActivated sets a tooltip on a WPF control (GetOptionItemControl): only OnActivating runs.
			using var t = new ToolScope(new MeasureCoordinateTool(), activate: false);
			t.Host.Plugin.OnActivating();
			t.Host.Click(P(10, 10));
			t.Host.Click(P(15, 10));
			t.Host.Move(P(10, 13));

			// Relative to the first pick, which stands for reference point 1 (0, 0).
			Assert.Equal("5.00, 0.00" + Environment.NewLine, t.Option<OptionItemText>("Memo").Value);
			Assert.Equal("0.00, 3.00", t.Option<OptionItemText>("Info").Value);
			// The picks are marked (not added to the drawing): label A and a marker per point.
			Assert.Equal("A", Assert.Single(t.Host.ModifyCommands.Select(c => c.GetNewShape()).OfType<TextShape>()).Text.Split('\n')[^1]);
			Assert.Equal(2, t.Host.ModifyCommands.Select(c => c.GetNewShape()).OfType<MarkerShape>().Count());
		}
	}
}
