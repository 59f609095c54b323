using CadMath2D;
using ExchangePng;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using System.Drawing;
using Xunit;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 001_ExchangePng: Save As .png: PluginFileWriter.PreProcess shows ExportPngDialog, whose choices
	/// go to the plug-in's module setting; CadDocument.Save then runs ExportPng.ExportFile, which renders the paper
	/// or the print area through IExportPluginHost.CreateBitmap (DocumentViewModel.CreateBitmap ->
	/// DocumentHelper.CreateBitmap). The dialog is WPF: the tests put its choices into the module setting.
	/// </summary>
	[Collection("Document")]
	public class ExchangePngTests
	{
		private static readonly Color Red = Color.FromArgb(255, 255, 0, 0);
		private static readonly Color Blue = Color.FromArgb(255, 0, 0, 255);

		private static PolylineShape Square(double left, double bottom, double size, int color)
		{
			var p = new PolylineShape { IsClosed = true };
			p.AddPoints(new[] { new CadPoint(left, bottom), new CadPoint(left + size, bottom), new CadPoint(left + size, bottom + size), new CadPoint(left, bottom + size) });
			p.FillStyle = FillStyle.CreateSolidFillStyle(color);
			return p;
		}

		private static Bitmap Save(TempDir dir, string name, int dpi, bool transparent, bool printAreaOnly)
		{
			var host = ImageExportHost.Create(new ExportPng());
			var setting = host.GetModuleSetting();
			setting.PutInt("Dpi", dpi);
			setting.PutBoolean("BackgroundTransparent", transparent);
			setting.PutBoolean("PrintAreaOnly", printAreaOnly);
			setting.PutBoolean("Smoothing", false);
			CadDocument.GetInstance().Save(host, dir[name]);
			using var file = new Bitmap(dir[name]);
			return new Bitmap(file);
		}

		/// <summary>
		/// The paper (A4, 297 x 210, centred on the origin) at 127 dpi = 5 pixels a millimetre, on a transparent
		/// background: a red square right of and above the centre, a blue one left of and below it. Then the print
		/// area (40 x 40 round (60, 60)) on white: the red square only.
		/// </summary>
		[Fact]
		public void SaveAsPngDrawsThePaperOrThePrintArea()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			pm.NewDocument();
			pm.CurrentPage = pm.AddNewPage();
			var shapes = pm.Sheets[0].GetShapes(pm.Layers[0]);
			shapes.Add(Square(50, 50, 20, unchecked((int)0xFFFF0000)));
			shapes.Add(Square(-70, -70, 20, unchecked((int)0xFF0000FF)));

			using (var paper = Save(dir, "paper.png", 127, true, false))
			{
				Assert.Equal((1485, 1050), (paper.Width, paper.Height));
				// Paper (x, y) is pixel ((x + 148.5) * 5, (105 - y) * 5).
				Assert.Equal(Red, paper.GetPixel(1042, 225));
				Assert.Equal(Blue, paper.GetPixel(442, 825));
				Assert.Equal(0, paper.GetPixel(742, 525).A);
			}

			scope.Document.PrintInfo.PrintCenter = new CadPoint(60, 60);
			scope.Document.PrintInfo.PrintPaperSize = new CadSize(40, 40);
			using (var area = Save(dir, "area.png", 127, false, true))
			{
				Assert.Equal((200, 200), (area.Width, area.Height));
				Assert.Equal(Red, area.GetPixel(100, 100));
				Assert.Equal(Color.FromArgb(255, 255, 255, 255), area.GetPixel(10, 10));
			}
		}

		/// <summary>
		/// What PluginManager.LoadPlugins reads of the DLL's IPreCadPluginInfo class (without it the DLL is skipped):
		/// its name, the product name, which is the key of the plug-in's settings.
		/// </summary>
		[Fact]
		public void PluginInfoLoads()
		{
			Assert.Equal("ExchangePng", ((IPreCadPluginInfo)new PluginInfo()).PluginName);
		}
	}
}
