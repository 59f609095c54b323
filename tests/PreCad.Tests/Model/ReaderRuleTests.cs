/*
 * Checks the readers of drawing, index and parts files against hand-written text in a temp folder,
 * and against a real saved drawing that has been cut short. Each test gets a fresh PageManager
 * with a new document, cleared on dispose. ReadDrawing and ReadIndex write the text to a fixed
 * file and run the matching reader. The cases cover accepted versions, how version 1 ids map to
 * names and settings, the error text each reader raises for a wrong file type or a missing
 * fileinfo, a failed page switch that keeps the shown page, and names that escape their folder.
 */
using PreCad.Document;
using PreCad.Document.Serialize;
using PreCad.Parts;
using PreCad.Shape;
using Xunit;
using Resources = PreCad.Properties.Resources;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// What the readers of the drawing, index and parts files accept: versions, file types, damaged
	/// and truncated files, names that point out of their folder.
	/// </summary>
	[Collection("Document")]
	public class ReaderRuleTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance per test, so each test has its own folder and manager.
		/// </summary>
		private readonly TempDir mDir = new();
		private readonly PageManager mPm = new();

		public ReaderRuleTests()
		{
			mPm.NewDocument();
		}

		public void Dispose()
		{
			mPm.ClearAllPages();
			mDir.Dispose();
		}

		/// <summary>
		/// A minimal body that refers to its layer and sheet by name and holds one line shape;
		/// callers prepend filetype and fileinfo.
		/// </summary>
		private const string Contents = """
			contents(layers(layer(name("L"))) sheets(sheet(name("S"))) shapes(sheet("S") layer("L") L(pp(0 0 1 1))))
			settings(currentLayer("L") currentSheet("S"))
			""";

		/// <summary>
		/// Every call writes the same file name, overwriting the previous drawing.
		/// </summary>
		private PreCadReader ReadDrawing(string text)
		{
			var path = mDir["drawing"];
			File.WriteAllText(path, text);
			var reader = new PreCadReader(mPm);
			reader.Read(path);
			return reader;
		}

		private PreCadIndexReader ReadIndex(string text)
		{
			var path = mDir["index"];
			File.WriteAllText(path, text);
			var reader = new PreCadIndexReader();
			reader.Read(path);
			return reader;
		}

		/// <summary>
		/// Only the major version decides. 2.99.0 is read, and fileversion(3) with version 2.12.0
		/// is read too, so the version string wins over fileversion. 3.0.0 or a bare fileversion(3)
		/// is too new, and a fileinfo with neither gives the unknown-version error.
		/// </summary>
		[Theory]
		[InlineData("version(\"2.99.0\")", null)]
		[InlineData("fileversion(3) version(\"2.12.0\")", null)]
		[InlineData("version(\"3.0.0\")", "new")]
		[InlineData("fileversion(3)", "new")]
		[InlineData("appinfo(\"x\")", "unknown")]
		public void DrawingReaderChecksTheMajorVersionOnly(string fileInfo, string? error)
		{
			var text = $"filetype(\"precad_document\")\nfileinfo({fileInfo})\n{Contents}";
			if (error == null)
			{
				var reader = ReadDrawing(text);
				Assert.Single(reader.Sheets[0].GetShapes(reader.Layers[0]));
				return;
			}
			var e = Assert.ThrowsAny<Exception>(() => ReadDrawing(text));
			// StartsWith lets the thrown message carry more text after the resource string.
			Assert.StartsWith(error == "new" ? Resources.Message_ErrorNewVersion : Resources.Message_ErrorUnknownVersion, e.Message);
		}

		[Fact]
		public void Version1DrawingNamesSheetsAndLayersByIdAndCarriesTheDocumentSettings()
		{
			using var scope = new DocumentScope();
			// Version 1 uses numeric ids. The shape under layer(3) lands on L3, the shape under
			// layer(9), an id no layer has, is on neither layer, and currentLayer(3) resolves to
			// that same L3 object.
			var reader = ReadDrawing("""
				filetype("precad_document")
				fileinfo(fileversion(1))
				contents(
					layers(layer(id(7) name("L7")) layer(id(3) name("L3") visible(0)))
					sheets(sheet(id(1) name("S1") scale(0.5)))
					shapes(sheet(1) layer(3) L(pp(0 0 1 1)) layer(9) L(pp(0 0 2 2))))
				settings(currentLayer(3) currentSheet(1) paper(size(420 297)) grid(size(5) div(4)) printInfo(printScale(2)))
				""");
			// Carries the file's paper size, grid and print scale into the scope's document; size
			// 420 by 297 is expected to map to A3.
			reader.ApplySettingsForV1(scope.Document);

			Assert.Equal(new[] { "L7", "L3" }, reader.Layers.Select(l => l.Name));
			Assert.False(reader.Layers[1].Visible);
			Assert.Equal(0.5, reader.Sheets.Single().GetScale());
			Assert.Single(reader.Sheets[0].GetShapes(reader.Layers[1]));
			Assert.Empty(reader.Sheets[0].GetShapes(reader.Layers[0]));
			Assert.Same(reader.Layers[1], reader.CurrentLayer);
			Assert.Same(reader.Sheets[0], reader.CurrentSheet);
			Assert.Equal(PaperSizeManager.PapaerSize_A3, scope.Document.PaperSize);
			Assert.Equal((5.0, 4), (scope.Document.Grid.GridSizeOnPaper, scope.Document.Grid.GridDiv));
			Assert.Equal(2, scope.Document.PrintInfo.PrintScale);
		}

		[Fact]
		public void IndexReaderRefusesNewerArchivesAndReadsVersion1AsOnePage()
		{
			// A 3.x index is refused with exactly the new-version message, and a fileinfo without
			// any version is refused as well.
			var e = Assert.ThrowsAny<Exception>(() => ReadIndex("filetype(\"precad_archive\")\nfileinfo(version(\"3.0.0\"))\ncontents()"));
			Assert.Equal(Resources.Message_ErrorNewVersion, e.Message);
			Assert.ThrowsAny<Exception>(() => ReadIndex("filetype(\"precad_archive\")\nfileinfo(appinfo(\"x\"))\ncontents()"));

			// A version 1 index keeps one title and drawing directly under contents and becomes a
			// single page; a version 2 index lists pages and keeps pageIndex as the selected page.
			var v1 = ReadIndex("filetype(\"precad_archive\")\nfileinfo(fileversion(1))\ncontents(title(\"T\") drawing(\"drawing\"))\nsettings(pageIndex(0))");
			var v2 = ReadIndex("filetype(\"precad_archive\")\nfileinfo(version(\"2.12.0\"))\ncontents(pages(page(title(\"A\") drawing(\"d1\")) page(title(\"B\") drawing(\"d2\"))))\nsettings(pageIndex(1))");

			Assert.Equal((1, "T", "drawing"), (v1.Version, v1.Pages.Single().Title, v1.Pages.Single().DrawingName));
			Assert.Equal((2, 1), (v2.Version, v2.SelectedPageIndex));
			Assert.Equal(new[] { "d1", "d2" }, v2.Pages.Select(p => p.DrawingName));
		}

		[Fact]
		public void FilesOfAnotherTypeOrWithoutFileInfoAreRefused()
		{
			const string drawing = "filetype(\"precad_document\")\nfileinfo(version(\"2.12.0\"))\n" + Contents;
			const string index = "filetype(\"precad_archive\")\nfileinfo(version(\"2.12.0\"))\ncontents(pages())";
			var parts = mDir["parts.pcp"];

			// Each reader prefixes its message with its own kind, so a drawing fed to the index
			// reader reports archive:. A correct filetype without fileinfo gives the not-find
			// message, for parts files too.
			Assert.Equal("archive:unknown file type", Assert.ThrowsAny<Exception>(() => ReadIndex(drawing)).Message);
			Assert.Equal("drawing:unknown file type", Assert.ThrowsAny<Exception>(() => ReadDrawing(index)).Message);
			Assert.Equal("drawing:not find file info", Assert.ThrowsAny<Exception>(() => ReadDrawing("filetype(\"precad_document\")\n" + Contents)).Message);
			Assert.Equal("archive:not find file info", Assert.ThrowsAny<Exception>(() => ReadIndex("filetype(\"precad_archive\")\ncontents(pages())")).Message);
			File.WriteAllText(parts, drawing);
			Assert.Equal("parts:unknown file type", Assert.ThrowsAny<Exception>(() => PartsHelper.ReadPartsFile(new PartsGroup(parts), new List<CadParts>())).Message);
			File.WriteAllText(parts, "filetype(\"precad_parts\")\ncontents()");
			Assert.Equal("parts:not find file info", Assert.ThrowsAny<Exception>(() => PartsHelper.ReadPartsFile(new PartsGroup(parts), new List<CadParts>())).Message);
		}

		[Fact]
		public void TruncatedDrawingIsRefusedAndTheShownPageStays()
		{
			// A full sample drawing is saved on a second page while the first page stays shown,
			// and its file is then cut at several lengths.
			var shown = mPm.AddNewPage();
			var damaged = mPm.AddNewPage();
			mPm.CurrentPage = damaged;
			SampleDrawing.Fill(mPm);
			mPm.SavePage(damaged, true);
			mPm.CurrentPage = shown;
			var path = mPm.GetDrawingFullPath(damaged);
			var text = File.ReadAllText(path);
			var shownSheets = mPm.Sheets;

			foreach (var fraction in new[] { 0.1, 0.3, 0.5, 0.7, 0.9, 0.999 })
			{
				// The length is truncated to an int: a 1000-character file at 0.999 keeps 999
				// characters, so even one missing character must be refused.
				File.WriteAllText(path, text[..(int)(text.Length * fraction)]);
				Assert.ThrowsAny<Exception>(() => mPm.CurrentPage = damaged);
				// A failed switch leaves the same page object current and the same sheets list in
				// place.
				Assert.Same(shown, mPm.CurrentPage);
				Assert.Same(shownSheets, mPm.Sheets);
			}
		}

		[Fact]
		public void NamesInAFileCannotPointOutOfTheirFolder()
		{
			var folder = mDir["extracted"];
			Directory.CreateDirectory(folder);
			// GetPathInFolder combines the name with the folder and throws when the result leaves
			// it. ../extracted2/x starts with the folder's own name but still lies outside.
			Assert.Equal(Path.Combine(folder, "drawing1"), Archive.GetPathInFolder(folder, "drawing1"));
			Assert.ThrowsAny<Exception>(() => Archive.GetPathInFolder(folder, "../drawing1"));
			Assert.ThrowsAny<Exception>(() => Archive.GetPathInFolder(folder, "../extracted2/x"));

			var media = "filetype(\"precad_document\")\nfileinfo(version(\"2.12.0\"))\n" +
				"contents(layers(layer(name(\"L\"))) sheets(sheet(name(\"S\"))) shapes(sheet(\"S\") layer(\"L\") Img(p0(0 0) w(1) h(1) m(\"../../secret.png\"))))";
			// An image whose media name climbs out of the folder makes the whole drawing read fail
			// with an IOException.
			Assert.ThrowsAny<IOException>(() => ReadDrawing(media));
		}
	}
}
