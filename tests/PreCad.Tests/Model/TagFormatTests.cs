/*
 * Writes every kind of value ParSerializeWriter offers inside one doc body, then reads it back
 * with ParSerializeReader, using one handler per tag name and storing each result in a dictionary
 * to compare with what was written. The reader dispatches on names only, so the future body and
 * the deep body inside it, which have no handlers, must be skipped whole without disturbing the
 * tags that follow.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// The tag(value) text format under every file of the program: ParSerializeWriter writes
	/// it, the Tokenizer splits it and ParSerializeReader reads it back.
	/// </summary>
	public class TagFormatTests
	{
		[Fact]
		public void EveryKindOfValueIsReadBackAsWrittenAndUnknownTagsAreSkipped()
		{
			// Quotes, backslash, tab, newline, both parentheses and a double slash must all
			// survive escaping, and // must stay text rather than start a comment.
			var text = "quote \" backslash \\ tab \t newline \n ) ( // not a comment";
			// Every byte value from 0 to 199 goes through WriteBytes and must come back unchanged.
			var bytes = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
			var strings = Enumerable.Range(0, 7).Select(i => $"s{i}").ToList();
			var doubles = new List<double> { 0.5, -1.25, 3, 1e-7, 12345.678, 6, 7 };
			var stops = new List<Gradient.GradientStop> { new(0, unchecked((int)0xFF102030)), new(0.5f, 0x00ABCDEF) };
			var sw = new StringWriter();
			var w = new ParSerializeWriter(sw);
			w.WriteComment("written by a test");
			w.WriteBody("doc", x =>
			{
				// A tag the reader does not know (from a newer version) is skipped whole.
				x.WriteBody("future", y => { y.WriteString("x", "a)b(\""); y.WriteBody("deep", z => z.WriteDoubles("n", 1, 2)); });
				x.WriteString("s", text);
				x.WriteInt("i", -42);
				// The value equals the given default, and absent is never read back, so the writer
				// omits a value equal to its default.
				x.WriteInt("absent", 7, 7);
				// Written as hex but read with ReadInt, which still gives 255.
				x.WriteHex("h", 255);
				x.WriteColor("c", unchecked((int)0x80FF0000));
				// A line break between tags leaves the reading unchanged.
				x.Ln();
				x.WriteFloat("f", 1.5f);
				x.WriteDouble("d", -0.125);
				x.WriteBoolean("b", true);
				x.WritePoint("p", new CadPoint(1.5, -2));
				x.WritePoints("ps", new[] { new CadPoint(1, 2), new CadPoint(3, 4) });
				x.WriteRect("r", new CadRect(1, 2, 3, 4));
				x.WriteSize("sz", new CadSize(210, 297));
				x.WriteBytes("bytes", bytes);
				x.WriteStringList("sl", strings);
				x.WriteDoubleList("dl", doubles);
				x.WriteGradientStopList("gs", stops);
				// %l is written as it stands; ReadToken returns it as a Label token with that
				// text.
				x.WriteAny("label", "%l");
				x.WriteBody("nested", y => y.WriteVoid("v"));
			});

			var values = new Dictionary<string, object>();
			var r = new ParSerializeReader(new StringReader(sw.ToString()));
			// Handlers are keyed by tag name; doc and nested call ReadTags again for their own
			// children.
			r.ReadTags(new()
			{
				["doc"] = d => d.ReadTags(new()
				{
					["s"] = x => values["s"] = x.ReadString(),
					["i"] = x => values["i"] = x.ReadInt(),
					["absent"] = x => values["absent"] = x.ReadInt(),
					["h"] = x => values["h"] = x.ReadInt(),
					["c"] = x => values["c"] = x.ReadInt(),
					["f"] = x => values["f"] = x.ReadFloat(),
					["d"] = x => values["d"] = x.ReadDouble(),
					["b"] = x => values["b"] = x.ReadBoolean(),
					["p"] = x => values["p"] = x.ReadPoint(),
					["ps"] = x => { var l = new List<CadPoint>(); x.ReadPoints(l); values["ps"] = l; },
					["r"] = x => values["r"] = x.ReadRect(),
					["sz"] = x => values["sz"] = x.ReadSize(),
					["bytes"] = x => values["bytes"] = x.ReadBytes(),
					["sl"] = x => values["sl"] = x.ReadStringList(),
					["dl"] = x => values["dl"] = x.ReadDoubleList(),
					["gs"] = x => values["gs"] = x.ReadGradientStopList(),
					["label"] = x => values["label"] = x.ReadToken(),
					["nested"] = x => x.ReadTags(new() { ["v"] = v => values["v"] = true }),
				}),
			});

			Assert.Equal(text, values["s"]);
			Assert.Equal(-42, values["i"]);
			Assert.False(values.ContainsKey("absent"));
			Assert.Equal(255, values["h"]);
			Assert.Equal(unchecked((int)0x80FF0000), values["c"]);
			Assert.Equal(1.5f, values["f"]);
			Assert.Equal(-0.125, values["d"]);
			Assert.Equal(true, values["b"]);
			Assert.Equal((1.5, -2.0), (((CadPoint)values["p"]).X, ((CadPoint)values["p"]).Y));
			Assert.Equal(new[] { 1.0, 2, 3, 4 }, ((List<CadPoint>)values["ps"]).SelectMany(p => new[] { p.X, p.Y }));
			var rect = (CadRect)values["r"];
			Assert.Equal((1.0, 2.0, 3.0, 4.0), (rect.Left, rect.Bottom, rect.Right, rect.Top));
			Assert.Equal((210.0, 297.0), (((CadSize)values["sz"]).Width, ((CadSize)values["sz"]).Height));
			Assert.Equal(bytes, values["bytes"]);
			Assert.Equal(strings, values["sl"]);
			Assert.Equal(doubles, values["dl"]);
			Assert.Equal(stops, values["gs"]);
			var label = (Tokenizer.Token)values["label"];
			Assert.Equal((Tokenizer.TokenKind.Label, "%l"), (label.Kind, label.Value));
			Assert.Equal(true, values["v"]);
		}
	}
}
