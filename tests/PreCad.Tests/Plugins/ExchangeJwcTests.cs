using System.Text;
using CadMath2D;
using ExchangeJwc;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using Xunit;
using static PreCad.Tests.Hosts.FileExchangeHost;
using static PreCad.Tests.Model.Argb;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 011_ExchangeJwc: Open a Jw_cad for DOS drawing (ImportJWC through the import host, as FileController.OpenFileAsync
	/// runs it: CadDocument.Load, then the imported page is made current). PreProcess only shows the options dialog and
	/// stores its two check boxes in the module setting, which the tests set directly.
	/// </summary>
	[Collection("Document")]
	public class ExchangeJwcTests
	{
		/// <summary>
		/// A .jwc as JwcHeader and JwcReader read it: four 200-byte header blocks, then the fixed sections and the
		/// records. Coordinates are given on an A3 screen 420 units wide, so a unit is a millimetre from the paper's
		/// bottom-left corner. Layer bytes are group * 16 + layer.
		/// </summary>
		private sealed class JwcFile
		{
			public int PaperCode = 3;
			public string Tag = "a.f.m...............";
			public readonly List<(float x1, float y1, float x2, float y2, byte pen, byte typ, byte layer)> Lines = new();
			public readonly List<(float x, float y, float r, int sa, int ea, byte pen, byte layer)> Arcs = new();
			public readonly List<(float x1, float y1, float x2, float y2, byte style, byte layer, string text)> Texts = new();
			public readonly List<(float x, float y, byte layer, byte pen)> Marks = new();
			public readonly string[] LayerNames = new string[256];
			public readonly string[] GroupNames = new string[16];

			public byte[] ToBytes()
			{
				var pool = new MemoryStream();
				var offsets = new List<int>();
				foreach (var t in Texts)
				{
					offsets.Add((int)pool.Length);
					var b = ShiftJis.GetBytes(t.text);
					pool.Write(b);
					pool.WriteByte(0);
				}
				var ms = new MemoryStream();
				var w = new BinaryWriter(ms);
				Block(w, Encoding.ASCII.GetBytes("jw_cad(c)data......." + Tag));
				var items = Enumerable.Repeat("0", 31).ToArray();
				(items[0], items[1], items[2], items[3]) = ($"{Lines.Count}", $"{Arcs.Count}", $"{Texts.Count}", $"{Marks.Count}");
				(items[9], items[11], items[30]) = ("1", $"{PaperCode}", "420");
				Block(w, Encoding.ASCII.GetBytes(string.Join(",", items) + ","));
				Block(w, Array.Empty<byte>());
				Block(w, Encoding.ASCII.GetBytes($"0:0,{pool.Length / 16:X}:{pool.Length % 16:X},"));
				w.Write(new byte[909]);
				// Text kinds 0 to 10: pen, then width, height and spacing in 0.1 mm; kind 0 is 3 mm green.
				foreach (var v in new short[] { 3, 30, 30, 5 })
				{
					w.Write(v);
					w.Write(new byte[20]);
				}
				for (int i = 0; i < 16; i++) w.Write(i == 1 ? 2f : 1f);
				w.Write(new byte[16 + 256]);
				w.Write(Enumerable.Repeat((byte)1, 16 + 256).ToArray());
				w.Write(new byte[16]);
				foreach (var l in Lines)
				{
					w.Write(l.x1); w.Write(l.y1); w.Write(l.x2); w.Write(l.y2);
					w.Write(new[] { l.pen, l.typ, l.layer, (byte)0, (byte)0, (byte)0 });
				}
				foreach (var a in Arcs)
				{
					w.Write(a.x); w.Write(a.y); w.Write(a.r);
					w.Write((short)10000);
					w.Write(a.sa * 65536); w.Write(a.ea * 65536); w.Write(0);
					w.Write(new[] { a.pen, (byte)1, a.layer, (byte)0, (byte)0, (byte)0 });
				}
				for (int i = 0; i < Texts.Count; i++)
				{
					var t = Texts[i];
					w.Write(t.x1); w.Write(t.y1); w.Write(t.x2); w.Write(t.y2);
					w.Write((short)(offsets[i] % 16)); w.Write((short)(offsets[i] / 16));
					w.Write(new[] { t.style, t.layer, (byte)0, (byte)0 });
				}
				w.Write(pool.ToArray());
				foreach (var m in Marks)
				{
					w.Write(m.x); w.Write(m.y);
					w.Write(new[] { m.layer, m.pen, (byte)0, (byte)0 });
				}
				foreach (var name in LayerNames) w.Write(Slot(name, 8));
				foreach (var name in GroupNames) w.Write(Slot(name, 16));
				return ms.ToArray();
			}

			private static void Block(BinaryWriter w, byte[] content)
			{
				var block = Enumerable.Repeat((byte)' ', 200).ToArray();
				content.CopyTo(block, 0);
				w.Write(block);
			}

			private static byte[] Slot(string? name, int size)
			{
				var slot = new byte[size];
				if (name != null) ShiftJis.GetBytes(name).CopyTo(slot, 0);
				return slot;
			}
		}

		private static PageManager Open(string path, bool layerNameMatching = false, bool expandLayerGroup = false)
			=> FileExchangeHost.OpenJw(new ImportJWC(), path, layerNameMatching, expandLayerGroup);

		[Fact]
		public void OpenJwcGivesSheetsLayersAndShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var jwc = new JwcFile();
			jwc.Lines.Add((10, 20, 110, 20, 2, 1, 0));
			jwc.Arcs.Add((210, 148.5f, 30, 0, 0, 3, 1));
			jwc.Arcs.Add((100, 100, 20, 0, 90, 2, 17));
			jwc.Texts.Add((50, 60, 60, 60, 0, 0, "壁の高さ"));
			jwc.Marks.Add((300, 200, 0, 1));
			jwc.LayerNames[0] = "壁";
			jwc.GroupNames[0] = "平面図";
			File.WriteAllBytes(dir["drawing.jwc"], jwc.ToBytes());

			var pm = Open(dir["drawing.jwc"]);

			Assert.Equal((420.0, 297.0), (scope.Document.PaperSize.Width, scope.Document.PaperSize.Height));
			// Only the groups and layers that received shapes are left; unnamed ones are named by their numbers.
			Assert.Equal(new[] { "平面図", "LayerGroup1" }, pm.Sheets.Select(s => s.Name));
			Assert.Equal(new[] { "壁", "Layer0-1", "Layer1-1" }, pm.Layers.Select(l => l.Name));
			Assert.Equal(0.5, pm.Sheets[1].GetScale());
			var walls = ShapesOf(pm, "平面図", "壁");
			Assert.Equal(new[] { "L", "T", "M" }, walls.Select(s => s.ShortName));
			// The paper's centre is the origin: file (10, 20) is (-200, -128.5).
			var line = (LineShape)walls[0];
			Assert.Equal((-200.0, -128.5, -100.0, -128.5, Black, "solid"),
				(line.P0.X, line.P0.Y, line.P1.X, line.P1.Y, line.LineStyle.Color, line.LineStyle.LineType.Name));
			var text = (TextShape)walls[1];
			Assert.Equal(("壁の高さ", -160.0, -88.5, 3f, Green), (text.Text, text.P0.X, text.P0.Y, text.TextStyle.FontHeight, text.TextStyle.Color));
			var mark = (MarkerShape)walls[2];
			Assert.Equal((90.0, 51.5, Cyan), (mark.P0.X, mark.P0.Y, mark.LineStyle.Color));
			var circle = Assert.IsType<CircleShape>(Assert.Single(ShapesOf(pm, "平面図", "Layer0-1")));
			Assert.Equal((0.0, 0.0, 30.0, Green), (circle.P0.X, circle.P0.Y, circle.Radius, circle.LineStyle.Color));
			var arc = Assert.IsType<ArcShape>(Assert.Single(ShapesOf(pm, "LayerGroup1", "Layer1-1")));
			Assert.Equal((-110.0, -48.5, 20.0, 0.0, 90.0), (arc.P0.X, arc.P0.Y, arc.Radius, arc.StartAngle, arc.SweepAngle));
		}

		/// <summary>
		/// The paper code of the header: codes 0 to 4 are A0 to A4, 20 to 1000 the large sizes, anything else A3.
		/// </summary>
		[Theory]
		[InlineData(0, 1189, 841)]
		[InlineData(4, 297, 210)]
		[InlineData(20, 1682, 1189)]
		[InlineData(7, 420, 297)]
		public void PaperSizeComesFromTheCode(int code, double width, double height)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var jwc = new JwcFile { PaperCode = code };
			jwc.Lines.Add((0, 0, 10, 0, 2, 1, 0));
			File.WriteAllBytes(dir["paper.jwc"], jwc.ToBytes());

			Open(dir["paper.jwc"]);

			Assert.Equal((width, height), (scope.Document.PaperSize.Width, scope.Document.PaperSize.Height));
		}

		/// <summary>
		/// Layer 0-2 and 1-2 share a name. Left apart they are told apart by a suffix; "Merge layers with the same
		/// name" moves the later one's shapes to the first; "Expand layer groups" moves every group onto the first.
		/// </summary>
		[Theory]
		[InlineData(false, false, new[] { "A", "B" }, new[] { "Wall", "Wall[1]" })]
		[InlineData(true, false, new[] { "A", "B" }, new[] { "Wall" })]
		[InlineData(false, true, new[] { "A" }, new[] { "Wall", "Wall[1]" })]
		public void LayerOptionsMergeLayersAndGroups(bool layerNameMatching, bool expandLayerGroup, string[] sheets, string[] layers)
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var jwc = new JwcFile();
			jwc.Lines.Add((0, 0, 10, 0, 2, 1, 2));
			jwc.Lines.Add((0, 10, 10, 10, 2, 1, 18));
			(jwc.LayerNames[2], jwc.LayerNames[18]) = ("Wall", "Wall");
			(jwc.GroupNames[0], jwc.GroupNames[1]) = ("A", "B");
			File.WriteAllBytes(dir["layers.jwc"], jwc.ToBytes());

			var pm = Open(dir["layers.jwc"], layerNameMatching, expandLayerGroup);

			Assert.Equal(sheets, pm.Sheets.Select(s => s.Name));
			Assert.Equal(layers, pm.Layers.Select(l => l.Name));
			Assert.Equal(2, pm.Sheets.Sum(s => pm.Layers.Sum(l => s.GetShapes(l).Count)));
		}

		/// <summary>
		/// A file without shapes keeps its first sheet and layer, which the reader makes current.
		/// </summary>
		[Fact]
		public void AFileWithoutShapesKeepsItsFirstSheetAndLayer()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			File.WriteAllBytes(dir["empty.jwc"], new JwcFile().ToBytes());

			var pm = Open(dir["empty.jwc"]);

			Assert.Equal(("LayerGroup0", "Layer0-0"), (Assert.Single(pm.Sheets).Name, Assert.Single(pm.Layers).Name));
		}

		/// <summary>
		/// A file without the signature, and one whose record count runs past its end, are refused before any
		/// shape is made.
		/// </summary>
		[Fact]
		public void BadFilesAreRefused()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var jwc = new JwcFile();
			jwc.Lines.Add((0, 0, 10, 0, 2, 1, 0));
			var bytes = jwc.ToBytes();
			var other = bytes.ToArray();
			other[0] = (byte)'J';
			File.WriteAllBytes(dir["other.jwc"], other);
			File.WriteAllBytes(dir["short.jwc"], bytes[..2431]);

			var e1 = Assert.Throws<FileFormatException>(() => Open(dir["other.jwc"]));
			var e2 = Assert.Throws<FileFormatException>(() => Open(dir["short.jwc"]));

			Assert.Equal(("error : not jwc file", "error : data size"), (e1.Message, e2.Message));
		}

		/// <summary>
		/// What PluginManager reads of a loaded plug-in: the info's texts, from the plug-in's own resources, and the
		/// file type its readers are registered under.
		/// </summary>
		[Fact]
		public void PluginInfoAndFileTypeLoad()
		{
			Assert.Equal("Imports Jw_cad for DOS (.jwc) drawings.", new PluginInfo().Summary);
			Assert.Equal(new[] { "jwc" }, new ImportJWC().GetSupportFileType().Extensions);
		}
	}
}
