/*
 * Checks that a page survives PageManager's round trip through its drawing file. The tests make a
 * document with two pages and fill the first one. They mark it dirty and switch to the second
 * page, which writes the first. Switching back reads it again. The read-back layers, sheets,
 * current selections, shape kinds in order and styles must equal what was filled in. Writing the
 * page again must reproduce the file byte for byte.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// The page drawing file ("precad_document"): PageManager writes the page it leaves with
	/// PreCadWriter and reads the page it shows with PreCadReader.
	/// </summary>
	public class DrawingFileTests
	{
		[Fact]
		public void PageSwitchWritesAndReadsBackSheetsLayersShapesAndStyles()
		{
			var pm = new PageManager();
			try
			{
				pm.NewDocument();
				var first = pm.AddNewPage();
				var second = pm.AddNewPage();
				pm.CurrentPage = first;
				SampleDrawing.Fill(pm);
				((TextShape)pm.Sheets[0].GetShapes(pm.Layers[0])[5]).TextStyle.IsTextVertical = true;
				first.IsDirty = true;
				pm.CurrentPage = second;
				// The file is read between leaving the page and coming back, so it holds exactly
				// what the switch away wrote.
				var written = File.ReadAllText(pm.GetDrawingFullPath(first));

				pm.CurrentPage = first;

				Assert.StartsWith("filetype(\"precad_document\")", written);
				Assert.Equal(new[] { "Base", "Notes" }, pm.Layers.Select(l => l.Name));
				var notes = pm.Layers[1];
				// These are the values SampleDrawing.Fill gives Notes: hidden, its colour, width
				// 0.5 and dashed. They must come back unchanged.
				Assert.Equal((false, unchecked((int)0xFFFF0000), 0.5f, "dashed"), (notes.Visible, notes.Color, notes.LineWidth, notes.LineType.Name));
				Assert.Equal(new[] { "Main", "Detail" }, pm.Sheets.Select(s => s.Name));
				Assert.Equal((0.5, false), (pm.Sheets[1].GetScale(), pm.Sheets[1].Printable));
				Assert.Same(pm.Sheets[1], pm.CurrentSheet);
				Assert.Same(notes, pm.CurrentLayer);
				var shapes = pm.Sheets[0].GetShapes(pm.Layers[0]);
				// ShortName order follows CreateShapes, so the indices used below (0 line, 1
				// polyline, 4 ellipse, 5 text, 6 group, 11 image) depend on this sequence.
				Assert.Equal(new[] { "L", "P", "C", "A", "C", "T", "G", "S", "B", "Lea", "Bal", "Img", "M", "Pa" }, shapes.Select(s => s.ShortName));
				Assert.Equal(new[] { "Dim", "Rad", "Dia", "Ang", "ADim" }, pm.Sheets[1].GetShapes(notes).Select(s => s.ShortName));
				var line = (LineShape)shapes[0];
				Assert.Equal((unchecked((int)0xFFFF0000), 0.35f, "center", ArrowType.FilledArrow), (line.LineStyle.Color, line.LineStyle.Width, line.LineStyle.LineType.Name, line.EndArrowStyle.ArrowType));
				Assert.True(((PolylineShape)shapes[1]).LineStyle.IsTypeByLayer);
				Assert.IsType<LinearGradient>(((CircleShape)shapes[4]).FillStyle.FillColor);
				Assert.Equal((SampleDrawing.TextWithEscapes, true), (((TextShape)shapes[5]).Text, ((TextShape)shapes[5]).TextStyle.IsTextVertical));
				Assert.Equal(2, ((GroupShape)shapes[6]).Shapes.Count);
				Assert.Equal(SampleDrawing.ImageBytes, ((ImageShape)shapes[11]).Bytes);
				var arcDim = (ArcDimensionShape)pm.Sheets[1].GetShapes(notes)[4];
				Assert.Equal((10.0, 14.0, 20.0, 100.0), (arcDim.ArcRadius, arcDim.Radius, arcDim.StartAngle, arcDim.SweepAngle));

				// Whatever a shape or style reads back is written again the same way.
				pm.SavePage(first, true);
				Assert.Equal(written, File.ReadAllText(pm.GetDrawingFullPath(first)));
			}
			finally
			{
				// Runs even when an assertion fails, so later tests start from a PageManager with
				// no pages left over.
				pm.ClearAllPages();
			}
		}

		[Fact]
		public void ConstructionLinesKeepTheirOwnLineType()
		{
			var pm = new PageManager();
			try
			{
				pm.NewDocument();
				var first = pm.AddNewPage();
				var second = pm.AddNewPage();
				pm.CurrentPage = first;
				// One line is not a construction line and two are, each with a different line
				// type. The test checks that the flag and the type come back together for each
				// line.
				var lines = new[] { (LineTypeManager.LineTypeCenter, false), (LineTypeManager.LineTypeDot, true), (LineTypeManager.LineTypeDashed, true) };
				foreach (var (type, construction) in lines)
				{
					pm.Sheets[0].GetShapes(pm.Layers[0]).Add(new LineShape { P1 = new CadPoint(10, 0), LineStyle = new LineStyle { LineType = type, IsConstruction = construction } });
				}
				// The page is marked dirty and then left and revisited, so the lines are written
				// and read back like any other shape.
				first.IsDirty = true;
				pm.CurrentPage = second;
				pm.CurrentPage = first;

				var back = pm.Sheets[0].GetShapes(pm.Layers[0]).Cast<LineShape>().Select(l => (l.LineStyle.LineType.Name, l.LineStyle.IsConstruction));
				Assert.Equal(lines.Select(l => (l.Item1.Name, l.Item2)), back);
			}
			finally
			{
				pm.ClearAllPages();
			}
		}
	}
}
