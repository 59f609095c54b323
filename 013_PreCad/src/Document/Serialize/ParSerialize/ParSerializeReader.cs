/*
 * Parses the parenthesized tag(contents) text that ParSerializeWriter produces, taking tokens from
 * a Tokenizer and saving one back with SaveToken whenever it must look ahead. ReadTag, ReadTags
 * and ReadTags2 consume a name and its '(', let a callback read the contents, then require the
 * matching ')', so callbacks must stop before that ')'. Tags nobody handles are passed over by
 * SkipTag, so entries may come in any order and unknown ones are ignored.
 */
using static PreCad.Shape.Style.Gradient;
using System;
using System.Collections.Generic;
using System.IO;
using CadMath2D;

namespace PreCad.Document.Serialize.ParSerialize
{
	/// <summary>
	/// Parenthesize reader.
	/// </summary>
	internal class ParSerializeReader
	{
		private readonly Tokenizer mTokenizer;
		private MediaManager _mediaManager;

		public ParSerializeReader(TextReader s, MediaManager mediaManager = null)
		{
			mTokenizer = new Tokenizer(s);
			_mediaManager = mediaManager;
		}

       	/// <summary>
       	/// Returns null when no MediaManager was given.
       	/// </summary>
       	public byte[] ReadMediaFile(string name)
		{
			return _mediaManager?.Read(name);
		}

		/// <summary>
		/// Runs after a tag's '(' has been read. It discards tokens up to the ')' closing this
		/// level, or end of input, and saves that token back for the caller's ')' check. A nested
		/// '(' recurses, then consumes the inner ')' the recursion saved. For contents 1 b(2 3) 4)
		/// it drops 1, b, the inner group and 4, leaving the last ')'.
		/// </summary>
		public void SkipTag()
		{
			while (true)
			{
				Tokenizer.Token tok = mTokenizer.GetNextToken();

				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}
				// '('が出てきたら中まで読み飛ばす.
				if (tok.Kind == Tokenizer.TokenKind.LPar)
				{
					SkipTag();
					tok = mTokenizer.GetNextToken();
					if (tok.Kind == Tokenizer.TokenKind.Eof)
					{
						mTokenizer.SaveToken(tok);
						break;
					}
				}
			}
		}

		public void SaveToken(Tokenizer.Token tok)
		{
			mTokenizer.SaveToken(tok);
		}

		/// <summary>
		/// Reads the entry only if the next name equals tag. Another name is saved back and false
		/// returned so the caller can try a different tag. Any non-identifier, even ')' or end of
		/// input, throws.
		/// </summary>
		public bool ReadTag(string tag, Action<ParSerializeReader> action) 
		{
			Tokenizer.Token tok = mTokenizer.GetNextToken();
			if( tok.Kind != Tokenizer.TokenKind.Identifier)
			{
				throw new Exception($"Could not find tag:{tag}(found token was {tok})");
			}
			if (tok.Value != tag)
			{
				mTokenizer.SaveToken(tok);
				return false;
			}
			tok = mTokenizer.GetNextToken();
			if (tok.Kind != Tokenizer.TokenKind.LPar)
			{
				throw new Exception($"Could not find '(':{tag}(found token was {tok})");
			}
			action(this);

			tok = mTokenizer.GetNextToken();
			if (tok.Kind != Tokenizer.TokenKind.RPar)
			{
				throw new Exception($"Could not find ')':{tag}(found token was {tok})");
			}
			return true;
		}

		/// <summary>
		/// Reads sibling entries until a ')' or end of input, which is saved back for the enclosing
		/// reader. A tag missing from tagAction goes to elseFunc, and its contents are skipped when
		/// elseFunc is null or returns false.
		/// </summary>
		public void ReadTags(Dictionary<string, Action<ParSerializeReader>> tagAction, Func<ParSerializeReader, string, bool>? elseFunc = null)
		{
			while (true)
			{
				var tok = mTokenizer.GetNextToken();

				// タグが終了した.
				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}

				if (tok.Kind != Tokenizer.TokenKind.Identifier)
				{
					throw new Exception($"Could not find identifier.(found token is {tok})");
				}

				string tag = tok.Value;

				tok = mTokenizer.GetNextToken();
				if (tok.Kind != Tokenizer.TokenKind.LPar)
				{
					throw new Exception($"Could not find '(':{tag}(found token is {tok})");
				}

				if (tagAction.TryGetValue(tag, out var a))
				{
					a(this);
				}
				else if (elseFunc != null)
				{
					if( !elseFunc(this, tag))
					{
						SkipTag();
					}
				}
				else
				{
					SkipTag();
				}

				tok = mTokenizer.GetNextToken();
				if (tok.Kind != Tokenizer.TokenKind.RPar)
				{
					throw new Exception($"Could not find ')':{tag}(found token is {tok})");
				}
			}
		}

		/// <summary>
		/// Same loop as ReadTags, with one callback deciding per tag; returning false skips the
		/// rest of that entry.
		/// </summary>
		public void ReadTags2(Func<ParSerializeReader, string, bool> func)
		{
			while (true)
			{
				var tok = mTokenizer.GetNextToken();

				// タグが終了した.
				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}

				if (tok.Kind != Tokenizer.TokenKind.Identifier)
				{
					throw new Exception($"Could not find identifier.(found token is {tok})");
				}

				string tag = tok.Value;

				tok = mTokenizer.GetNextToken();
				if (tok.Kind != Tokenizer.TokenKind.LPar)
				{
					throw new Exception($"Could not find '(':{tag}(found token is {tok})");
				}

				if (!func(this, tag))
				{
					SkipTag();
				}

				tok = mTokenizer.GetNextToken();
				if (tok.Kind != Tokenizer.TokenKind.RPar)
				{
					throw new Exception($"Could not find ')':{tag}(found token is {tok})");
				}
			}
		}

		internal Tokenizer.Token GetNextToken()
		{
			return mTokenizer.GetNextToken();
        }
		/// <summary>
		/// Consumes the next token only when both kind and text match; otherwise it is saved back.
		/// </summary>
		public bool Match(Tokenizer.TokenKind kind, string tag)
		{
			var token = mTokenizer.GetNextToken();
			if( token.Kind == kind)
			{
                if (token.Value == tag)
				{
	                return true;
				}
			}
			mTokenizer.SaveToken(token);
			return false;
        }

		public bool Check(Tokenizer.TokenKind kind)
		{
			var token = mTokenizer.GetNextToken();
			mTokenizer.SaveToken(token);
			return token.Kind == kind;
        }



        /// <summary>
        /// An identifier is saved back and read as a tag sequence via ReadTags2; a label's text
        /// goes to labelAction; any other token, already consumed, goes to valueAction.
        /// </summary>
        public void ReadAny(
			Action<string> labelAction,
			Action<Tokenizer.Token> valueAction,
			Func<ParSerializeReader, string, bool> tagFunc)
		{
			var token = GetNextToken();
			switch (token.Kind)
			{
				case Tokenizer.TokenKind.Identifier:
					SaveToken(token);
                    ReadTags2(tagFunc);
					break;
                case Tokenizer.TokenKind.Label:
					labelAction(token.Value);
					break;
				default:
					valueAction(token);
					break;
			}
            return;
        }
		/// <summary>
		/// 空の値を読む
		/// </summary>
		public void ReadVoid()
		{
		}

		public string ReadString()
		{
			var tok = mTokenizer.GetNextToken();
			if (tok.Kind != Tokenizer.TokenKind.String)
			{
				throw new Exception($"ReadString::token is not String : {tok}");
			}

			return tok.GetString();
		}

		public static string TokenToString(Tokenizer.Token tok)
		{
			return tok.Value;
		}

		public Tokenizer.Token ReadToken()
		{
			return mTokenizer.GetNextToken();
		}

		public int ReadInt()
		{
			var tok = mTokenizer.GetNextToken();
			return TokenToInt(tok);
		}

		/// <summary>
		/// Text starting 0x or 0X with at least one more character is parsed as hex.
		/// Convert.ToInt32 with base 16 reads eight digits as two's complement, so 0xFF000000 from
		/// ColorToParam returns as -16777216. Text "0x" alone fails int.TryParse and throws.
		/// </summary>
		public static int TokenToInt(Tokenizer.Token tok)
		{
			// check Hex
			if (tok.Value.Length >= 3 && tok.Value[0] == '0')
			{
				if (tok.Value[1] == 'x' || tok.Value[1] == 'X')
				{
					return Convert.ToInt32(tok.Value.Substring(2), 16);
				}
			}
			int iii;
			if (int.TryParse(tok.Value, out iii))
			{
				return iii;
			}
			else
			{
				throw new Exception($"TokenToInt::token is not Number : {tok}");
			}
		}

		public double ReadDouble()
		{
			var tok = mTokenizer.GetNextToken();
			return TokenToDouble(tok);
		}

		/// <summary>
		/// double.TryParse uses the current culture, as the writer's number formatting does, so
		/// both sides need the same decimal separator.
		/// </summary>
		public static double TokenToDouble(Tokenizer.Token tok)
		{
			double i;
			if (double.TryParse(tok.Value, out i))
			{
				return i;
			}
			else
			{
				throw new Exception($"ReadDouble/Float::token is not Number : {tok}");
			}
		}

		public static float TokenToFloat(Tokenizer.Token tok)
		{
			return (float)TokenToDouble(tok);
		}

		public float ReadFloat()
		{
			return (float)ReadDouble();
		}

		/// <summary>
		/// Any nonzero integer is true and 0 is false, matching WriteBoolean's 1 and 0.
		/// </summary>
		public bool ReadBoolean()
		{
			var tok = mTokenizer.GetNextToken();
			int x;
			if (int.TryParse(tok.Value, out x))
			{
				return x != 0;
			}
			else
			{
				throw new Exception($"ReadBoolean::token is not Number : {tok}");
			}
		}

		/// <summary>
		/// The number is consumed either way; one not defined in T yields defaultValue.
		/// </summary>
		public int ReadEnum<T>( int defaultValue=0)
		{
			int x = ReadInt();
			if( !Enum.IsDefined(typeof(T), x ))
			{
				return defaultValue;
			}
			return x;
		}

		/// <summary>
		/// Only that each token's text parses as a double is checked, not its kind; x comes first,
		/// then y.
		/// </summary>
		public CadPoint ReadPoint()
		{
			var tok = mTokenizer.GetNextToken();
			double x;
			if (!double.TryParse(tok.Value, out x))
			{
				throw new Exception($"ReadPoint::token is not Number(1st) : {tok}");
			}

			tok = mTokenizer.GetNextToken();
			double y;
			if (!double.TryParse(tok.Value, out y))
			{
				throw new Exception($"ReadPoint::token is not Number(1st) : {tok}");
			}

			return new CadPoint(x, y);
		}

		public void ReadPoint(CadPoint p)
		{
			p.X = ReadDouble();
			p.Y = ReadDouble();
		}

		/// <summary>
		/// Order p0.X, p0.Y, p1.X, p1.Y matches WritePointPair.
		/// </summary>
		public void ReadPointPair(CadPoint p0, CadPoint p1)
		{
			p0.X = ReadDouble();
			p0.Y = ReadDouble();
			p1.X = ReadDouble();
			p1.Y = ReadDouble();
		}

		/// <summary>
		/// Clears the list, then reads x y pairs until ')' or end of input; the inverse of
		/// WritePoints.
		/// </summary>
		public void ReadPoints(IList<CadPoint> points)
		{
			points.Clear();
			for (;;)
			{
				var tok = mTokenizer.GetNextToken();
				// タグが終了した.
				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}
				mTokenizer.SaveToken(tok);
				double x = ReadDouble();
				double y = ReadDouble();
				points.Add(new CadPoint(x,y));
			}
		}

		/// <summary>
		/// Each stop is a float position then an int color read by TokenToInt, which takes the 0x
		/// hex WriteGradientStopList writes.
		/// </summary>
		public List<GradientStop> ReadGradientStopList()
		{
			var points = new List<GradientStop>();
			for (; ; )
			{
				var tok = mTokenizer.GetNextToken();
				// タグが終了した.
				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}
				mTokenizer.SaveToken(tok);
				float x = ReadFloat();
				int y = ReadInt();

				points.Add(new GradientStop(x, y));
			}
			return points;
		}

		/// <summary>
		/// This overload fills a CadPoint list from x y double pairs, exactly as ReadPoints does.
		/// </summary>
		public void ReadGradientStopList(IList<CadPoint> points)
		{
			points.Clear();
			for (; ; )
			{
				var tok = mTokenizer.GetNextToken();
				// タグが終了した.
				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}
				mTokenizer.SaveToken(tok);
				double x = ReadDouble();
				double y = ReadDouble();
				points.Add(new CadPoint(x, y));
			}
		}

		public List<string> ReadStringList()
		{
			var strings = new List<string>();
			for (; ; )
			{
				var tok = mTokenizer.GetNextToken();
				// タグが終了した.
				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}
				mTokenizer.SaveToken(tok);
				var str = ReadString();
				strings.Add(str);
			}
			return strings;
		}

		public List<double> ReadDoubleList()
		{
			var items = new List<double>();

			for (; ; )
			{
				var tok = mTokenizer.GetNextToken();
				// タグが終了した.
				if (tok.Kind == Tokenizer.TokenKind.Eof || tok.Kind == Tokenizer.TokenKind.RPar)
				{
					mTokenizer.SaveToken(tok);
					break;
				}
				mTokenizer.SaveToken(tok);
				double v = ReadDouble();
				items.Add(v);
			}
			return items;
		}
		/// <summary>
		/// Points stored as nested P(x y) entries; other tags inside are skipped.
		/// </summary>
		public void ReadPointsOld(IList<CadPoint> points)
		{
			points.Clear();
			ReadTags2((ParSerializeReader x, string tag) =>
			{
				if (tag == "P")
				{
					points.Add(x.ReadPoint());
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Object initializers run in written order: width before height here, and Left, Bottom,
		/// Right, Top in ReadRect, the order WriteRect emits.
		/// </summary>
		public CadSize ReadSize()
		{
			return new CadSize() { Width = ReadDouble(), Height = ReadDouble() };
		}

		public CadRect ReadRect()
		{
			return new CadRect(){ Left = ReadDouble(), Bottom = ReadDouble(), Right = ReadDouble(), Top = ReadDouble() };
		}

		/// <summary>
		/// Convert.FromBase64String ignores whitespace, so line breaks like those WriteBytes
		/// inserts are tolerated if they reach it.
		/// </summary>
		public byte[] ReadBytes()
		{
			var tok = mTokenizer.GetNextToken();
			if (tok.Kind != Tokenizer.TokenKind.String)
			{
				throw new Exception($"ReadBytes()::token is not String : {tok}");
			}

			var binary = Convert.FromBase64String(tok.GetString());

			return binary;
		}

		public string GetLastLexinfo()
		{
			return $"Line:{mTokenizer.LineNumber} Column:{mTokenizer.ColumnNumber} Token:{mTokenizer.CurrentToken}";
		}
	}
}
