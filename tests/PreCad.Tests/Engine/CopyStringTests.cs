using CadMath2D;
using PreCad.Document;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using Xunit;

namespace PreCad.Tests.Engine
{
	/// <summary>
	/// The "PreCAD_Data" clipboard text of copy and paste. NativeCopyer takes it from
	/// DrawTool.CreateCopyString, which needs no DrawController, so it is built here by a tool as the
	/// program does. SelectTool.PasteFromeCopyString needs the DrawController for the target layers
	/// and the paste preview, so the text is read back by the same reader calls it makes
	/// (filetype check, "layer" tags, SerializeContext.Read for everything else).
	/// </summary>
	public class CopyStringTests
	{
		private static CadLayer Layer(string name) => new CadLayer { Name = name };

		/// <summary>The reading half of SelectTool.PasteFromeCopyString: each shape with the layer name before it.</summary>
		private static (bool isPreCadShapes, List<(CadShape shape, string layer)> items) ReadAsPaste(string copyString)
		{
			var items = new List<(CadShape, string)>();
			var ctx = new SerializeContext();
			var layerName = "";
			var isPreCadShapes = false;
			using var sr = new StringReader(copyString);
			var r = new ParSerializeReader(sr);
			r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
			{
				["filetype"] = x => isPreCadShapes = x.ReadString() == "precad_shapes",
				["shapes"] = x => x.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
				{
					["layer"] = y => layerName = y.ReadString(),
				}, (y, tag) => ctx.Read(y, tag, shape => items.Add((shape, layerName)))),
			});
			return (isPreCadShapes, items);
		}

		[Fact]
		public void CopiedShapesComeBackOnTheirLayersWithTheirOwnStyles()
		{
			var red = new LineShape { LineStyle = new LineStyle(unchecked((int)0xFFFF0000), 0.5f, LineTypeManager.LineTypeList[0], 0) };
			red.P0.Set(new CadPoint(1, 2));
			red.P1.Set(new CadPoint(11, 7));
			// Default style after a styled shape: the context must write the change back.
			var arc = new ArcShape { Radius = 4, StartAngle = 30, SweepAngle = -120 };
			arc.P0.Set(new CadPoint(-3, 5));
			var group = new GroupShape();
			var circle = new CircleShape { Radius = 2 };
			circle.P0.Set(new CadPoint(7, 7));
			group.Add(circle);
			var text = new TextShape { Text = "a \"quoted\" (1)\n2行目\\end" };
			text.P0.Set(new CadPoint(0, -4));
			var image = new ImageShape { Bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2, 255 }, Width = 20, Height = 10 };

			var map = new Dictionary<CadLayer, List<CadShape>>
			{
				[Layer("Walls")] = new() { red, arc, group },
				[Layer("Empty")] = new(),
				[Layer("注記 (A) \"x\"")] = new() { text, image },
			};
			var copy = new LineTool().CreateCopyString(map);

			var (isPreCad, items) = ReadAsPaste(copy);
			Assert.True(isPreCad);
			Assert.Equal(new[] { ("LineShape", "Walls"), ("ArcShape", "Walls"), ("GroupShape", "Walls"), ("TextShape", "注記 (A) \"x\""), ("ImageShape", "注記 (A) \"x\"") },
				items.Select(x => (x.shape.GetType().Name, x.layer)));

			var line = (LineShape)items[0].shape;
			Assert.True(CadPoint.PointEQ(new CadPoint(11, 7), line.P1));
			Assert.Equal(unchecked((int)0xFFFF0000), line.LineStyle.Color);
			Assert.Equal(0.5f, line.LineStyle.Width);
			var arc2 = (ArcShape)items[1].shape;
			Assert.True(arc2.LineStyle.Equals(new LineStyle()), "the arc took over the line's style");
			Assert.Equal((4.0, 30.0, -120.0), (arc2.Radius, arc2.StartAngle, arc2.SweepAngle));
			Assert.Equal(2.0, ((CircleShape)((GroupShape)items[2].shape).Shapes.Single()).Radius);
			Assert.Equal(text.Text, ((ITextShape)items[3].shape).Text);
			Assert.Equal(image.Bytes, ((ImageShape)items[4].shape).Bytes);

			// Nothing else is lost: copying what was pasted gives the same text again.
			var again = items.GroupBy(x => x.layer).ToDictionary(g => Layer(g.Key), g => g.Select(x => x.shape).ToList());
			Assert.Equal(copy, new LineTool().CreateCopyString(again));
		}
	}
}
