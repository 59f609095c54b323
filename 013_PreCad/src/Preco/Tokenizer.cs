/*
 * Splits Preco source text into tokens one logical line at a time. GetNextTokens reads physical
 * lines through ReadLine, which also counts them in the shared PrecoContext. It cuts each line at
 * '#', splits on whitespace, collects double-quoted strings that may run across lines, and joins
 * lines ending in an & token. CreateToken turns each plain word into a number, a hex integer or a
 * plain token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PreCad.Preco
{
    internal class Tokenizer
    {
        #region 公開

        public Tokenizer(TextReader reader, PrecoContext pc)
        {
            mReader = reader;
            mPrecoContext = pc;
        }

        public List<Token> GetNextTokens()
        {
            List<Token> tokens = new List<Token>();
            for (; ; )
            {
                string line = ReadLine();
                // At end of input, null is returned only when nothing was collected; tokens
                // gathered before a trailing & are still returned.
                if (line == null) return tokens.Count == 0 ? null : tokens;
                StringBuilder sb = new StringBuilder();

                // シャープ以降はコメントとして扱う
                // 空白ごとにトークン作る
                int n;
                for (n = 0; n < line.Length; n++)
                {
                    char c = line[n];
                    if (c == '#') break;
                    // A quote also ends the current word, so abc"x"def yields abc, the string x
                    // and def.
                    if (c == '"')
                    {
                        // 文字列リテラルの終わりまで探す
                        AddToken(tokens, sb);
                        (line, n) = ReadString(line, n, sb);
                        tokens.Add(new Token(TokenKind.String, sb.ToString(), 0));
                        sb.Clear();
                    }
                    else if (IsWhiteSpace(c))
                    {
                        AddToken(tokens, sb);
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                AddToken(tokens, sb);
                if (sb.Length > 0)
                {
                    tokens.Add(CreateToken(sb.ToString()));
                }
                // A blank or comment-only line ends the call with an empty list, not null.
                if (tokens.Count == 0) break;

                Token lt = tokens[tokens.Count - 1];
                // A trailing & marks a continuation: it is dropped, and the next line's tokens are
                // appended to the same list.
                if (lt.Kind == TokenKind.Identifier && lt.Value == "&")
                {
                    tokens.RemoveAt(tokens.Count - 1);
                    continue;
                }
                break;
            }
            return tokens;
        }
        #endregion

        #region　非公開

        TextReader mReader;
        PrecoContext mPrecoContext;

        private bool IsWhiteSpace(char c)
        {
            return char.IsWhiteSpace(c);
        }

        private string ReadLine()
        {
            string s = mReader.ReadLine();
            if (s != null)
            {
                mPrecoContext.LineNumber++;
            }
            return s;
        }

        private void AddToken(List<Token> tokens, StringBuilder sb)
        {
            if (sb.Length > 0)
            {
                tokens.Add(CreateToken(sb.ToString()));
                sb.Clear();
            }
        }

        private (string,int) ReadString(string line, int i0, StringBuilder sb)
        {
            bool bslash = false;
            int i = i0 + 1;
            while (line != null)
            {
                for (; i < line.Length; i++)
                {
                    char c = line[i];
                    // A backslash keeps the next quote from closing the string; the backslash
                    // itself stays in the text and no escape is decoded.
                    if (c == '"' && !bslash)
                    {
                        return (line, i);
                    }
                    sb.Append(c);
                    bslash = c == '\\';
                }
                if (bslash)
                {
                    throw mPrecoContext.CreateException("Unexpected '\\' appeared at the end of a line.");
                }
                // Line breaks inside a string are not kept; the next line's characters follow
                // directly.
                i = 0;
                line = ReadLine();
            }
            throw mPrecoContext.CreateException("Error: Unexpected EOF in string");
        }

        private Token CreateToken(string s)
        {
            // Numbers are tried first with double.TryParse under the current culture, so 12 and
            // 1e3 become numeric tokens; 0x1F fails there and falls to the hex branch, giving 31.
            if (double.TryParse(s, out double d))
            {
                return new Token(s, d);
            }

            // hex の処理
            if (s.Length > 2 && s.Substring(0, 2).ToLower() == "0x")
            {
                try
                {
                    return new Token(s, Convert.ToInt32(s.Substring(2, s.Length - 2), 16));
                }
                catch (Exception)
                {
                    throw mPrecoContext.CreateException("Could not convert hex value.");
                }
            }
            return new Token(s);
        }
        #endregion
    }
}
