using CadMath2D;
using CncHobby;
using CncHobby.Milling;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using System.Reflection;
using System.Xml.Serialization;
using Xunit;
using static PreCad.Tests.Model.NonPublic;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// 009_CncHobby, through its two tools on the tests' ToolHost over the document. The milling tool's right
	/// click and its Load/Save buttons open Windows Forms file dialogs (which cannot load here): the tests run the
	/// tool's own steps that follow the dialogs (GetMillingParameter, WriteGCode, SetMillingParameter).
	/// </summary>
	[Collection("Document")]
	public class CncHobbyTests
	{
		/// <summary>
		/// Puts the shapes on the current layer and picks them with the tool, as the user selects them.
		/// </summary>
		private static void Select(PageManager pm, ToolHost host, params CadShape[] shapes)
		{
			foreach (var s in shapes)
			{
				pm.CurrentSheet!.GetShapes(pm.CurrentLayer!).Add(s);
				host.Pick(s, pm.CurrentLayer!, new CadPoint());
			}
		}

		/// <summary>
		/// As the right click's OnRButtonUp after its save dialog: the G-code of the selection for the tool's
		/// parameters, to their full depth, from the origin where the user clicked (here the drawing's origin,
		/// unless given).
		/// </summary>
		private static string[] WriteGCode(MillingGCodeTool tool, MillingParameter options, TempDir dir, CadPoint? origin = null)
		{
			if (origin != null)
			{
				typeof(MillingGCodeTool).GetField("mBasis", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(tool, origin);
			}
			Invoke(tool, "SetMillingParameter", options);
			var param = (MillingParameter)Invoke(tool, "GetMillingParameter")!;
			Invoke(tool, "WriteGCode", dir["part.ncd"], param, param.MillingDepth);
			return File.ReadAllLines(dir["part.ncd"]);
		}

		private static MillingParameter Options(double depth, double layerDepth) => new()
		{
			MillingDepth = depth,
			LayerDepth = layerDepth,
			StartHeight = 10,
			HoverHeight = 5,
			MillingStartGap = 0.1,
			FeedRate = 300,
			ZFeedRate = 30,
			SpindleSpeed = 1800,
		};

		[Fact]
		public void GCodeCutsTheSelectedShapesLayerByLayerToDepth()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			var tool = new MillingGCodeTool();
			var host = new ToolHost(tool);
			Select(pm, host,
				new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(10, 0) },
				new CircleShape { P0 = new CadPoint(30, 0), Radius = 5 });

			var gcode = WriteGCode(tool, Options(1, 0.5), dir);

			Assert.Equal(new[]
			{
				"G61", "G0 X0.0 Y0.0 Z0.0", "M3", "S1800",
				// Layer 1 (0.5 deep): the line from its nearer end, then the circle from its nearest quadrant point.
				"G0 X0.00000 Y0.00000 Z-9.90000", "G1 X0.00000 Y0.00000 Z-10.50000 F30", "G1 X10.00000 Y0.00000 F300",
				"G0 X10.00000 Y0.00000 Z-5.00000", "G0 X25.00000 Y0.00000 Z-5.00000", "G0 X25.00000 Y0.00000 Z-9.90000",
				"G1 X25.00000 Y0.00000 Z-10.50000 F30", "G2 X25.00000 Y0.00000 I5.00000 J0.00000 F300",
				// Layer 2 (1.0 deep): the circle where the tool is, then the line backwards.
				"G1 X25.00000 Y0.00000 Z-11.00000 F30", "G2 X25.00000 Y0.00000 I5.00000 J0.00000 F300",
				"G0 X25.00000 Y0.00000 Z-5.00000", "G0 X10.00000 Y0.00000 Z-5.00000", "G0 X10.00000 Y0.00000 Z-10.40000",
				"G1 X10.00000 Y0.00000 Z-11.00000 F30", "G1 X0.00000 Y0.00000 F300",
				"G0 X0.00000 Y0.00000 Z0.0", "M5", "G0 X0.0 Y0.0 Z0.0",
			}, gcode);
		}

		[Fact]
		public void MillingParametersAreSavedAndLoadedAsMillFiles()
		{
			using var dir = new TempDir();
			var options = new MillingParameter
			{
				MillingDepth = 2.5, LayerDepth = 0.4, FirstLayerDepth = 0.15, IsFirstLayerDepthEnable = true,
				LastLayerThickness = 0.05, IsLastLayerThicknessEnable = true, StartHeight = 12, HoverHeight = 3,
				MillingStartGap = 0.2, FeedRate = 450, ZFeedRate = 40, SpindleSpeed = 9000, IsPocketEnable = true, PocketDelta = 2,
			};
			var saving = new MillingGCodeTool();
			Invoke(saving, "SetMillingParameter", options);

			// As SaveParameter and LoadParameter after their dialogs.
			var serializer = new XmlSerializer(typeof(MillingParameter));
			using (var sw = new StreamWriter(dir["job.mill"], false))
			{
				serializer.Serialize(sw, Invoke(saving, "GetMillingParameter"));
			}
			var loading = new MillingGCodeTool();
			using (var sr = new StreamReader(dir["job.mill"]))
			{
				Invoke(loading, "SetMillingParameter", (MillingParameter)serializer.Deserialize(sr)!);
			}

			var loaded = (MillingParameter)Invoke(loading, "GetMillingParameter")!;
			foreach (var property in typeof(MillingParameter).GetProperties())
			{
				Assert.Equal(property.GetValue(options), property.GetValue(loaded));
			}
		}

		[Fact]
		public void ConnectivityCheckMarksTheLooseEndsOfOpenChains()
		{
			using var scope = new DocumentScope();
			var pm = scope.NewDocument();
			var tool = new ConnectivityCheckTool();
			var host = new ToolHost(tool);
			var closed = new PolylineShape { IsClosed = true };
			closed.AddPoints(new[] { new CadPoint(50, 0), new CadPoint(60, 0), new CadPoint(55, 8) });
			var arc = new ArcShape { P0 = new CadPoint(30, 0), Radius = 5, StartAngle = 180, SweepAngle = 180 };
			Select(pm, host,
				new LineShape { P0 = new CadPoint(10, 0), P1 = new CadPoint(10, 10) },
				new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(10, 0) },
				closed,
				// A slot: two lines joined by two half circles is closed.
				new LineShape { P0 = new CadPoint(25, 10), P1 = new CadPoint(35, 10) },
				new ArcShape { P0 = new CadPoint(35, 5), Radius = 5, StartAngle = -90, SweepAngle = 180 },
				new LineShape { P0 = new CadPoint(35, 0), P1 = new CadPoint(25, 0) },
				new ArcShape { P0 = new CadPoint(25, 5), Radius = 5, StartAngle = 90, SweepAngle = 180 });

			Assert.True(host.Command("ToolOption_ConnectivityCheck_Check"));

			var markers = pm.CurrentSheet!.GetShapes(pm.CurrentLayer!).OfType<MarkerShape>().ToList();
			Assert.Equal(2, markers.Count);
			Assert.Contains(markers, m => CadPoint.PointEQ(m.P0, new CadPoint(0, 0)));
			Assert.Contains(markers, m => CadPoint.PointEQ(m.P0, new CadPoint(10, 10)));
			Assert.All(markers, m => Assert.Equal("triangle", m.MarkerStyle.TypeName));
			Assert.Empty(host.SelectedShapes);
		}

		#region Rules: feeds and depths
		[Fact]
		public void PassesStepDownFromTheFirstLayerDepthToTheLastLayerThickness()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			var tool = new MillingGCodeTool();
			var host = new ToolHost(tool);
			Select(pm, host, new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(10, 0) });
			var options = Options(3, 0.7);
			options.IsFirstLayerDepthEnable = true;
			options.FirstLayerDepth = 0.2;
			options.IsLastLayerThicknessEnable = true;
			options.LastLayerThickness = 0.1;

			var gcode = WriteGCode(tool, options, dir);

			// Z counts down from the start height (10): the plunges of each pass, at the Z feed rate.
			var plunges = gcode.Where(l => l.StartsWith("G1") && l.Contains(" Z")).ToList();
			Assert.Equal(new[] { "-10.20000", "-10.90000", "-11.60000", "-12.30000", "-12.90000", "-13.00000" },
				plunges.Select(l => l.Split(' ')[3][1..]));
			Assert.All(plunges, l => Assert.EndsWith(" F30", l));
		}

		[Fact]
		public void ShortStepsAreCutInPocketModeAndLongOnesLifted()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			var tool = new MillingGCodeTool();
			var host = new ToolHost(tool);
			Select(pm, host,
				new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(10, 0) },
				new LineShape { P0 = new CadPoint(10, 1), P1 = new CadPoint(0, 1) },
				new LineShape { P0 = new CadPoint(0, 5), P1 = new CadPoint(10, 5) });
			var options = Options(0.5, 0.5);
			options.IsPocketEnable = true;
			options.PocketDelta = 1.5;

			var gcode = WriteGCode(tool, options, dir);

			var cut = gcode.SkipWhile(l => !l.StartsWith("G1 X10.00000 Y0.00000 F300")).Skip(1).Take(3).ToList();
			Assert.Equal(new[] { "G1 X10.00000 Y1.00000 F300", "G1 X0.00000 Y1.00000 F300", "G0 X0.00000 Y1.00000 Z-5.00000" }, cut);
		}

		[Fact]
		public void ArcsAreCutInTheirDirectionInDocumentLengthsFromTheOrigin()
		{
			using var scope = new DocumentScope();
			using var dir = new TempDir();
			var pm = scope.NewDocument();
			pm.CurrentSheet!.SetPaperScale(new PaperScale("1:2", 0.5));
			var tool = new MillingGCodeTool();
			var host = new ToolHost(tool);
			// A quarter arc counter-clockwise from (15, 10) to (10, 15) on paper, around (10, 10).
			Select(pm, host, new ArcShape { P0 = new CadPoint(10, 10), Radius = 5, StartAngle = 0, SweepAngle = 90 });

			var gcode = WriteGCode(tool, Options(1, 1), dir, new CadPoint(10, 10));

			// Document lengths are twice the paper ones; the tool enters at the end nearer the origin.
			var arcs = gcode.Where(l => l.StartsWith("G2") || l.StartsWith("G3")).ToList();
			Assert.Equal(new[] { "G3 X0.00000 Y10.00000 I-10.00000 J0.00000 F300" }, arcs);
			Assert.Contains("G1 X10.00000 Y0.00000 Z-11.00000 F30", gcode);
		}
		#endregion
	}
}
