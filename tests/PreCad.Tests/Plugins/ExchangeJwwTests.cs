using System.Text;
using CadMath2D;
using JwwHelper;
using PreCad.Document;
using PreCad.Parts;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using Xunit;
using static PreCad.Tests.Hosts.FileExchangeHost;
using static PreCad.Tests.Model.Argb;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 012_ExchangeJww: Open a Jw_cad drawing (ImportJww through the import host, as FileController.OpenFileAsync runs
	/// it: CadDocument.Load, then the imported page is made current), Save As .jww (ExportJww through the export host:
	/// CadDocument.Save) and import a .jws figure as a part (ImportJwwParts through the program's PluginPartsReader, as
	/// PartsViewModel.ImportFile runs it). The .jww files are made with JwwHelper's writer, the .jws with its archive.
	/// PreProcess only shows the options dialog and stores its two check boxes in the module setting, which the tests
	/// set directly.
	/// </summary>
	[Collection("Document")]
	public class ExchangeJwwTests
	{
		static ExchangeJwwTests()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		private static T Rec<T>(T rec, int group, int layer, int pen = 2) where T : JwwData
		{
			(rec.m_nGLayer, rec.m_nLayer, rec.m_nPenColor) = (group, layer, pen);
			return rec;
		}

		private static JwwSen Line(double x0, double y0, double x1, double y1, int group = 0, int layer = 0, int pen = 2)
			=> Rec(new JwwSen { m_start_x = x0, m_start_y = y0, m_end_x = x1, m_end_y = y1 }, group, layer, pen);

		private static PageManager Open(string path, bool layerNameMatching = false, bool expandLayerGroup = false)
			=> FileExchangeHost.OpenJw(new ExchangeJww.ImportJww(), path, layerNameMatching, expandLayerGroup);

		private static bool Near(CadPoint p, double x, double y) => CadPoint.PointEQ(p, new CadPoint(x, y), 1e-9);

		[Fact]
		public void OpenJwwGivesSheetsLayersAndShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var w = new JwwWriter();
			var h = w.Header;
			h.m_nZumen = 2;
			(h.m_aStrGLayName[0], h.m_adScale[0]) = ("1階", 100);
			(h.m_aStrGLayName[1], h.m_adScale[1]) = ("詳細", -2);
			(h.m_aStrLayName[0][0], h.m_aStrLayName[0][1], h.m_aStrLayName[1][0]) = ("壁", "寸法", "壁");
			h.m_aanLay[0][1] = 1;
			w.DataList.Add(Rec(new JwwSen { m_end_x = 10000, m_end_y = 5000, m_nPenWidth = 35, m_nPenStyle = 3 }, 0, 0));
			w.DataList.Add(Rec(new JwwEnko { m_start_x = 1000, m_start_y = 2000, m_dHankei = 500, m_bZenEnFlg = 1 }, 0, 1, pen: 8));
			w.DataList.Add(Rec(new JwwMoji
			{
				m_start_x = 2000, m_start_y = 1000, m_end_x = 3000, m_end_y = 1000, m_dSizeX = 3, m_dSizeY = 3, m_degKakudo = 15,
				m_nMojiShu = 11 + JwwMoji.MojiShuBold, m_strFontName = "ＭＳ ゴシック", m_string = "壁の高さ",
			}, 1, 0, pen: 3));
			w.Write(dir["drawing.jww"]);

			var pm = Open(dir["drawing.jww"]);

			Assert.Equal((594.0, 420.0), (scope.Document.PaperSize.Width, scope.Document.PaperSize.Height));
			// Groups are sheets and the layers of all groups are the page's layers; the empty ones are gone and the
			// second "壁" is told apart.
			Assert.Equal(new[] { "1階", "詳細" }, pm.Sheets.Select(s => s.Name));
			Assert.Equal((0.01, 2.0), (pm.Sheets[0].GetScale(), pm.Sheets[1].GetScale()));
			Assert.Equal(new[] { "壁", "寸法", "壁[1]" }, pm.Layers.Select(l => l.Name));
			Assert.Equal((true, false), (pm.Layers[1].Visible, pm.Layers[1].Editable));
			// Real sizes of 1:100 on the paper: (10000, 5000) is (100, 50).
			var line = (LineShape)Assert.Single(ShapesOf(pm, "1階", "壁"));
			Assert.True(Near(line.P1, 100, 50));
			Assert.Equal((Black, 0.35f, "dashed"), (line.LineStyle.Color, line.LineStyle.Width, line.LineStyle.LineType.Name));
			var circle = (CircleShape)Assert.Single(ShapesOf(pm, "1階", "寸法"));
			Assert.True(Near(circle.P0, 10, 20));
			Assert.Equal((5.0, Red), (Math.Round(circle.Radius, 9), circle.LineStyle.Color));
			// At 2:1 the position doubles; text sizes are paper sizes already.
			var text = (TextShape)Assert.Single(ShapesOf(pm, "詳細", "壁[1]"));
			Assert.True(Near(text.P0, 4000, 2000));
			Assert.Equal(("壁の高さ", 15.0, ShapeBasis.BottomLeft), (text.Text, Math.Round(text.Angle, 9), text.Basis));
			Assert.Equal((3f, 1f, "ＭＳ ゴシック", true, Green),
				(text.TextStyle.FontHeight, text.TextStyle.FontWidthScale, text.TextStyle.FontName, text.TextStyle.IsFontBold, text.TextStyle.Color));
		}

		/// <summary>
		/// Layers 0-0 and 1-0 share a name: apart they are told apart by a suffix; "Layer name matching" puts both
		/// groups' shapes on one layer; "Expand layer group" puts every group's shapes on the first sheet.
		/// </summary>
		[Theory]
		[InlineData(false, false, new[] { "A", "B" }, new[] { "Wall", "Wall[1]" })]
		[InlineData(true, false, new[] { "A", "B" }, new[] { "Wall" })]
		[InlineData(false, true, new[] { "A" }, new[] { "Wall", "Wall[1]" })]
		public void DialogOptionsMergeLayersAndGroups(bool layerNameMatching, bool expandLayerGroup, string[] sheets, string[] layers)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var w = new JwwWriter();
			(w.Header.m_aStrGLayName[0], w.Header.m_aStrGLayName[1]) = ("A", "B");
			(w.Header.m_aStrLayName[0][0], w.Header.m_aStrLayName[1][0]) = ("Wall", "Wall");
			w.DataList.Add(Line(0, 0, 10, 0, group: 0));
			w.DataList.Add(Line(0, 10, 10, 10, group: 1));
			w.Write(dir["layers.jww"]);

			var pm = Open(dir["layers.jww"], layerNameMatching, expandLayerGroup);

			Assert.Equal(sheets, pm.Sheets.Select(s => s.Name));
			Assert.Equal(layers, pm.Layers.Select(l => l.Name));
			Assert.Equal(2, pm.Sheets.Sum(s => pm.Layers.Sum(l => s.GetShapes(l).Count)));
		}

		/// <summary>
		/// A drawing without shapes keeps its first group and layer.
		/// </summary>
		[Fact]
		public void ADrawingWithoutShapesKeepsItsFirstSheetAndLayer()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var w = new JwwWriter();
			(w.Header.m_aStrGLayName[0], w.Header.m_aStrLayName[0][0]) = ("A", "Wall");
			w.Write(dir["empty.jww"]);

			var pm = Open(dir["empty.jww"]);

			Assert.Equal(("A", "Wall"), (Assert.Single(pm.Sheets).Name, Assert.Single(pm.Layers).Name));
		}

		/// <summary>
		/// The other records: an elliptic arc, a temporary point, a solid of its own colour, a block inserted
		/// magnified and turned, a dimension and an image kept in the drawing.
		/// </summary>
		[Fact]
		public void RecordsBecomeShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
			var w = new JwwWriter();
			w.Header.m_aStrLayName[0][0] = "L";
			w.DataList.Add(Rec(new JwwEnko { m_dHankei = 10, m_radKaishiKaku = Math.PI / 2, m_radEnkoKaku = Math.PI / 2, m_dHenpeiRitsu = 0.5, m_radKatamukiKaku = Math.PI / 6 }, 0, 0));
			w.DataList.Add(Rec(new JwwTen { m_start_x = 5, m_start_y = 5, m_bKariten = 1 }, 0, 0, pen: 6));
			w.DataList.Add(Rec(new JwwSolid { m_start_x = 1, m_end_x = 5, m_DPoint2_x = 3, m_DPoint2_y = 4, m_DPoint3_x = 3, m_DPoint3_y = 4, m_Color = 0x4080FF }, 0, 0, pen: JwwSolid.OwnColor));
			var def = new JwwDataList { m_nNumber = 7, m_strName = "B" };
			def.m_DataList.Add(Line(0, 0, 10, 0));
			w.DataListList.Add(def);
			w.DataList.Add(Rec(new JwwBlock { m_DPKijunTen_x = 100, m_DPKijunTen_y = 100, m_dBairitsuX = 2, m_dBairitsuY = 2, m_radKaitenKaku = Math.PI / 2, m_nNumber = 7 }, 0, 0));
			var dim = Rec(new JwwSunpou(), 0, 0);
			(dim.m_Sen.m_end_x, dim.m_Moji.m_string, dim.m_Moji.m_dSizeY) = (50, "50", 2.5);
			w.DataList.Add(dim);
			w.DataList.Add(Rec(new JwwMoji { m_start_x = 30, m_start_y = 30, m_string = "^@BM%temp%a.png,20,10" }, 0, 0));
			w.Images.Add(new JwwImage("a.png", png));
			w.Write(dir["records.jww"]);

			var shapes = ShapesOf(Open(dir["records.jww"]), "", "L");

			Assert.Equal(new[] { "A", "M", "P", "G", "G", "Img" }, shapes.Select(s => s.ShortName));
			var arc = (ArcShape)shapes[0];
			Assert.Equal((90.0, 90.0, 0.5, 30.0), (Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9), Math.Round(arc.Flatness, 9), Math.Round(arc.Angle, 9)));
			var point = (MarkerShape)shapes[1];
			Assert.Equal(("dot", true, Blue), (point.MarkerStyle.TypeName, point.LineStyle.IsConstruction, point.LineStyle.Color));
			var solid = (PolylineShape)shapes[2];
			Assert.Equal(3, solid.Points.Count);
			Assert.Equal(unchecked((int)0xFFFF8040), ((FillSolid)solid.FillStyle.FillColor).Color);
			// The block's line (0,0)-(10,0), doubled and turned a quarter, from (100,100).
			var block = (LineShape)Assert.Single(((GroupShape)shapes[3]).Shapes);
			Assert.True(Near(block.P0, 100, 100) && Near(block.P1, 100, 120));
			Assert.Equal(new[] { "L", "T" }, ((GroupShape)shapes[4]).Shapes.Select(s => s.ShortName));
			var image = (ImageShape)shapes[5];
			Assert.Equal(png, image.Bytes);
			Assert.True(Near(image.P0, 40, 35));
			Assert.Equal((20.0, 10.0), (Math.Round(image.Width, 9), Math.Round(image.Height, 9)));
		}

		private static void Save(string path) => FileExchangeHost.Save(new ExchangeJww.ExportJww(), path);

		[Fact]
		public void SaveAsJwwAndOpenAgainGivesTheSameShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			pm.Sheets.Clear();
			pm.Layers.Clear();
			var baseLayer = pm.CreateNewLayer("Base");
			var plan = pm.CreateNewLayer("図面");
			pm.InsertLayer(-1, baseLayer);
			pm.InsertLayer(-1, plan);
			var main = pm.CreateNewSheet("Main");
			var detail = pm.CreateNewSheet("Detail");
			detail.SetScale(0.02, true);
			pm.InsertSheet(-1, main);
			pm.InsertSheet(-1, detail);
			var shapes = main.GetShapes(baseLayer);
			shapes.Add(new LineShape { P0 = new CadPoint(-50, -20), P1 = new CadPoint(30, 40), LineStyle = new LineStyle(Red, 0.35f, LineTypeManager.LineTypeDashed, 0) });
			shapes.Add(new CircleShape { P0 = new CadPoint(10, 10), Radius = 15, LineStyle = new LineStyle(unchecked((int)0xFF123456), 0, LineTypeManager.LineTypeSolid, 0) });
			shapes.Add(new ArcShape { P0 = new CadPoint(-30, 30), Radius = 10, Flatness = 0.5, Angle = 30, StartAngle = 30, SweepAngle = 90 });
			var group = new GroupShape();
			group.Add(new LineShape { P0 = new CadPoint(1, 1), P1 = new CadPoint(2, 2) });
			group.Add(new MarkerShape { P0 = new CadPoint(3, 3) });
			shapes.Add(group);
			var triangle = new PolylineShape { IsClosed = true, LineStyle = new LineStyle { Color = 0 }, FillStyle = FillStyle.CreateSolidFillStyle(Green) };
			triangle.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(20, 0), new CadPoint(20, 10) });
			shapes.Add(triangle);
			var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
			shapes.Add(new ImageShape { Bytes = png, P0 = new CadPoint(40, 35), Width = 20, Height = 10, Angle = 90 });
			var text = new TextShape { Text = "Hello 日本", P0 = new CadPoint(5, -60), Angle = 30 };
			text.TextStyle.FontHeight = 5;
			text.TextStyle.FontName = "Serif";
			detail.GetShapes(plan).Add(text);
			var path = dir["drawing.jww"];

			Save(path);
			var read = Open(path);

			Assert.Equal(new[] { "Main", "Detail" }, read.Sheets.Select(s => s.Name));
			Assert.Equal(0.02, read.Sheets[1].GetScale(), 12);
			Assert.Equal(new[] { "Base", "図面" }, read.Layers.Select(l => l.Name));
			var back = ShapesOf(read, "Main", "Base");
			Assert.Equal(new[] { "L", "C", "A", "G", "P", "Img" }, back.Select(s => s.ShortName));
			var line = (LineShape)back[0];
			Assert.True(Near(line.P0, -50, -20) && Near(line.P1, 30, 40));
			Assert.Equal((Red, 0.35f, "dashed"), (line.LineStyle.Color, line.LineStyle.Width, line.LineStyle.LineType.Name));
			var circle = (CircleShape)back[1];
			Assert.Equal((15.0, unchecked((int)0xFF123456)), (Math.Round(circle.Radius, 9), circle.LineStyle.Color));
			var arc = (ArcShape)back[2];
			Assert.Equal((10.0, 0.5, 30.0, 30.0, 90.0),
				(Math.Round(arc.Radius, 9), Math.Round(arc.Flatness, 9), Math.Round(arc.Angle, 9), Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9)));
			Assert.Equal(new[] { "L", "M" }, ((GroupShape)back[3]).Shapes.Select(s => s.ShortName));
			// A filled triangle without outline is a solid, an image is kept in the drawing.
			var readTriangle = (PolylineShape)back[4];
			Assert.True(readTriangle.IsClosed && readTriangle.Points.Zip(triangle.Points).All(p => Near(p.First, p.Second.X, p.Second.Y)));
			Assert.Equal(Green, ((FillSolid)readTriangle.FillStyle.FillColor).Color);
			var image = (ImageShape)back[5];
			Assert.Equal(png, image.Bytes);
			Assert.True(Near(image.P0, 40, 35));
			Assert.Equal((20.0, 10.0, 90.0), (Math.Round(image.Width, 9), Math.Round(image.Height, 9), Math.Round(image.Angle, 9)));
			var readText = (TextShape)Assert.Single(ShapesOf(read, "Detail", "図面"));
			Assert.Equal(("Hello 日本", 5f, "Serif", 30.0), (readText.Text, readText.TextStyle.FontHeight, readText.TextStyle.FontName, Math.Round(readText.Angle, 9)));
			Assert.True(Near(readText.P0, 5, -60));
		}

		/// <summary>
		/// A .jws as JwsReader reads it: the signature, the version, 16 group scales, the base point, the extent
		/// (left, bottom, right, top), the records and the block definitions.
		/// </summary>
		private static void WriteJws(string path, double scale, params JwwData[] records)
		{
			using var fs = File.Create(path);
			var ar = new JwwArchive(fs, true) { Version = 700 };
			ar.Signature("JwsData.");
			uint version = 700;
			ar.DWord(ref version);
			foreach (var v in Enumerable.Repeat(scale, 16).Concat(new double[] { 5, 5, 0, 0, 20, 10 }))
			{
				var x = v;
				ar.Double(ref x);
			}
			ar.ObList(records.ToList());
			ar.ObList(new List<JwwDataList>());
			ar.Flush();
		}

		[Fact]
		public void ImportJwsGivesAPart()
		{
			using var dir = new TempDir();
			WriteJws(dir["symbol.jws"], 50, Line(0, 0, 20, 10), Rec(new JwwEnko { m_start_x = 10, m_start_y = 5, m_dHankei = 3, m_bZenEnFlg = 1 }, 0, 0));
			var plugin = new ExchangeJww.ImportJwwParts();
			var reader = new PluginPartsReader(plugin, FileExchangeHost.CreateDllInfo(plugin));
			plugin.Initialize(reader);

			var parts = Assert.Single(reader.Read(dir["symbol.jws"]));

			Assert.Equal(("symbol", 0.02), (parts.Name, parts.Scale));
			Assert.True(Near(parts.Origin, 5, 5));
			Assert.Equal((0.0, 0.0, 20.0, 10.0), (parts.Bounds.Left, parts.Bounds.Bottom, parts.Bounds.Right, parts.Bounds.Top));
			Assert.Equal(new[] { "L", "C" }, parts.Shapes.Select(s => s.ShortName));
			var line = (LineShape)parts.Shapes[0];
			Assert.True(Near(line.P1, 20, 10));
		}

		/// <summary>
		/// The paper code: read, 0 to 14 index the table (8 is 2A) and 15 on falls back to A3; written, the nearest
		/// size's code, with A5 and A6 folded into A4.
		/// </summary>
		[Theory]
		[InlineData(8, 1682, 1189)]
		[InlineData(15, 420, 297)]
		public void PaperSizeComesFromTheCode(int code, double width, double height)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var w = new JwwWriter();
			w.Header.m_nZumen = code;
			w.DataList.Add(Line(0, 0, 10, 0));
			w.Write(dir["paper.jww"]);

			Open(dir["paper.jww"]);

			Assert.Equal((width, height), (scope.Document.PaperSize.Width, scope.Document.PaperSize.Height));
		}

		[Fact]
		public void SavedPaperCodeIsTheNearestSize()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			scope.Document.PaperSize = new PaperSize("A5", 210, 148);

			Save(dir["a5.jww"]);
			var r = new JwwReader();
			r.Read(dir["a5.jww"], _ => { });

			Assert.Equal(4, r.Header.m_nZumen);
		}

		/// <summary>
		/// Groups of the same name become one sheet (the layers' suffix rule is in DialogOptionsMergeLayersAndGroups).
		/// </summary>
		[Fact]
		public void GroupsOfTheSameNameBecomeOneSheet()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var w = new JwwWriter();
			(w.Header.m_aStrGLayName[0], w.Header.m_aStrGLayName[3]) = ("A", "A");
			w.DataList.Add(Line(0, 0, 10, 0, group: 0));
			w.DataList.Add(Line(0, 10, 10, 10, group: 3));
			w.Write(dir["groups.jww"]);

			var pm = Open(dir["groups.jww"]);

			var sheet = Assert.Single(pm.Sheets);
			Assert.Equal(2, pm.Layers.Sum(l => sheet.GetShapes(l).Count));
		}

		/// <summary>
		/// The archive's layout, as MFC writes it: a CString's length before its Shift_JIS bytes (0xFF and a WORD
		/// from 255 bytes on; a Unicode string marked 0xFF 0xFFFE), and a CObList's count, the first object of a
		/// class after 0xFFFF, its schema and name, the next of that class after 0x8000 | the class's index.
		/// </summary>
		[Fact]
		public void ArchiveKeepsTheMfcLayout()
		{
			var ms = new MemoryStream();
			var ar = new JwwArchive(ms, true) { Version = 600 };
			var s1 = "壁";
			var s2 = new string('a', 300);
			ar.String(ref s1);
			ar.String(ref s2);
			ar.ObList(new List<JwwData> { Line(0, 0, 1, 1), Line(1, 1, 2, 2) });
			ar.Flush();
			var b = ms.ToArray();

			Assert.Equal(new byte[] { 2, 0x95, 0xC7, 0xFF, 0x2C, 0x01 }, b[..6]);
			int list = 6 + 300;
			// Count 2; new class, schema 600, "CDataSen"; a record is 4 + 1 + 2 + 2 + 2 + 2 + 2 + 4 * 8 = 47 bytes.
			Assert.Equal(new byte[] { 2, 0, 0xFF, 0xFF, 0x58, 0x02, 8, 0 }, b[list..(list + 8)]);
			Assert.Equal("CDataSen", Encoding.ASCII.GetString(b, list + 8, 8));
			Assert.Equal(new byte[] { 0x01, 0x80 }, b[(list + 16 + 47)..(list + 18 + 47)]);
			Assert.Equal(list + 18 + 2 * 47, b.Length);

			var unicode = new JwwArchive(new MemoryStream(new byte[] { 0xFF, 0xFE, 0xFF, 2, (byte)'J', 0, (byte)'w', 0 }), false);
			var s = "";
			unicode.String(ref s);
			Assert.Equal("Jw", s);
		}

		/// <summary>
		/// A file that is no .jww, one cut short and one with a record class Jw_cad has not are refused.
		/// </summary>
		[Fact]
		public void BadFilesAreRefused()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var w = new JwwWriter();
			w.DataList.Add(Line(0, 0, 10, 0));
			w.Write(dir["good.jww"]);
			var bytes = File.ReadAllBytes(dir["good.jww"]);
			File.WriteAllBytes(dir["other.jww"], Encoding.ASCII.GetBytes("JwcData.").Concat(bytes[8..]).ToArray());
			File.WriteAllBytes(dir["short.jww"], bytes[..(bytes.Length - 30)]);
			var unknown = bytes.ToArray();
			var at = Encoding.ASCII.GetString(unknown).IndexOf("CDataSen", StringComparison.Ordinal);
			Encoding.ASCII.GetBytes("CDataXyz").CopyTo(unknown, at);
			File.WriteAllBytes(dir["unknown.jww"], unknown);

			var messages = new[] { "other", "short", "unknown" }
				.Select(n => Assert.Throws<InvalidDataException>(() => Open(dir[n + ".jww"])).Message);

			Assert.Equal(new[] { "error : not jww file", "error : unexpected end of file", "error : unknown class CDataXyz" }, messages);
		}
	}
}
