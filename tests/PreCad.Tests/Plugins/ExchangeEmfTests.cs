using CadMath2D;
using ExchangeEmf;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using PreCad.Tool;
using Xunit;
using static PreCad.Tests.Model.Argb;
using static PreCad.Tests.Plugins.Geo;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 006_ExchangeEmf: Open .emf (ImportEmf through PluginFileReader, as FileController.OpenFileAsync
	/// runs it), Save As .emf (ExportEmf through the export host) and Paste EMF (PluginPaster hands
	/// PasteEmf.OnPaste the clipboard's metafile bytes; the clipboard is Windows', so the tests start at OnPaste).
	/// The metafiles are written record by record here (libgdiplus records no metafile): the reference device is
	/// 1000 x 1000 pixels on 100 x 100 mm, 10 pixels a millimetre.
	/// </summary>
	[Collection("Document")]
	public class ExchangeEmfTests
	{
		// Record types ([MS-EMF] 2.1.1).
		private const int EMR_POLYGON = 3, EMR_SETWINDOWEXTEX = 9, EMR_SETWINDOWORGEX = 10, EMR_SETVIEWPORTEXTEX = 11,
			EMR_SETVIEWPORTORGEX = 12, EMR_SETMAPMODE = 17, EMR_SETTEXTALIGN = 22, EMR_SETTEXTCOLOR = 24, EMR_MOVETOEX = 27,
			EMR_SAVEDC = 33, EMR_RESTOREDC = 34, EMR_SETWORLDTRANSFORM = 35, EMR_MODIFYWORLDTRANSFORM = 36, EMR_SELECTOBJECT = 37,
			EMR_CREATEPEN = 38, EMR_CREATEBRUSHINDIRECT = 39, EMR_ANGLEARC = 41, EMR_ELLIPSE = 42, EMR_RECTANGLE = 43, EMR_ARC = 45,
			EMR_CHORD = 46, EMR_PIE = 47, EMR_LINETO = 54, EMR_SETARCDIRECTION = 57, EMR_BEGINPATH = 59, EMR_ENDPATH = 60,
			EMR_CLOSEFIGURE = 61, EMR_FILLPATH = 62, EMR_STROKEANDFILLPATH = 63, EMR_EXTCREATEFONTINDIRECTW = 82,
			EMR_EXTTEXTOUTW = 84, EMR_POLYBEZIER16 = 85, EMR_POLYLINE16 = 87, EMR_POLYBEZIERTO16 = 88;
		private const int NULL_BRUSH = unchecked((int)0x80000005), NULL_PEN = unchecked((int)0x80000008);

		/// <summary>
		/// An enhanced metafile written record by record: the header, the records, EMR_EOF.
		/// </summary>
		private sealed class Emf
		{
			private readonly MemoryStream mStream = new();
			private readonly BinaryWriter mW;
			private int mRecords;

			public Emf()
			{
				mW = new BinaryWriter(mStream);
				Record(1, w =>
				{
					Ints(w, 0, 0, 999, 999, 0, 0, 10000, 10000);    // bounds (pixels), frame (0.01 mm)
					Ints(w, 0x464D4520, 0x10000, 0, 0, 16, 0, 0, 0); // signature, version, size, records, handles, description, palette
					Ints(w, 1000, 1000, 100, 100);                  // reference device: pixels, millimetres
				});
			}

			private static void Ints(BinaryWriter w, params int[] values)
			{
				foreach (int v in values)
				{
					w.Write(v);
				}
			}

			public Emf Record(int type, Action<BinaryWriter> body)
			{
				long start = mStream.Position;
				mW.Write(type);
				mW.Write(0);
				body(mW);
				while (mStream.Position % 4 != 0)
				{
					mW.Write((byte)0);
				}
				long end = mStream.Position;
				mStream.Position = start + 4;
				mW.Write((int)(end - start));
				mStream.Position = end;
				mRecords++;
				return this;
			}

			public Emf Record(int type, params int[] values) => Record(type, w => Ints(w, values));

			/// <summary>
			/// POLYLINE16 / POLYBEZIER16 ...: bounds, count, 16-bit points.
			/// </summary>
			public Emf Points16(int type, params short[] xy) => Record(type, w =>
			{
				Ints(w, 0, 0, 0, 0, xy.Length / 2);
				foreach (short v in xy)
				{
					w.Write(v);
				}
			});

			/// <summary>
			/// POLYGON / POLYBEZIER ...: bounds, count, 32-bit points.
			/// </summary>
			public Emf Points(int type, params int[] xy) => Record(type, w => Ints(w, new[] { 0, 0, 0, 0, xy.Length / 2 }.Concat(xy).ToArray()));

			public Emf Pen(int handle, int width, int colorRef) => Record(EMR_CREATEPEN, handle, 0, width, 0, colorRef);

			public Emf Brush(int handle, int colorRef) => Record(EMR_CREATEBRUSHINDIRECT, handle, 0, colorRef, 0);

			public Emf Font(int handle, int height, int escapement, int weight, string face) => Record(EMR_EXTCREATEFONTINDIRECTW, w =>
			{
				Ints(w, handle, height, 0, escapement, escapement, weight);
				w.Write(0);     // italic, underline, strike out, character set
				w.Write(0);     // precisions, quality, pitch
				var name = new char[32];
				face.CopyTo(0, name, 0, face.Length);
				foreach (char c in name)
				{
					w.Write((short)c);
				}
			});

			/// <summary>
			/// EXTTEXTOUTW: bounds, graphics mode, scales, then the EmrText (reference, length, string offset,
			/// options, rectangle, offset of the spacing) and the string.
			/// </summary>
			public Emf Text(int x, int y, string text) => Record(EMR_EXTTEXTOUTW, w =>
			{
				Ints(w, 0, 0, 0, 0, 1);
				w.Write(1f);
				w.Write(1f);
				Ints(w, x, y, text.Length, 76, 0, 0, 0, 0, 0, 0);
				foreach (char c in text)
				{
					w.Write((short)c);
				}
			});

			public Emf Transform(int type, float m11, float m12, float m21, float m22, float dx, float dy, params int[] mode) => Record(type, w =>
			{
				foreach (float v in new[] { m11, m12, m21, m22, dx, dy })
				{
					w.Write(v);
				}
				Ints(w, mode);
			});

			/// <summary>
			/// The file, EMR_EOF added and the header's size and record count filled in (16 object handles).
			/// </summary>
			public byte[] ToArray()
			{
				Record(14, 0, 16, 20);
				var bytes = mStream.ToArray();
				BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 48);
				BitConverter.GetBytes(mRecords).CopyTo(bytes, 52);
				return bytes;
			}
		}

		private static int ColorRef(int r, int g, int b) => r | g << 8 | b << 16;

		private static PageManager Open(TempDir dir, byte[] emf)
		{
			File.WriteAllBytes(dir["drawing.emf"], emf);
			return FileExchangeHost.Open(new ImportEmf(), dir["drawing.emf"]);
		}

		/// <summary>
		/// PasteEmf on its paste host, over a new page.
		/// </summary>
		private static PasteEmf CreatePaster()
		{
			var pm = CadDocument.GetInstance().PageManager;
			pm.NewDocument();
			pm.CurrentPage = pm.AddNewPage();
			var plugin = new PasteEmf();
			new PasteHost(plugin);
			return plugin;
		}

		/// <summary>
		/// The shapes a paste makes of the metafile: device origin at paper (0, 0), Y upwards.
		/// </summary>
		private static List<CadShape> Paste(byte[] emf)
		{
			var commands = new List<ModifyCommand>();
			CreatePaster().OnPaste(0, new MemoryStream(emf), commands);
			return commands.Select(c => c.GetNewShape()!).ToList();
		}

		/// <summary>
		/// Open: each drawing record becomes a shape with the pen, brush, font and transform in force, on one new
		/// sheet and layer. A4 (297 x 210): device pixel (x, y) is paper (x / 10 - 148.5, 105 - y / 10).
		/// </summary>
		[Fact]
		public void OpenEmfGivesTheDrawnShapes()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var emf = new Emf()
				.Pen(1, 20, ColorRef(255, 0, 0)).Record(EMR_SELECTOBJECT, 1)
				.Brush(2, ColorRef(0, 0, 255)).Record(EMR_SELECTOBJECT, 2)
				.Record(EMR_MOVETOEX, 100, 100).Record(EMR_LINETO, 300, 100)
				.Points16(EMR_POLYLINE16, 100, 200, 200, 300, 300, 200)
				.Points(EMR_POLYGON, 400, 100, 500, 100, 450, 200)
				.Points16(EMR_POLYBEZIER16, 100, 400, 150, 350, 250, 350, 300, 400)
				.Record(EMR_ELLIPSE, 400, 300, 600, 400)
				.Record(EMR_ARC, 600, 100, 800, 300, 800, 200, 700, 100)
				.Record(EMR_RECTANGLE, 100, 500, 300, 600)
				// Twice as large, moved to (500, 500), for the next rectangle only.
				.Record(EMR_SAVEDC)
				.Transform(EMR_SETWORLDTRANSFORM, 2, 0, 0, 2, 500, 500)
				.Record(EMR_RECTANGLE, 0, 0, 50, 25)
				.Record(EMR_RESTOREDC, -1)
				.Record(EMR_LINETO, 300, 150)
				.Font(3, -50, 0, 700, "Arial").Record(EMR_SELECTOBJECT, 3)
				.Record(EMR_SETTEXTCOLOR, ColorRef(0, 128, 0))
				.Record(EMR_SETTEXTALIGN, 24 | 6)     // baseline, centre
				.Text(700, 500, "Hi")
				.ToArray();

			var pm = Open(dir, emf);

			var layer = Assert.Single(pm.Layers);
			var shapes = pm.Sheets.Single().GetShapes(layer).ToList();
			Assert.Equal(new[] { "L", "P", "P", "B", "C", "A", "P", "P", "L", "T" }, shapes.Select(s => s.ShortName));
			var line = (LineShape)shapes[0];
			Points(new[] { line.P0, line.P1 }, -138.5, 95, -118.5, 95);
			Assert.Equal((Red, 2f), (line.LineStyle.Color, line.LineStyle.Width));
			var polyline = (PolylineShape)shapes[1];
			Assert.False(polyline.IsClosed);
			Points(polyline.Points, -138.5, 85, -128.5, 75, -118.5, 85);
			var polygon = (PolylineShape)shapes[2];
			Assert.True(polygon.IsClosed);
			Points(polygon.Points, -108.5, 95, -98.5, 95, -103.5, 85);
			Assert.Equal(Blue, ((FillSolid)polygon.FillStyle.FillColor).Color);
			Points(((BezierShape)shapes[3]).Points, -138.5, 65, -133.5, 70, -123.5, 70, -118.5, 65);
			var ellipse = (CircleShape)shapes[4];
			Near(-98.5, 70, ellipse.P0);
			Assert.Equal((10.0, 0.5, Blue), (Math.Round(ellipse.Radius, 9), Math.Round(ellipse.Flatness, 9), ((FillSolid)ellipse.FillStyle.FillColor).Color));
			// From the right round to the top, counter-clockwise as on the screen.
			var arc = (ArcShape)shapes[5];
			Near(-78.5, 85, arc.P0);
			Assert.Equal((10.0, 0.0, 90.0), (Math.Round(arc.Radius, 9), Math.Round(arc.StartAngle.NormalizeAngle360(), 9), Math.Round(arc.SweepAngle, 9)));
			Points(((PolylineShape)shapes[6]).Points, -138.5, 55, -118.5, 55, -118.5, 45, -138.5, 45);
			var transformed = (PolylineShape)shapes[7];
			Points(transformed.Points, -98.5, 55, -88.5, 55, -88.5, 50, -98.5, 50);
			Assert.Equal(4f, transformed.LineStyle.Width, 5);
			// After RESTOREDC the transform is gone again; the current position stayed where LINETO left it.
			var after = (LineShape)shapes[8];
			Points(new[] { after.P0, after.P1 }, -118.5, 95, -118.5, 90);
			var text = (TextShape)shapes[9];
			Assert.Equal(("Hi", ShapeBasis.BottomCenter, 0.0), (text.Text, text.Basis, Math.Round(text.Angle, 9)));
			Near(-78.5, 55, text.P0);
			Assert.Equal(("Arial", 5f, unchecked((int)0xFF008000), true), (text.TextStyle.FontName, (float)Math.Round(text.TextStyle.FontHeight, 5), text.TextStyle.Color, text.TextStyle.IsFontBold));
		}

		/// <summary>
		/// Save As .emf: EmfWriter asks the host for a metafile of the whole paper (centred on the origin) at 96 dpi
		/// on a transparent background, of the type chosen in the dialog, and writes its bits, which only Windows'
		/// gdi32 hands out (libgdiplus also records nothing into a metafile): here the run stops there.
		/// </summary>
		[Fact]
		public void SaveAsEmfWritesTheMetafileOfThePaper()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.Document.PageManager;
			pm.NewDocument();
			pm.CurrentPage = pm.AddNewPage();
			pm.Sheets[0].GetShapes(pm.Layers[0]).Add(new LineShape { P0 = new CadPoint(-100, -50), P1 = new CadPoint(100, 50) });
			var plugin = new ExportEmf();
			// What PreProcess takes from EmfExportDialog (EmfType is System.Drawing.Common 10's: set by name).
			var type = typeof(ExportEmf).GetProperty("ExportEmfType")!;
			type.SetValue(plugin, Enum.Parse(type.PropertyType, "EmfPlusDual"));
			var host = ImageExportHost.Create(plugin);

			if (OperatingSystem.IsWindows())
			{
				scope.Document.Save(host, dir["drawing.emf"]);
				using var br = new BinaryReader(File.OpenRead(dir["drawing.emf"]));
				var header = EmfHelper.EnhMetafileHeader.ReceiveFromFile(br);
				// The frame, in 0.01 mm, is the paper.
				Assert.InRange(header.rclFrame.Right - header.rclFrame.Left, 29650, 29750);
				Assert.InRange(header.rclFrame.Bottom - header.rclFrame.Top, 20950, 21050);
			}
			else
			{
				Assert.Throws<DllNotFoundException>(() => scope.Document.Save(host, dir["drawing.emf"]));
				Assert.False(File.Exists(dir["drawing.emf"]));
			}
			var rect = (CadRect)ImageExportHost.LastRequest[0]!;
			Assert.Equal((-148.5, -105.0, 148.5, 105.0), (rect.Left, rect.Bottom, rect.Right, rect.Top));
			Assert.Equal((96, 0, "EmfPlusDual"), ((int)ImageExportHost.LastRequest[1]!, ((System.Drawing.Color)ImageExportHost.LastRequest[2]!).A, ImageExportHost.LastRequest[4]!.ToString()));
		}

		/// <summary>
		/// Paste: the clipboard's metafile becomes new-shape commands (the device origin at paper (0, 0)), the
		/// paste reference the centre of their extent; an empty clipboard gives nothing.
		/// </summary>
		[Fact]
		public void PasteEmfGivesNewShapes()
		{
			using var scope = new DocumentScope();
			var plugin = CreatePaster();
			var commands = new List<ModifyCommand>();
			var emf = new Emf().Record(EMR_MOVETOEX, 100, 100).Record(EMR_LINETO, 300, 300).Record(EMR_RECTANGLE, 400, 100, 600, 200).ToArray();

			var reference = plugin.OnPaste(0, new MemoryStream(emf), commands);

			var shapes = commands.Cast<NewShapeCommand>().Select(c => c.Shape).ToList();
			Assert.Equal(new[] { "L", "P" }, shapes.Select(s => s.ShortName));
			Points(new[] { ((LineShape)shapes[0]).P0, ((LineShape)shapes[0]).P1 }, 10.0, -10, 30, -30);
			Points(((PolylineShape)shapes[1]).Points, 40.0, -10, 60, -10, 60, -20, 40, -20);
			Near(35, -20, reference!);
			Assert.Null(plugin.OnPaste(0, new MemoryStream(), commands));
			Assert.Equal(2, commands.Count);
		}

		/// <summary>
		/// What PluginManager.LoadPlugins reads of the DLL's IPreCadPluginInfo class (without it the DLL is skipped):
		/// its name (the product name, the key of the plug-in's settings) and its texts from the plug-in's resources.
		/// </summary>
		[Fact]
		public void PluginInfoLoads()
		{
			IPreCadPluginInfo info = new PluginInfo();
			Assert.Equal(("ExchangeEmf", "Enhanced metafile (.emf) import, export and paste."), (info.PluginName, info.Summary));
		}

		/// <summary>
		/// Logical units to the paper: a metric mapping mode (MM_HIMETRIC: 0.01 mm, Y up), window and viewport
		/// (MM_ANISOTROPIC), and the world transform changed on the left (applied first) or on the right.
		/// </summary>
		[Fact]
		public void MappingModesAndWorldTransformsMapLogicalUnits()
		{
			using var scope = new DocumentScope();
			var shapes = Paste(new Emf()
				.Record(EMR_SETMAPMODE, 3)
				.Record(EMR_MOVETOEX, 0, 0).Record(EMR_LINETO, 1000, -500)
				// 100 window units are 200 viewport pixels; Y flipped; window (10, 10) at pixel (500, 500).
				.Record(EMR_SETMAPMODE, 8)
				.Record(EMR_SETWINDOWEXTEX, 100, 100).Record(EMR_SETVIEWPORTEXTEX, 200, -200)
				.Record(EMR_SETWINDOWORGEX, 10, 10).Record(EMR_SETVIEWPORTORGEX, 500, 500)
				.Record(EMR_MOVETOEX, 10, 10).Record(EMR_LINETO, 60, 35)
				// Translate by (10, 0), then scale by 2 on the left: the scale is applied first.
				.Transform(EMR_MODIFYWORLDTRANSFORM, 1, 0, 0, 1, 10, 0, 4)
				.Transform(EMR_MODIFYWORLDTRANSFORM, 2, 0, 0, 2, 0, 0, 2)
				.Record(EMR_MOVETOEX, 10, 10).Record(EMR_LINETO, 20, 10)
				// Then a translation by (0, 5) on the right: applied last.
				.Transform(EMR_MODIFYWORLDTRANSFORM, 1, 0, 0, 1, 0, 5, 3)
				.Record(EMR_MOVETOEX, 10, 10).Record(EMR_LINETO, 20, 10)
				.Transform(EMR_MODIFYWORLDTRANSFORM, 0, 0, 0, 0, 0, 0, 1)
				.Record(EMR_MOVETOEX, 10, 10).Record(EMR_LINETO, 20, 10)
				.ToArray());

			var lines = shapes.Cast<LineShape>().Select(l => new[] { l.P0, l.P1 }).ToList();
			Assert.Equal(5, lines.Count);
			Points(lines[0], 0.0, 0, 10, -5);
			Points(lines[1], 50.0, -50, 60, -45);
			// (10, 10) scaled to (20, 20), moved to (30, 20): 20 window units right and 10 up from the window origin.
			Points(lines[2], 54.0, -48, 58, -48);
			Points(lines[3], 54.0, -47, 58, -47);
			Points(lines[4], 50.0, -50, 52, -50);
		}

		/// <summary>
		/// Pens and brushes: a path painted by STROKEANDFILLPATH is one closed outline of its lines and curves; a
		/// filled path of two figures is one path shape (its hole stays a hole), without outline when only filled;
		/// the null brush leaves a polygon unfilled, the null pen a rectangle without outline, both draw nothing.
		/// </summary>
		[Fact]
		public void PathsPensAndBrushesPaintAsSelected()
		{
			using var scope = new DocumentScope();
			var shapes = Paste(new Emf()
				.Pen(1, 0, ColorRef(255, 0, 0)).Record(EMR_SELECTOBJECT, 1)
				.Brush(2, ColorRef(0, 0, 255)).Record(EMR_SELECTOBJECT, 2)
				.Record(EMR_BEGINPATH).Record(EMR_MOVETOEX, 0, 0).Record(EMR_LINETO, 100, 0)
				.Points16(EMR_POLYBEZIERTO16, 100, 50, 50, 100, 0, 100)
				.Record(EMR_CLOSEFIGURE).Record(EMR_ENDPATH).Record(EMR_STROKEANDFILLPATH, 0, 0, 0, 0)
				.Record(EMR_BEGINPATH).Record(EMR_RECTANGLE, 0, 0, 100, 100).Record(EMR_RECTANGLE, 25, 25, 75, 75)
				.Record(EMR_ENDPATH).Record(EMR_FILLPATH, 0, 0, 0, 0)
				.Record(EMR_SELECTOBJECT, NULL_BRUSH)
				.Points(EMR_POLYGON, 0, 0, 100, 0, 50, 50)
				.Record(EMR_SELECTOBJECT, 2).Record(EMR_SELECTOBJECT, NULL_PEN)
				.Record(EMR_RECTANGLE, 0, 0, 10, 10)
				.Record(EMR_SELECTOBJECT, NULL_BRUSH)
				.Record(EMR_RECTANGLE, 0, 0, 10, 10)
				.ToArray());

			Assert.Equal(new[] { "B", "Pa", "P", "P" }, shapes.Select(s => s.ShortName));
			var outline = (BezierShape)shapes[0];
			// The line as a curve with its handles at its ends, the curve, then the line closing the figure.
			Points(outline.Points, 0.0, 0, 0, 0, 10, 0, 10, 0, 10, -5, 5, -10, 0, -10, 0, -10, 0, 0, 0, 0);
			Assert.Equal((Red, 0f, Blue), (outline.LineStyle.Color, outline.LineStyle.Width, ((FillSolid)outline.FillStyle.FillColor).Color));
			var holed = (PathShape)shapes[1];
			Assert.Equal(2, holed.PathElements.OfType<CadMath2D.Path.StartPathElement>().Count());
			Assert.Equal((0, Blue), (holed.LineStyle.Color >>> 24, ((FillSolid)holed.FillStyle.FillColor).Color));
			Assert.Equal((Red, 0), (((PolylineShape)shapes[2]).LineStyle.Color, ((FillSolid)((PolylineShape)shapes[2]).FillStyle.FillColor).Color >>> 24));
			Assert.Equal((0, Blue), (((PolylineShape)shapes[3]).LineStyle.Color >>> 24, ((FillSolid)((PolylineShape)shapes[3]).FillStyle.FillColor).Color));
		}

		/// <summary>
		/// Arcs turn counter-clockwise as seen unless SETARCDIRECTION says clockwise; a chord closes with a straight
		/// line, a pie through the centre, both filled; ANGLEARC draws a line from the current position to its start.
		/// </summary>
		[Fact]
		public void ArcsFollowTheArcDirection()
		{
			using var scope = new DocumentScope();
			var shapes = Paste(new Emf()
				.Record(EMR_SETARCDIRECTION, 2)
				.Record(EMR_ARC, 0, 0, 200, 200, 200, 100, 100, 0)
				.Record(EMR_SETARCDIRECTION, 1)
				.Record(EMR_CHORD, 0, 0, 200, 200, 200, 100, 100, 0)
				.Record(EMR_PIE, 0, 0, 200, 200, 200, 100, 100, 0)
				.Record(EMR_MOVETOEX, 0, 100)
				.Record(EMR_ANGLEARC, w =>
				{
					w.Write(100);
					w.Write(100);
					w.Write(100);
					w.Write(0f);
					w.Write(90f);
				})
				.ToArray());

			Assert.Equal(new[] { "A", "B", "B", "L", "A" }, shapes.Select(s => s.ShortName));
			var clockwise = (ArcShape)shapes[0];
			Near(10, -10, clockwise.P0);
			Assert.Equal((0.0, -270.0), (Math.Round(clockwise.StartAngle.NormalizeAngle360(), 9), Math.Round(clockwise.SweepAngle, 9)));
			var chord = ((BezierShape)shapes[1]).Points;
			Near(20, -10, chord[0]);
			Near(10, 0, chord[3]);
			Near(20, -10, chord[^1]);
			var pie = ((BezierShape)shapes[2]).Points;
			Near(10, -10, pie[6]);
			Near(20, -10, pie[^1]);
			Assert.True(((BezierShape)shapes[2]).FillStyle.FillColor is FillSolid { Color: unchecked((int)0xFFFFFFFF) });
			var line = (LineShape)shapes[3];
			Points(new[] { line.P0, line.P1 }, 0.0, -10, 20, -10);
			Assert.Equal((0.0, 90.0), (Math.Round(((ArcShape)shapes[4]).StartAngle.NormalizeAngle360(), 9), Math.Round(((ArcShape)shapes[4]).SweepAngle, 9)));
		}

		/// <summary>
		/// Text: the escapement turns it (counter-clockwise as seen), the alignment picks its basis point (top
		/// right here), TA_UPDATECP writes at the current position instead of the reference point.
		/// </summary>
		[Fact]
		public void TextFollowsEscapementAndAlignment()
		{
			using var scope = new DocumentScope();
			var shapes = Paste(new Emf()
				.Font(1, -30, 900, 400, "").Record(EMR_SELECTOBJECT, 1)
				.Record(EMR_SETTEXTALIGN, 2)
				.Text(100, 200, "up")
				.Record(EMR_SETTEXTALIGN, 1)
				.Record(EMR_MOVETOEX, 300, 400)
				.Text(0, 0, "cp")
				.ToArray());

			var texts = shapes.Cast<TextShape>().ToList();
			Assert.Equal((ShapeBasis.TopRight, 90.0, 3f, false), (texts[0].Basis, Math.Round(texts[0].Angle, 9), (float)Math.Round(texts[0].TextStyle.FontHeight, 5), texts[0].TextStyle.IsFontBold));
			Near(10, -20, texts[0].P0);
			Assert.Equal(ShapeBasis.TopLeft, texts[1].Basis);
			Near(30, -40, texts[1].P0);
		}

		/// <summary>
		/// A file that is not a metafile stops the import (no page is added); a file cut off inside a record
		/// keeps the records before the cut.
		/// </summary>
		[Fact]
		public void BadFileFailsAndCutOffFileKeepsWhatWasComplete()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			Assert.Throws<InvalidDataException>(() => Open(dir, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13 }));
			Assert.Empty(scope.Document.PageManager.Pages);

			var emf = new Emf().Record(EMR_MOVETOEX, 100, 100).Record(EMR_LINETO, 300, 100).Record(EMR_RECTANGLE, 400, 100, 600, 200).ToArray();
			var pm = Open(dir, emf.Take(emf.Length - 20 - 12).ToArray());
			Assert.Equal(new[] { "L" }, pm.Sheets[0].GetShapes(pm.Layers[0]).Select(s => s.ShortName));
		}
	}
}
