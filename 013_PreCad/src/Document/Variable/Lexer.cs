/*
 * Splits input into tokens. The alternatives are tried in order: digit runs, ASCII identifiers,
 * single punctuation characters, and any remaining run of word characters. So "12ab" gives "12"
 * then "ab", "ab12" gives one token, and whitespace is skipped.
 */
using System.Text.RegularExpressions;

namespace PreCad.Document.Variable {
   internal class Lexer {
      private const string _regexPat = "[0-9]+|[A-Z_a-z][A-Z_a-z0-9]*|\\p{P}|\\w+";

      private List<string> _tokens = new List<string>();

      public Lexer(string input) {
         var matches = Regex.Matches(input, _regexPat);
         foreach (Match m in matches) {
            if (m.Success) {
               _tokens.Add(m.Value);
            }
         }
      }
   }
}
