using CadMath2D;
using PreCad.Shape.Helpers;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// Text variables: a print context carries the document's VariableManager, and
	/// ShapeHelper.ConvertToPrintText (what TextShape draws and TextCopyer copies) expands them for the
	/// sheet being printed.
	/// </summary>
	[Collection("Document")]
	public class VariableTests
	{
		[Fact]
		public void PrintedTextGetsPageSheetAndDollarValues()
		{
			using var scope = new DocumentScope();
			var doc = scope.Document;
			var pm = doc.PageManager;
			doc.NewDocument();
			pm.AddNewPage();
			pm.AddNewPage();
			pm.Pages[1].Title = "Plan";
			pm.CurrentPage = pm.Pages[1];
			var sheet = pm.CreateNewSheet("Detail");
			sheet.SetScale(0.5, true);
			var d = DrawContext.CreatePrintDC(doc.VariableManager, new CadRect(0, 0, 100, 100));
			d.Sheet = sheet;

			var printed = ShapeHelper.ConvertToPrintText(d, "${PageTitle} ${PageNumber}/${PageCount} ${SheetName} ${SheetScale} ${$}5 $x ${Unknown}");

			Assert.Equal("Plan 2/3 Detail 1:2 $5 $x Unknown", printed);
			Assert.Equal("${PageTitle}", ShapeHelper.ConvertToPrintText(DrawContext.CreateDrawDC(), "${PageTitle}"));
		}
	}
}
