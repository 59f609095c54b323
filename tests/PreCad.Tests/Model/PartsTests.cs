/*
 * Round-trips a parts group through PartsHelper: one part with a circle and a nested group of a
 * line and text, and one part with no shapes, are saved with SavePartsList, read back with
 * ReadPartsFile and saved again. The read parts are checked field by field, and the second save
 * must produce exactly the text of the first.
 */
using CadMath2D;
using PreCad.Parts;
using PreCad.Shape;
using PreCad.Shape.Style;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// The parts group file (.pcp, "precad_parts"), written and read by PartsHelper.
	/// </summary>
	public class PartsTests
	{
		[Fact]
		public void PartsFileKeepsEveryPartWithItsShapes()
		{
			using var dir = new TempDir();
			var group = new PartsGroup(dir["Fittings.pcp"]);
			// The name contains quotes, so the round trip also covers string escaping.
			var bolt = new CadParts { Name = "Bolt \"M6\"", Scale = 0.5, Bounds = new CadRect(-5, -5, 5, 15), Origin = new CadPoint(0, 5) };
			bolt.Shapes.Add(new CircleShape { P0 = new CadPoint(0, 0), Radius = 5, LineStyle = new LineStyle { Color = unchecked((int)0xFF0000FF), Width = 0.3f } });
			var g = new GroupShape();
			g.Add(new LineShape { P0 = new CadPoint(-3, 0), P1 = new CadPoint(3, 15) });
			g.Add(new TextShape { Text = "M6", P0 = new CadPoint(0, 16) });
			bolt.Shapes.Add(g);
			var empty = new CadParts { Name = "Empty" };

			PartsHelper.SavePartsList(group, new[] { bolt, empty });
			var written = File.ReadAllText(group.FilePath);
			// The list starts with a placeholder part, yet exactly two names come back, so
			// ReadPartsFile replaces the list's contents rather than appending to them.
			var read = new List<CadParts> { new() };
			PartsHelper.ReadPartsFile(group, read);

			Assert.StartsWith("filetype(\"precad_parts\")", written);
			Assert.Equal(new[] { "Bolt \"M6\"", "Empty" }, read.Select(p => p.Name));
			var b = read[0];
			Assert.Equal((0.5, -5.0, -5.0, 5.0, 15.0, 0.0, 5.0), (b.Scale, b.Bounds.Left, b.Bounds.Bottom, b.Bounds.Right, b.Bounds.Top, b.Origin.X, b.Origin.Y));
			Assert.Equal(new[] { "C", "G" }, b.Shapes.Select(s => s.ShortName));
			Assert.Equal(unchecked((int)0xFF0000FF), ((CircleShape)b.Shapes[0]).LineStyle.Color);
			Assert.Equal("M6", ((GroupShape)b.Shapes[1]).Shapes.OfType<TextShape>().Single().Text);
			Assert.Empty(read[1].Shapes);

			// Saving what was read must reproduce the first file character for character, so a
			// read loses nothing and reorders nothing.
			PartsHelper.SavePartsList(group, read);
			Assert.Equal(written, File.ReadAllText(group.FilePath));
		}
	}
}
