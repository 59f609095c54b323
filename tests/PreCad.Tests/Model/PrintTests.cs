using PreCad.Print;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// The pages to print: the print dialog hands its mode and page range ("1-3,5") to
	/// PrintController.SetupPrintPageIndexList, and PrintPage prints PrintPageIndexList in order.
	/// </summary>
	[Collection("Document")]
	public class PrintTests
	{
		[Fact]
		public void PageRangeChoosesThePagesToPrint()
		{
			using var scope = new DocumentScope();
			var doc = scope.Document;
			doc.NewDocument();
			for (int i = 0; i < 5; i++)
			{
				doc.PageManager.AddNewPage();
			}
			doc.PageManager.CurrentPage = doc.PageManager.Pages[3];
			var pc = new PrintController(doc);

			Assert.True(pc.SetupPrintPageIndexList(PrintPageMode.SelectedPages, "1-3,5"));
			Assert.Equal(new[] { 0, 1, 2, 4 }, pc.PrintPageIndexList);
			Assert.False(pc.SetupPrintPageIndexList(PrintPageMode.SelectedPages, "1-3 5"));
			pc.SetupPrintPageIndexList(PrintPageMode.SelectedPages, "６-４,２,９");
			Assert.Equal(new[] { 5, 4, 3, 1 }, pc.PrintPageIndexList);
			pc.SetupPrintPageIndexList(PrintPageMode.CurrentPage, "");
			Assert.Equal(new[] { 3 }, pc.PrintPageIndexList);
			pc.SetupPrintPageIndexList(PrintPageMode.SelectedPages, "2,x");
			Assert.Equal(Enumerable.Range(0, 6), pc.PrintPageIndexList);
		}
	}
}
