/*
 * Sets line, fill, text, arrow, dimension and balloon attributes on one ToolAttributeManager,
 * writes them with WriteShapeStyles, then reads them into a new manager with ReadShapeStyles and
 * checks that each value returns. XDG_CONFIG_HOME points at a temp folder for the run and is
 * restored in finally, so the style files land under PreCad/Style in that folder.
 */
using PreCad.Shape.Style;
using PreCad.Tool.Helper;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// The current drawing attributes kept between sessions: DrawTool.SaveAttribute and
	/// LoadAttribute run ToolAttributeManager.WriteShapeStyles / ReadShapeStyles, one file per style
	/// in the settings folder "Style". The settings root (the user's application data, $XDG_CONFIG_HOME
	/// here) points at a temp folder meanwhile.
	/// </summary>
	[Collection("Document")]
	public class ToolAttributeTests
	{
		[Fact]
		public void SavedAttributesComeBackInTheNextSession()
		{
			using var dir = new TempDir();
			// The old value is kept so that finally can restore it even when an assertion fails.
			var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir.Path);
			try
			{
				var session = new ToolAttributeManager();
				session.SetToolAttribute(ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, unchecked((int)0xFF00FF00));
				session.SetToolAttribute(ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT, 0.7f);
				session.SetToolAttribute(ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING, "dashed");
				session.SetToolAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, new FillSolid(unchecked((int)0xFF123456)));
				session.SetToolAttribute(ShapeAttribute.ATTR_TEXT_STYLE_HEIGHT_FLOAT, 6f);
				// The value is stored as an int, but the assertion expects an ArrowType, and a
				// boxed int would not equal it, so reading returns the enum.
				session.SetToolAttribute(ShapeAttribute.ATTR_STARTARROW_STYLE_TYPE_INT, (int)ArrowType.FilledArrow);
				// The whole DimensionStyle, format included, is compared with Equals after the
				// round trip, so every part of it must survive the file.
				var dimension = new DimensionStyle { TextOffset = 2, FormatStyle = new DimensionFormat(3, true, "", "mm") };
				session.SetToolAttribute(ShapeAttribute.ATTR_DIMENSION_STYLE, dimension);
				session.SetToolAttribute(ShapeAttribute.ATTR_BALLOON_STYLE, new BalloonStyle { Radius = 9 });
				session.WriteShapeStyles();

				var next = new ToolAttributeManager();
				next.ReadShapeStyles();

				// Line.par under PreCad/Style in the config root shows where the line style is
				// written.
				Assert.True(File.Exists(Path.Combine(dir.Path, "PreCad", "Style", "Line.par")));
				Assert.Equal(unchecked((int)0xFF00FF00), next.GetToolAttribute(ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT));
				Assert.Equal(0.7f, next.GetToolAttribute(ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT));
				Assert.Equal("dashed", next.GetToolAttribute(ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING));
				Assert.Equal(new FillSolid(unchecked((int)0xFF123456)), next.GetToolAttribute(ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR));
				Assert.Equal(6f, next.GetToolAttribute(ShapeAttribute.ATTR_TEXT_STYLE_HEIGHT_FLOAT));
				Assert.Equal(ArrowType.FilledArrow, next.GetToolAttribute(ShapeAttribute.ATTR_STARTARROW_STYLE_TYPE_INT));
				Assert.Equal(dimension, next.GetToolAttribute(ShapeAttribute.ATTR_DIMENSION_STYLE));
				// Only the balloon's radius is compared; it was set as 9 and comes back as the
				// float 9f.
				Assert.Equal(9f, ((BalloonStyle)next.GetToolAttribute(ShapeAttribute.ATTR_BALLOON_STYLE)).Radius);
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
			}
		}
	}
}
