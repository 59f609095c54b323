/*
 * Writes the parenthesized tag(contents) text that ParSerializeReader parses, directly to a
 * TextWriter. Overloads taking a default omit the entry when the value equals it, so the reading
 * side must fall back to that default when the tag is absent. WriteBody nests entries and tracks
 * the indent level Ln applies at each new line. Numbers use the current culture; strings are
 * quoted and escaped by ConvertString.
 */
using static PreCad.Shape.Style.Gradient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CadMath2D;

namespace PreCad.Document.Serialize.ParSerialize
{
	internal class ParSerializeWriter
	{
		private readonly TextWriter _w;
		private readonly bool _indent;
		private int _level = 0;
		private MediaManager _mediaManager;

		public ParSerializeWriter(TextWriter w, bool indent = true, MediaManager mediaManager = null)
		{
			_w = w;
			_indent = indent;
            _mediaManager = mediaManager;
        }

		/// <summary>
		/// Tabs follow the newline, one per nesting level, only when indenting is on.
		/// </summary>
		public void Ln()
		{
			_w.WriteLine();
			if (_indent)
			{
				for (int i = 0; i < _level; i++)
				{
					_w.Write('\t');
				}
			}
		}

        /// <summary>
        /// Returns null when no MediaManager was given.
        /// </summary>
        public string WriteMediaFile(string name, byte[] data, string @extension)
        {
			return _mediaManager?.Write(name, data, @extension);
        }
        public void WriteComment(string comment)
		{
			_w.Write("//");
			_w.Write(comment);
			Ln();
		}
		public void WriteVoid(string tag)
		{
			_w.Write($"{tag}()");
		}
		public void WriteAny(string tag, string flag)
		{
			_w.Write($"{tag}({flag})");
		}
		public void WriteInt(string tag, int x, int defaultValue)
		{
			if (x != defaultValue)
			{
				_w.Write($"{tag}({x})");
			}
		}

		public void WriteInt(string tag, int x)
		{
			_w.Write($"{tag}({x})");
		}

		public void WriteHex(string tag, int x, int defaultValue)
		{
			if (x != defaultValue)
			{
				WriteHex(tag, x);
			}
		}

		/// <summary>
		/// Hex without padding, e.g. 255 gives 0xFF and -1 gives 0xFFFFFFFF; TokenToInt reads both
		/// back.
		/// </summary>
		public void WriteHex(string tag, int x)
		{
			_w.Write($"{tag}(0x{x:X})");
		}


		/// <summary>
		/// Always eight hex digits, e.g. 0x00FF00 gives 0x0000FF00.
		/// </summary>
		public static string ColorToParam(int c)
		{
			return $"0x{c:X8}";
		}

		public static string FloatToParam(float x)
		{
			return $"{x}";
		}

		public static string StringToParam(string s)
		{
			var converted = ConvertString(s);
			return "\"" + converted + "\"";
		}
		public void WriteColor(string tag, int c)
		{
			_w.Write( tag +"(" + ColorToParam(c) + ")" );
		}
		public void WriteColor(string tag, int c, int defaultColor)
		{
			if (c != defaultColor)
			{
				WriteColor(tag, c);
			}
		}

		public void WriteColorPair(string tag, int c1, int c2)
		{
			_w.Write($"{tag}({ColorToParam(c1)} {ColorToParam(c2)})");
		}

		public void WriteFloat(string tag, float x, float defaultValue)
		{
			if (x != defaultValue)
			{
				_w.Write($"{tag}({x})");
			}
		}

		public void WriteFloat(string tag, float x)
		{
			_w.Write($"{tag}({x})");
		}

		public void WriteDouble(string tag, double x, double defaultValue)
		{
			if (x != defaultValue)
			{
				_w.Write($"{tag}({x})");
			}
		}

		public void WriteDouble(string tag, double x)
		{
			_w.Write($"{tag}({x})");
		}

		public void WriteLong(string tag, long x)
		{
			_w.Write($"{tag}({x})");
		}

		public void WriteString(string tag, string s)
		{
            var converted = ConvertString(s);
			_w.Write($"{tag}(\"{converted}\")");
		}

		public void WriteString(string tag, string s, string defaultString)
		{
            if (s == defaultString)
			{
				return;
			}
			var converted = ConvertString(s);
			_w.Write($"{tag}(\"{converted}\")");
		}
		
		public void WriteBoolean(string tag, bool i)
		{
			string iii = i ? "1" : "0";
			_w.Write($"{tag}({iii})");
		}

		public void WriteBoolean(string tag, bool i, bool defValue )
		{
			if( defValue == i)
			{
				return;
			}
			WriteBoolean(tag, i );
		}

		public void WriteRect(string tag, CadRect r)
		{
			WriteDoubles(tag, r.Left,r.Bottom,r.Right,r.Top);
		}
		public void WritePoint(string tag, CadPoint p)
		{
			_w.Write($"{tag}({p.X} {p.Y})");
		}
		public void WritePointPair(string tag, CadPoint p0,CadPoint p1)
		{
			_w.Write($"{tag}({p0.X} {p0.Y} {p1.X} {p1.Y})");
		}

		public void WriteSize(string tag, CadSize s)
		{
			_w.Write($"{tag}({s.Width} {s.Height})");
		}

		/// <summary>
		/// With newLine, the body is indented one level deeper and the ')' goes on its own line at
		/// the outer level; newLine2 breaks the line after the ')'. The level is restored only when
		/// body returns normally.
		/// </summary>
		public void WriteBody(string tag, Action<ParSerializeWriter> body, bool newLine = true, bool newLine2 = false)
		{
			_w.Write($"{tag}(");
			if (newLine)
			{
				// Raising the level before Ln indents the body; lowering it before the second Ln
				// puts ')' at the outer level. For WriteBody("A", w => w.WriteInt("b", 1)) at
				// level 0 the output is A(, a tab and b(1), then ) on its own line.
				_level++;
				Ln();
			}
			body(this);
			if (newLine)
			{
				_level--;
				Ln();
			}
			_w.Write(')');
			if (newLine2)
			{
				Ln();
			}
		}

		/// <summary>
		/// Each value is preceded by a space, e.g. P( 1 2 3 4); ReadPoints reads it back as pairs.
		/// </summary>
		public void WritePoints(string tag, IReadOnlyList<CadPoint> points)
		{
			_w.Write(tag + "(");
			foreach (var p in points)
			{
				_w.Write($" {p.X} {p.Y}");
			}
			_w.Write( ')');
		}

		public void WriteGradientStopList(string tag, IReadOnlyList<GradientStop> values, int separate = 5)
		{
			_w.Write(tag + "(");
			for (int i = 0; i < values.Count; ++i)
			{
				// A line break comes before every separate-th item: with 5 and 12 stops, before
				// indexes 5 and 10. Zero or less disables breaks.
				if (separate >= 1 && i != 0 && (i % separate) == 0)
				{
					Ln();
				}
				_w.Write($" {values[i].Position} {ColorToParam(values[i].Color)}");
			}
			_w.Write(')');
		}

		public void WriteDoubleList(string tag, IReadOnlyList<double> values, int separate = 5)
		{
			_w.Write(tag + "(");
			for (int i = 0; i < values.Count; ++i)
			{
				if (separate >= 1 && i != 0 && (i % separate) == 0)
				{
					Ln();
				}
				_w.Write($" {values[i]}");
			}
			_w.Write(')');
		}

		public void WriteStringList(string tag, IReadOnlyList<string> values, int separate = 5)
		{
			_w.Write(tag + "(");
			for (int i = 0; i < values.Count; ++i)
			{
				if (separate >= 1 && i != 0 && (i % separate) == 0)
				{
					Ln();
				}
				string converted = ConvertString(values[i]);
				_w.Write(" \"" + converted + "\"");
			}
			_w.Write(')');
		}


		/// <summary>
		/// Base64 text is split into 76-character lines, each ending in a literal newline that
		/// skips Ln indentation; 100 characters become lines of 76 and 24. An empty buffer writes
		/// just the quotes around one newline.
		/// </summary>
		public void WriteBytes(string tag, byte[] buf)
		{
			var code = Convert.ToBase64String(buf);
			_w.Write($"{tag}(\"\n");
			for (int i = 0; i < code.Length; i += 76)
			{
				int len = (i + 76 < code.Length) ? 76 : code.Length - i;
				var substr = code.Substring(i, len);
				_w.Write($"{substr}\n");
			}
			_w.Write("\")");
		}

		/// <summary>
		/// Ln separates items but does not follow the last.
		/// </summary>
		public void WriteList<T>(IReadOnlyList<T> list, Action< ParSerializeWriter,T > action)
		{
			var len = list.Count;
            for (int i = 0; i < len; i++)
			{
				var item = list[i];
				action(this, item);

				if (i != len - 1)
				{
					Ln();
				}
			}
		}

		public void WriteDoubles(string tag, params double[] args)
		{
			_w.Write($"{tag}(");
			foreach (var a in args)
			{
				_w.Write($" {a}");
			}
			_w.Write(')');
		}

		/// <summary>
		/// Escapes quote, backslash, tab and newline, e.g. a"b becomes a\"b; all other characters,
		/// carriage return included, pass through unchanged.
		/// </summary>
		private static string ConvertString(string text)
		{
			var sb = new StringBuilder();
			foreach (char ch in text)
			{
				switch (ch)
				{
					case '\"': sb.Append("\\\""); continue;
					case '\\': sb.Append("\\\\"); continue;
					case '\t': sb.Append("\\t"); continue;
					case '\n': sb.Append("\\n"); continue;
					default: sb.Append(ch); continue;
				}
			}
			return sb.ToString();
		}

	}
}
