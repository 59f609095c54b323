/*
 * Round-trips a document through the .pcad archive. The test builds two pages (a sample drawing
 * and a page-title text), custom paper, grid and print settings, and writes them twice through
 * Archive.Write. It then empties the document and reads the archive back through Archive.Read,
 * comparing page titles, the current page, each page's drawing file text, the settings, and image
 * and text contents. Write stages an index, every page's drawing file and each page's media in a
 * temporary folder and zips it. Read extracts the zip, reads the index, copies media, imports
 * pages in index order, then applies settings, selects the page and checks the version.
 */
using System.ComponentModel;
using System.IO.Compression;
using System.Reflection;
using CadMath2D;
using PreCad.Document;
using PreCad.Document.Serialize;
using PreCad.Shape;
using PreCad.Snap;
using PreCad.Utility;
using PreCad.ViewModel;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// The native archive (.pcad). PreCadArchiveWriter/Reader reach the document only
	/// through DrawController (WPF), so <see cref="Archive"/> takes their steps, in their order, on the
	/// document itself.
	/// </summary>
	[Collection("Document")]
	public class ArchiveTests
	{
		[Fact]
		public void ArchiveKeepsPagesShapesMediaPaperGridAndPrintSettings()
		{
			// DocumentScope empties the shared document now and again on dispose; TempDir deletes
			// the folder holding the archive and its .bak.
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var doc = scope.Document;
			var pm = doc.PageManager;
			doc.NewDocument();
			pm.CurrentPage!.Title = "Cover";
			SampleDrawing.Fill(pm);
			doc.SetPageDirty();
			var plan = pm.AddNewPage();
			plan.Title = "Plan";
			pm.CurrentPage = plan;
			// The placeholder goes onto the second page as literal text; the later comparison of
			// drawing files expects it back exactly as written.
			pm.Sheets[0].GetShapes(pm.Layers[0]).Add(new TextShape { Text = "${PageTitle}", P0 = new CadPoint(1, 2) });
			doc.SetPageDirty();
			doc.PaperSize = PaperSizeManager.GetPaperSize(new CadSize(297, 420));
			doc.Grid.Set(new Grid { GridSizeOnPaper = 5, GridDiv = 4, Origin = new CadPoint(10, 20), Angle = 30, IsScaled = true });
			doc.PrintInfo.Set(new PrintInfo { PrintCenter = new CadPoint(100, 50), PrintPaperSize = new CadSize(210, 297), PrintScale = 2 });
			var path = dir["drawing.pcad"];

			Archive.Write(doc, path);
			// The second write finds an archive already at path, and the assertion below expects a
			// path + ".bak" file beside it.
			Archive.Write(doc, path);
			// Taken after Write, whose SaveCurrentPage put the current page's shapes into its
			// drawing file, so these texts are what the archive holds.
			var pageTexts = pm.Pages.Select(p => File.ReadAllText(pm.GetDrawingFullPath(p))).ToList();
			Assert.False(doc.IsDocumentDirty);
			Assert.True(File.Exists(path + ".bak"));
			using (var zip = ZipFile.OpenRead(path))
			{
				// The sample ImageShape's bytes must appear as a .png entry under media/.
				Assert.Contains(zip.Entries, e => e.FullName.StartsWith("media/") && e.FullName.EndsWith(".png"));
			}

			// Reset as CadDocument.Load does before the reader, with defaults for grid, print and
			// paper, so the asserted values can only come from the archive.
			doc.ClearDocument();
			doc.PageManager.NewDocument();
			doc.Grid.Set(new Grid());
			doc.PrintInfo.Set(new PrintInfo());
			doc.PaperSize = PaperSizeManager.PapaerSize_A4;
			Archive.Read(doc, path);

			Assert.Equal(new[] { "Cover", "Plan" }, pm.Pages.Select(p => p.Title));
			// The second page was current when written, so the index's selected page index must
			// bring it back as current.
			Assert.Same(pm.Pages[1], pm.CurrentPage);
			Assert.Equal(pageTexts, pm.Pages.Select(p => File.ReadAllText(pm.GetDrawingFullPath(p))));
			Assert.Equal(PaperSizeManager.GetPaperSize(new CadSize(297, 420)), doc.PaperSize);
			Assert.Equal((5.0, 4, 10.0, 20.0, 30.0, true), (doc.Grid.GridSizeOnPaper, doc.Grid.GridDiv, doc.Grid.Origin.X, doc.Grid.Origin.Y, doc.Grid.Angle, doc.Grid.IsScaled));
			Assert.Equal((100.0, 50.0, 210.0, 297.0, 2.0), (doc.PrintInfo.PrintCenter.X, doc.PrintInfo.PrintCenter.Y, doc.PrintInfo.PrintPaperSize.Width, doc.PrintInfo.PrintPaperSize.Height, doc.PrintInfo.PrintScale));
			// The sample drawing sits on the first page, so it is made current before its shapes
			// are read.
			pm.CurrentPage = pm.Pages[0];
			var shapes = pm.Sheets[0].GetShapes(pm.Layers[0]);
			Assert.Equal(SampleDrawing.ImageBytes, shapes.OfType<ImageShape>().Single().Bytes);
			Assert.Equal(SampleDrawing.TextWithEscapes, shapes.OfType<TextShape>().Single().Text);
		}
	}

	/// <summary>
	/// PreCadArchiveWriter.Write and PreCadArchiveReader.Read step by step, with the document in place of
	/// DrawController.DocumentViewModel.Document (all they take from DrawController).
	/// </summary>
	internal static class Archive
	{
		/// <summary>
		/// MirrorFile hands the callback a temporary file name and the zip is created there, not
		/// written straight to path.
		/// </summary>
		public static void Write(CadDocument document, string path)
		{
			FileController.MirrorFile(path, true, tmpFileName =>
			{
				// Flushes the current page into its drawing file first; without it the copies
				// below would miss its latest shapes.
				document.PageManager.SaveCurrentPage();
				using TemporaryFolder temporaryFolder = new();
				string zipTargetPath = Path.Combine(temporaryFolder.FullPath, "ziptmp");
				Directory.CreateDirectory(zipTargetPath);

				// WriteIndexFile
				new PreCadIndexWriter(document).Write(Path.Combine(zipTargetPath, "index"));

				// WritePages
				foreach (var page in document.PageManager.Pages)
				{
					// Each drawing file lands at the zip root under its DrawingName, the name the
					// index lists and Read looks up.
					File.Copy(document.PageManager.GetDrawingFullPath(page), Path.Combine(zipTargetPath, page.DrawingName!), true);
				}

				// WriteMedia
				var manager = document.PageManager.MediaManager;
				// Media items are paths relative to this base folder and keep those relative paths
				// inside the zip, which is where the media/ entries come from.
				string baseDir = manager.GetBaseFolder()!;
				foreach (var page in document.PageManager.Pages)
				{
					foreach (var item in manager.GetMediaSet(page.DrawingName!))
					{
						FileUtility.CreateDirAndCopyFile(Path.Combine(baseDir, item), Path.Combine(zipTargetPath, item));
					}
				}

				ZipFile.CreateFromDirectory(zipTargetPath, tmpFileName);
				// Cleared only after the zip exists; an exception earlier leaves the document
				// dirty.
				document.IsDocumentDirty = false;
			});
		}

		/// <summary>
		/// CadDocument.Load clears the document and starts a new one before the reader runs; the caller
		/// does that.
		/// </summary>
		public static void Read(CadDocument doc, string path)
		{
			using TemporaryFolder fileController = new();
			var tmpFolder = fileController.FullPath;
			// Overwrites files of the same name in the fresh temporary folder.
			ZipFile.ExtractToDirectory(path, tmpFolder, true);

			PreCadIndexReader indexReader = new();
			// The index comes first: it gives the page list, format version, selected page index
			// and settings used below.
			indexReader.Read(Path.Combine(tmpFolder, "index"));

			// ReadMedia
			string mediaFolder = Path.Combine(tmpFolder, "media");
			// An archive with no media folder skips the copy.
			if (Directory.Exists(mediaFolder))
			{
				FileUtility.DirectoryCopy(mediaFolder, doc.PageManager.MediaManager.GetMediaFolder());
			}

			// ReadContents
			if (indexReader.Pages.Count == 0)
			{
				// An index listing no pages is an error; no page is imported.
				throw new Exception($"Unknown error. No contents. Version {indexReader.Version}");
			}
			CadPage? currentPage = null;
			for (int i = 0; i < indexReader.Pages.Count; i++)
			{
				CadPage p = indexReader.Pages[i];
				// The page's drawing name is resolved through the reader's guard, so a name that
				// leaves tmpFolder throws here.
				string drawingPath = GetPathInFolder(tmpFolder, p.DrawingName!);
				// A new reader for each page, so one page's sheets and layers do not carry into
				// the next.
				PreCadReader reader = new(doc.PageManager);
				doc.ImportPage(p.Title!, page =>
				{
					reader.Read(drawingPath);
					// The reader's sheets and layers are appended to the imported page, and its
					// current sheet and layer are taken over.
					doc.PageManager.Sheets.AddRange(reader.Sheets);
					doc.PageManager.Layers.AddRange(reader.Layers);
					doc.PageManager.CurrentSheet = reader.CurrentSheet;
					doc.PageManager.CurrentLayer = reader.CurrentLayer;
					// Duplicate names read from the file get bracketed suffixes, e.g. sheets "A",
					// "A" become "A", "A[1]".
					DocumentHelper.NormalizeSheets(doc.PageManager, SheetsNormalizeMode.AddSuffixNumber);
					DocumentHelper.NormalizeLayers(doc.PageManager, LayersNormalizeMode.AddSuffixNumber);
					// Version 1 archives carry settings in the page file, applied page by page
					// here.
					if (indexReader.Version == 1)
					{
						reader.ApplySettingsForV1(doc);
					}
					// Remembers the page at the selected index; if no index matches, currentPage
					// stays null.
					if (i == indexReader.SelectedPageIndex)
					{
						currentPage = page;
					}
					return true;
				});
			}
			// Settings and the current page are applied only after every page is imported.
			indexReader.ApplySettings(doc);
			doc.PageManager.CurrentPage = currentPage;

			// Version check
			string[] versions = indexReader.VersionString.Split(".");
			// "1.3" gives major 1 and minor 3; a missing or non-numeric part counts as 0.
			int major = versions.Length > 0 && int.TryParse(versions[0], out var iMajor) ? iMajor : 0;
			int minor = versions.Length > 1 && int.TryParse(versions[1], out var iMinor) ? iMinor : 0;
			// A newer minor version of the same major throws WarningException, but only after the
			// document is fully loaded.
			if (major == PreCadFileConst.PRECAD_FILE_MAJOR_VERSION && minor > PreCadFileConst.PRECAD_FILE_MINOR_VERSION)
			{
				throw new WarningException(indexReader.VersionString);
			}
		}

		/// <summary>
		/// The reader's own zip-slip guard (a private static step that needs no DrawController).
		/// </summary>
		public static string GetPathInFolder(string folder, string name)
		{
			// Looks up the reader's private static method by name; the ! means a missing method
			// fails at Invoke.
			var m = typeof(PreCadArchiveReader).GetMethod("GetPathInFolder", BindingFlags.NonPublic | BindingFlags.Static)!;
			try
			{
				return (string)m.Invoke(null, new object[] { folder, name })!;
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				// Unwraps the reflection wrapper so callers see the guard's own exception type.
				throw e.InnerException;
			}
		}
	}
}
