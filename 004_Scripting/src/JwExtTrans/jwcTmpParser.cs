/*
 * Turns a line-based drawing script into queued shape commands on the tool host, reading it once
 * from start to end in Parse. Split tokenizes each line. Bare coordinate lines fill a point buffer
 * that AddPoints turns into polyline segments. Two-letter commands either change parser state
 * (layer, line type, colors, font, text anchor, paper-scale flag) or emit a circle, arc, marker,
 * solid or text through the Add methods. Because that state is read when a shape is built, a
 * setting only affects lines after it, and every shape goes to ModifyCommands rather than being
 * drawn directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System;
using PreCad.Shape.Style;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using CadMath2D;
using PreCad.Plugin;
using PreCad.Utility;

namespace Scripting.JwExtTrans;

internal class JwcTmpParser
{
	/// <summary>
	/// Font settings for text shapes; starts from the JwExtTransValues defaults and is overwritten
	/// by "cn" commands.
	/// </summary>
	private class JwFontStyle
	{
		public float Space;

		/// <summary>
		/// Takes a 1-based size index; values outside 1..10 leave the style unchanged, and the
		/// decrement turns e.g. 3 into table slot 2.
		/// </summary>
		public void SetFromIndex(int i)
		{
			if (i >= 1 && i <= 10)
			{
				i--;
				Width = JwExtTransValues.JwFontWidths[i];
				Height = JwExtTransValues.JwFontHeights[i];
				Space = JwExtTransValues.JwFontSpaces[i];
				Pen = JwExtTransValues.JwFontPens[i];
			}
		}

		public string FontName = JwExtTransValues.JwFontName;

		public float Width = 3f;

		public float Height = 3f;

		/// <summary>
		/// The default font selection is also 1-based, hence the minus one.
		/// </summary>
		public int Pen = JwExtTransValues.JwFontPens[JwExtTransValues.JwFontSel - 1];
	}

	private PreCad.Plugin.IToolPluginHost mTool;

	private string Script;

	private StringReader mReader;

	private bool mIsPaperScale;

	private bool mRemoveSelectedShapes;

	private CadPoint mOrigin;

	private JwFontStyle mFontStyle = new JwFontStyle();

	/// <summary>
	/// Text anchor set by "cc"; it keeps the enum default until such a command appears.
	/// </summary>
	private ShapeBasis mTextBasis;

	/// <summary>
	/// Current line type, 1..9; 9 marks lines as construction lines instead of picking a type.
	/// </summary>
	private int mJwwLineType = JwExtTransValues.JwLineType;

	private int mJwwLineColor = JwExtTransValues.JwLineColor;

	/// <summary>
	/// Point color starts at the default line color and is changed only by "pn".
	/// </summary>
	private int mJwwPointColor = JwExtTransValues.JwLineColor;

	/// <summary>
	/// Color for "sl" solids, replaced by "lc" commands.
	/// </summary>
	private int mSolidColor = -8355712;

	/// <summary>
	/// The origin is added to every converted point unless the script switches to paper scale.
	/// </summary>
	public JwcTmpParser(PreCad.Plugin.IToolPluginHost tool, string script, CadPoint origin)
	{
		mTool = tool;
		Script = script;
		mOrigin = origin;
		mReader = new StringReader(Script);
	}

	/// <summary>
	/// Splits on whitespace, except that a '"' or '#' ends splitting and that token keeps the rest
	/// of the line, spaces included. For example, ch 1 2 "a b gives four tokens, the last being "a
	/// b with its quote.
	/// </summary>
	public static List<string> Split(string line)
	{
		List<string> list = new List<string>();
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (c == '"' || c == '#')
			{
				list.Add(line.Substring(i));
				break;
			}
			if (char.IsWhiteSpace(c))
			{
				if (stringBuilder.Length > 0)
				{
					list.Add(stringBuilder.ToString());
					stringBuilder.Clear();
				}
				continue;
			}
			stringBuilder.Append(c);
		}
		if (stringBuilder.Length > 0)
		{
			list.Add(stringBuilder.ToString());
		}
		return list;
	}

	public void Parse()
	{
		PreCad.Document.CadLayer curLayer = mTool.CurrentLayer;
		// The first line is checked on its own: none means empty input, and "hq" means the script
		// made no change. Both abort with an exception before anything is queued.
		string text = mReader.ReadLine();
		if (text == null)
		{
			throw new Exception("File 'jwc_temp.txt' is empty");
		}
		if (text == "hq")
		{
			throw new Exception("Unchanged");
		}
		// Pending polyline vertices, flushed on a blank line, on a four-number line and at the end
		// of input.
		List<CadPoint> list = new List<CadPoint>();
		while (text != null)
		{
			List<string> list2 = Split(text);
			if (list2.Count == 0)
			{
				AddPoints(list, curLayer);
			}
			else if (double.TryParse(list2[0], out var result))
			{
				if (list2.Count > 1 && double.TryParse(list2[1], out var result2))
				{
					if (list2.Count > 2 && double.TryParse(list2[2], out var result3) && list2.Count > 3 && double.TryParse(list2[3], out var result4))
					{
						AddPoints(list, curLayer);
						AddLine(Convert(result, result2), Convert(result3, result4), curLayer);
					}
					else
					{
						list.Add(Convert(result, result2));
					}
				}
			}
			else if (list2[0].StartsWith("lyn"))
			{
				// The rename takes the raw text after "lyn", so spaces in the name survive.
				int num = text.IndexOf("lyn") + 3;
				string text2 = General.SubString(text, num);
				if (mTool.IsNewLayerNameValid(text2))
				{
					mTool.ModifyCommands.Add(new ChangeLayerNameCommand(curLayer, text2));
				}
			}
			else
			{
				// The third character is one hex digit choosing the layer; an index past the last
				// layer is clamped to it, e.g. "lyf" with 4 layers picks index 3. A non-hex
				// character makes Convert.ToInt32 throw.
				if (list2[0].StartsWith("ly"))
				{
					char c = list2[0][2];
					int num2 = System.Convert.ToInt32(c.ToString(), 16);
					if (num2 >= mTool.Layers.Count)
					{
						num2 = mTool.Layers.Count - 1;
					}
					curLayer = mTool.Layers[num2];
				}
				if (list2[0].StartsWith("lt"))
				{
					char c = list2[0][2];
					// A digit 1..9 after "lt"; anything else resets to 1, which keeps
					// JwwToPreLineTypes[mJwwLineType - 1] in range.
					if (!int.TryParse(c.ToString(), out mJwwLineType) || mJwwLineType > 9 || mJwwLineType <= 0)
					{
						mJwwLineType = 1;
					}
				}
				else if (list2[0].StartsWith("lc"))
				{
					// The two characters after "lc" decide: 1..9 set both the line and solid
					// colors, while 10 reads a packed integer from the next token for the solid
					// color only.
					if (int.TryParse(General.SubString(list2[0], 2, 2), out var result5))
					{
						if (result5 == 10)
						{
							if (list2.Count > 1 && int.TryParse(list2[1], out var result6))
							{
								// The low byte is passed first, then the second and third bytes;
								// e.g. 255 gives ColorHelper.Rgb(255, 0, 0).
								mSolidColor = ColorHelper.Rgb(result6 & 0xFF, (result6 >> 8) & 0xFF, (result6 >> 16) & 0xFF);
							}
						}
						else if (result5 >= 1 && result5 <= 9)
						{
							mJwwLineColor = result5;
							mSolidColor = JwExtTransValues.ConvertColor(result5);
						}
					}
				}
				else if (list2[0].StartsWith("pn"))
				{
					char c = list2[0][2];
					// The point color digit follows the same 1..9 rule as "lt", falling back to 1.
					if (!int.TryParse(c.ToString(), out mJwwPointColor) || mJwwPointColor > 9 || mJwwPointColor <= 0)
					{
						mJwwPointColor = 1;
					}
				}
				else if (list2[0].StartsWith("cn"))
				{
					// "cn" followed by digits picks a size preset 1..10, and "cn10" reads both
					// digits. A bare "cn" takes the font name between '<' and '>' in the next
					// token.
					if (list2[0].Length > 2)
					{
						char c = list2[0][2];
						if (c >= '1' && c <= '9' && int.TryParse(General.SubString(list2[0], 2, 2), out var result7) && result7 >= 1 && result7 <= 10)
						{
							mFontStyle.SetFromIndex(result7);
						}
					}
					else if (list2.Count >= 2)
					{
						int num3 = list2[1].IndexOf('<');
						int num4 = list2[1].IndexOf('>');
						mFontStyle.FontName = General.SubString(list2[1], num3 + 1, num4 - num3 - 1);
					}
				}
				else if (list2[0].StartsWith("cc"))
				{
					if (list2[0].Length > 2)
					{
						char c = list2[0][2];
						// Digits 1..8 map to anchors in reading order from the top left; any other
						// character gives BottomRight.
						ShapeBasis shapeBasis = c switch
						{
							'1' => ShapeBasis.TopLeft,
							'2' => ShapeBasis.TopCenter,
							'3' => ShapeBasis.TopRight,
							'4' => ShapeBasis.CenterLeft,
							'5' => ShapeBasis.Center,
							'6' => ShapeBasis.CenterRight,
							'7' => ShapeBasis.BottomLeft,
							'8' => ShapeBasis.BottomCenter,
							_ => ShapeBasis.BottomRight,
						};
						mTextBasis = shapeBasis;
					}
				}
				else
				{
					// The remaining commands are keyed on their first two characters only.
					switch (General.SubString(list2[0], 0, 2))
					{
					case "he":
					{
						// "he" aborts the whole parse with the text after it as the message;
						// shapes already queued stay in ModifyCommands.
						int num5 = text.IndexOf("he");
						throw new Exception("Error: " + General.SubString(text, num5 + 2));
					}
					case "hd":
						// This only sets a flag; the removal is queued after the loop.
						mRemoveSelectedShapes = true;
						break;
					case "bz":
						// From here on, coordinates and radii are taken as paper values with no
						// origin offset; earlier lines are unaffected.
						mIsPaperScale = true;
						break;
					case "ci":
					{
						// Form is "ci x y r [start end flatness angle]" with at least three
						// numbers. The defaults (start = end = 0, flatness 1, angle 0) give an
						// unrotated full circle.
						double VarR2 = 0.0;
						double VarR3 = 0.0;
						double VarR4 = 1.0;
						double VarR5 = 0.0;
						List<double> values2 = GetValues(list2, 1);
						if (values2.Count >= 3)
						{
							if (values2.Count >= 4)
							{
								VarR2 = values2[3];
							}
							if (values2.Count >= 5)
							{
								VarR3 = values2[4];
							}
							if (values2.Count >= 6)
							{
								VarR4 = values2[5];
							}
							if (values2.Count >= 7)
							{
								VarR5 = values2[6];
							}
							AddCircle(Convert(values2[0], values2[1]), Convert(values2[2]), VarR4, VarR2, VarR3, VarR5, curLayer);
						}
						break;
					}
					case "pt":
					{
						// "pt x y" places a circle marker.
						List<double> values3 = GetValues(list2, 1);
						if (values3.Count >= 2)
						{
							AddMarker(Convert(values3[0], values3[1]), curLayer);
						}
						break;
					}
					case "sl":
					{
						List<double> vs = GetValues(list2, 1);
						AddSolid(vs, curLayer);
						break;
					}
					case "cs":
					case "ch":
					{
						// Reads up to four numbers. With three, the text runs along (100, 0) and
						// is the last token. With four, values 2 and 3 give the direction and the
						// text is token 5, the quoted token Split keeps whole, cut from index 1
						// past its quote.
						List<double> values = GetValues(list2, 1, 4);
						if (values.Count >= 3 && values.Count < 4)
						{
							AddText(Convert(values[0], values[1]), new CadPoint(100.0, 0.0), General.SubString(list2.Last(), 1), curLayer);
						}
						else if (values.Count == 4)
						{
							AddText(Convert(values[0], values[1]), new CadPoint(values[2], values[3]), General.SubString(list2[5], 1), curLayer);
						}
						break;
					}
					}
				}
			}
			text = mReader.ReadLine();
		}
		// Flushes the vertices left when input ends without a blank line.
		AddPoints(list, curLayer);
		if (mRemoveSelectedShapes)
		{
			// Removal commands follow all new-shape commands, and the selection is cleared
			// afterwards.
			foreach (HitShape selectedShape in mTool.SelectedShapes)
			{
				mTool.ModifyCommands.Add(new RemoveShapeCommand(selectedShape.Hit));
			}
			mTool.SelectedShapes.Clear();
		}
	}

	/// <summary>
	/// Reads consecutive numeric tokens from startIndex and stops at the first non-number, so
	/// trailing text is ignored.
	/// </summary>
	private List<double> GetValues(IReadOnlyList<string> tokens, int startIndex)
	{
		List<double> list = new List<double>();
		for (int i = startIndex; i < tokens.Count; i++)
		{
			if (!double.TryParse(tokens[i], out var result))
			{
				break;
			}
			list.Add(result);
		}
		return list;
	}

	/// <summary>
	/// Works the same way but reads at most count tokens.
	/// </summary>
	private List<double> GetValues(IReadOnlyList<string> tokens, int startIndex, int count)
	{
		List<double> list = new List<double>();
		for (int i = startIndex; i < tokens.Count && i < startIndex + count; i++)
		{
			if (!double.TryParse(tokens[i], out var result))
			{
				break;
			}
			list.Add(result);
		}
		return list;
	}

	/// <summary>
	/// A single buffered point is dropped. Two or more become a polyline that GetShapeSegment
	/// breaks into segments, each queued as its own shape. The buffer is cleared in every case.
	/// </summary>
	private void AddPoints(List<CadPoint> pts, PreCad.Document.CadLayer layer)
	{
		if (pts.Count > 1)
		{
			PolylineShape polylineShape = new PolylineShape();
			ApplyLineAttribute(polylineShape);
			polylineShape.AddPoints(pts);
			List<CadShape> list = new List<CadShape>();
			polylineShape.GetShapeSegment(mTool.DrawContext, list);
			foreach (CadShape item in list)
			{
				mTool.ModifyCommands.Add(new NewShapeCommand(item, layer));
			}
		}
		pts.Clear();
	}

	private void AddLine(CadPoint p0, CadPoint p1, PreCad.Document.CadLayer layer)
	{
		LineShape lineShape = new LineShape();
		lineShape.P0.Set(p0);
		lineShape.P1.Set(p1);
		ApplyLineAttribute(lineShape);
		mTool.ModifyCommands.Add(new NewShapeCommand(lineShape, layer));
	}

	/// <summary>
	/// Four values make a line in the solid color, and six or eight make a filled triangle or
	/// quadrilateral; any other count adds nothing.
	/// </summary>
	private void AddSolid(IReadOnlyList<double> vs, PreCad.Document.CadLayer layer)
	{
		switch (vs.Count)
		{
		case 4:
		{
			LineShape lineShape = new LineShape();
			lineShape.P0.Set(Convert(vs[0], vs[1]));
			lineShape.P1.Set(Convert(vs[2], vs[3]));
			lineShape.LineStyle.Color = mSolidColor;
			mTool.ModifyCommands.Add(new NewShapeCommand(lineShape, layer));
			break;
		}
		case 6:
		case 8:
		{
			PolylineShape polylineShape = new PolylineShape();
			for (int i = 0; i < vs.Count; i += 2)
			{
				polylineShape.AddPoint(Convert(vs[i], vs[i + 1]));
			}
			polylineShape.LineStyle.Color = 16777215;
			polylineShape.FillStyle = FillStyle.CreateSolidFillStyle(mSolidColor);
			mTool.ModifyCommands.Add(new NewShapeCommand(polylineShape, layer));
			break;
		}
		}
	}

	private void AddMarker(CadPoint p0, PreCad.Document.CadLayer layer)
	{
		MarkerShape markerShape = new MarkerShape();
		ApplyMarkerAttribute(markerShape);
		markerShape.P0.Set(p0);
		// Markers are always circles of size 1, colored by ApplyMarkerAttribute.
		markerShape.MarkerStyle.TypeName = "circle";
		markerShape.MarkerStyle.Size = 1f;
		mTool.ModifyCommands.Add(new NewShapeCommand(markerShape, layer));
	}

	private void AddCircle(CadPoint p0, double radius, double flatness, double start, double end, double angle, PreCad.Document.CadLayer layer)
	{
		// A zero flatness is read as 1.
		if (CadMath.FloatEQ(flatness, 0.0))
		{
			flatness = 1.0;
		}
		// Equal angles, or 0 to 360, give a full circle. Otherwise the result is an arc from start
		// whose sweep comes from CadMath.SubtractAngleDeg(end, start).
		if (CadMath.FloatEQ(start, end) || (CadMath.FloatEQ(start, 0.0) && CadMath.FloatEQ(end, 360.0)))
		{
			CircleShape circleShape = new CircleShape();
			ApplyLineAttribute(circleShape);
			circleShape.P0.Set(p0);
			circleShape.Radius = radius;
			circleShape.Flatness = flatness;
			circleShape.Angle = angle;
			mTool.ModifyCommands.Add(new NewShapeCommand(circleShape, layer));
			return;
		}
		ArcShape arcShape = new ArcShape();
		ApplyLineAttribute(arcShape);
		arcShape.P0.Set(p0);
		arcShape.Radius = radius;
		arcShape.Flatness = flatness;
		arcShape.Angle = angle;
		arcShape.StartAngle = start;
		arcShape.SweepAngle = CadMath.SubtractAngleDeg(end, start);
		mTool.ModifyCommands.Add(new NewShapeCommand(arcShape, layer));
	}

	private void AddText(CadPoint p0, CadPoint p1, string text, PreCad.Document.CadLayer layer)
	{
		TextShape textShape = new TextShape();
		textShape.Text = text;
		textShape.Basis = mTextBasis;
		// A zero direction leaves the default angle.
		if (!p1.IsZero())
		{
			textShape.Angle = p1.GetAngle360();
		}
		textShape.P0.Set(p0);
		textShape.TextStyle.FontSpace = mFontStyle.Space;
		textShape.TextStyle.FontHeight = mFontStyle.Height;
		// Width is stored as a ratio to height; e.g. width 2 and height 4 give a scale of 0.5.
		textShape.TextStyle.FontWidthScale = mFontStyle.Width / mFontStyle.Height;
		textShape.TextStyle.FontName = mFontStyle.FontName;
		textShape.TextStyle.Color = JwExtTransValues.ConvertColor(mFontStyle.Pen);
		mTool.ModifyCommands.Add(new NewShapeCommand(textShape, layer));
	}

	/// <summary>
	/// Without "bz", a document point is mapped to paper and shifted by mOrigin; after "bz" it is
	/// used as given.
	/// </summary>
	private CadPoint Convert(double x, double y)
	{
		if (!mIsPaperScale)
		{
			return mTool.DocToPaper(new CadPoint(x, y), true) + mOrigin;
		}
		return new CadPoint(x, y);
	}

	/// <summary>
	/// A radius is a length, so it is scaled but not shifted by the origin.
	/// </summary>
	private double Convert(double x)
	{
		if (!mIsPaperScale)
		{
			return mTool.DocToPaper(x, true);
		}
		return x;
	}

	/// <summary>
	/// Attribute 100 is expected to hold the LineStyle, and shapes without one are left untouched.
	/// Type 9 or color 9 makes a construction line and skips setting that type or color.
	/// </summary>
	private void ApplyLineAttribute(CadShape s)
	{
		if (s.GetAttribute(100) is LineStyle lineStyle)
		{
			if (mJwwLineType == 9)
			{
				lineStyle.IsConstruction = true;
			}
			else
			{
				lineStyle.LineType = JwExtTransValues.JwwToPreLineTypes[mJwwLineType - 1];
			}
			if (mJwwLineColor == 9)
			{
				lineStyle.IsConstruction = true;
			}
			else
			{
				lineStyle.Color = JwExtTransValues.ConvertColor(mJwwLineColor);
			}
		}
	}

	/// <summary>
	/// Markers take their color from the "pn" point color, while construction marking follows line
	/// color 9.
	/// </summary>
	private void ApplyMarkerAttribute(CadShape s)
	{
		if (s.GetAttribute(100) is LineStyle lineStyle)
		{
			if (mJwwLineColor == 9)
			{
				lineStyle.IsConstruction = true;
			}
			else
			{
				lineStyle.Color = JwExtTransValues.ConvertColor(mJwwPointColor);
			}
		}
	}
}
