using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PreCad.Document.Serialize.ParSerialize
{
	/// <summary>
	/// Splits parenthesized text, as written by ParSerializeWriter, into tokens: '(' and ')', tag
	/// identifiers, quoted strings, %labels and plain values (numbers, hex colours). Text from "//"
	/// to the end of the line is a comment. Tokens handed back with SaveToken are returned again,
	/// last saved first.
	/// </summary>
	internal class Tokenizer
	{
		/// <summary>
		/// Kinds of token.
		/// </summary>
		internal enum TokenKind
		{
			/// <summary>End of input; returned again on every later call.</summary>
			Eof,
			/// <summary>'('</summary>
			LPar,
			/// <summary>')'</summary>
			RPar,
			/// <summary>A word starting with a letter or '_', such as a tag name.</summary>
			Identifier,
			/// <summary>Any other word: numbers, "0xFF000000" and the like.</summary>
			Number,
			/// <summary>A quoted string; Value holds the text between the quotes as written.</summary>
			String,
			/// <summary>A word starting with '%', such as "%l"; Value keeps the '%'.</summary>
			Label,
		}

		/// <summary>
		/// One token and the place where it starts (1-based line and column).
		/// </summary>
		internal class Token
		{
			public TokenKind Kind { get; }
			public string Value { get; }
			public int LineNumber { get; }
			public int ColumnNumber { get; }

			public Token(TokenKind kind, string value, int lineNumber, int columnNumber)
			{
				Kind = kind;
				Value = value;
				LineNumber = lineNumber;
				ColumnNumber = columnNumber;
			}

			/// <summary>
			/// Undoes the escapes ParSerializeWriter writes in strings: \" \\ \t \n. A backslash
			/// before any other character is dropped and the character kept.
			/// </summary>
			public string GetString()
			{
				if (Value.IndexOf('\\') < 0)
				{
					return Value;
				}
				var sb = new StringBuilder(Value.Length);
				for (int i = 0; i < Value.Length; i++)
				{
					char ch = Value[i];
					if (ch == '\\' && i + 1 < Value.Length)
					{
						i++;
						switch (Value[i])
						{
							case 't': sb.Append('\t'); break;
							case 'n': sb.Append('\n'); break;
							default: sb.Append(Value[i]); break;
						}
					}
					else
					{
						sb.Append(ch);
					}
				}
				return sb.ToString();
			}

			public override string ToString()
			{
				return $"{Kind}:{Value}";
			}
		}

		private readonly TextReader mReader;
		private readonly Stack<Token> mSavedTokens = new();
		private int mLine = 1;
		private int mColumn = 0;

		public Tokenizer(TextReader reader)
		{
			mReader = reader;
		}

		/// <summary>
		/// The token returned last, null before the first call.
		/// </summary>
		public Token? CurrentToken { get; private set; }

		/// <summary>
		/// Line of the last returned token, or of the reading position before any token.
		/// </summary>
		public int LineNumber => CurrentToken?.LineNumber ?? mLine;

		/// <summary>
		/// Column of the last returned token, or of the reading position before any token.
		/// </summary>
		public int ColumnNumber => CurrentToken?.ColumnNumber ?? mColumn;

		/// <summary>
		/// Hands a token back; the next GetNextToken returns it.
		/// </summary>
		public void SaveToken(Token tok)
		{
			mSavedTokens.Push(tok);
		}

		public Token GetNextToken()
		{
			CurrentToken = mSavedTokens.Count > 0 ? mSavedTokens.Pop() : ReadToken();
			return CurrentToken;
		}

		private int Read()
		{
			int c = mReader.Read();
			if (c == '\n')
			{
				mLine++;
				mColumn = 0;
			}
			else if (c >= 0)
			{
				mColumn++;
			}
			return c;
		}

		private static bool IsDelimiter(int c)
		{
			return c < 0 || c == '(' || c == ')' || c == '"' || char.IsWhiteSpace((char)c);
		}

		private Token ReadToken()
		{
			while (true)
			{
				int c = mReader.Peek();
				if (c < 0)
				{
					return new Token(TokenKind.Eof, "", mLine, mColumn + 1);
				}
				if (char.IsWhiteSpace((char)c))
				{
					Read();
					continue;
				}

				int line = mLine;
				int column = mColumn + 1;
				switch (c)
				{
					case '(':
						Read();
						return new Token(TokenKind.LPar, "(", line, column);
					case ')':
						Read();
						return new Token(TokenKind.RPar, ")", line, column);
					case '"':
						Read();
						return new Token(TokenKind.String, ReadStringBody(line, column), line, column);
				}

				string word = ReadWord();
				if (word.StartsWith("//"))
				{
					// コメントは行末まで読み飛ばす
					SkipLine();
					continue;
				}
				if (word[0] == '%')
				{
					return new Token(TokenKind.Label, word, line, column);
				}
				if (char.IsLetter(word[0]) || word[0] == '_')
				{
					return new Token(TokenKind.Identifier, word, line, column);
				}
				return new Token(TokenKind.Number, word, line, column);
			}
		}

		/// <summary>
		/// Reads up to the closing quote, which is consumed. Escapes are kept as written; line
		/// breaks inside the quotes (base64 blocks) are part of the text.
		/// </summary>
		private string ReadStringBody(int line, int column)
		{
			var sb = new StringBuilder();
			while (true)
			{
				int c = Read();
				if (c < 0)
				{
					throw new Exception($"Unexpected end of file in string (Line:{line} Column:{column})");
				}
				if (c == '"')
				{
					return sb.ToString();
				}
				sb.Append((char)c);
				if (c == '\\')
				{
					int e = Read();
					if (e < 0)
					{
						throw new Exception($"Unexpected end of file in string (Line:{line} Column:{column})");
					}
					sb.Append((char)e);
				}
			}
		}

		private string ReadWord()
		{
			var sb = new StringBuilder();
			while (!IsDelimiter(mReader.Peek()))
			{
				sb.Append((char)Read());
			}
			return sb.ToString();
		}

		private void SkipLine()
		{
			int c;
			do
			{
				c = Read();
			} while (c >= 0 && c != '\n');
		}
	}
}
