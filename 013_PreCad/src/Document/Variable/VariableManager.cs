/*
 * Expands variables written as ${Name} in text. ConvertString copies characters through until it
 * meets a '$', then hands the rest to ParseSpecialString. That method looks the name up in a table
 * of factories that build an IValue, whose Convert supplies the text. The six names registered in
 * the constructor can be replaced or added to with SetValue, and names are matched
 * case-sensitively.
 */
using System.Text;

namespace PreCad.Document.Variable {
   using Func = Func<CadDocument, IValue>;

   class VariableManager {
      private readonly CadDocument _doc;
      private readonly Dictionary<string, Func> _variableMap = new Dictionary<string, Func>();

      public VariableManager(CadDocument doc) {
         _doc = doc;
         SetValue("$", delegate(CadDocument _) { return new DollarValue(); });
         SetValue("PageTitle", delegate(CadDocument _) { return new PageTitleValue(); });
         SetValue("PageNumber", delegate(CadDocument _) { return new PageNumberValue(); });
         SetValue("PageCount", delegate(CadDocument _) { return new PageCountValue(); });
         SetValue("SheetName", delegate(CadDocument _) { return new SheetNameValue(); });
         SetValue("SheetScale", delegate(CadDocument _) { return new SheetScaleValue(); });
      }

      /// <summary>
      /// Overwrites any factory already stored under the same name.
      /// </summary>
      public void SetValue(string name, Func func) {
         _variableMap[name] = func;
      }

      public IValue? GetValue(string name) {
         // $$ -> $
         // $PageTitle -> String
         // $PageCount -> Integer
         // $PageNumber -> Integer as 1-Base
         // $SheetName -> String
         // $SheetScale -> String

         Func? f;
         if (_variableMap.TryGetValue(name, out f)) {
            return f(_doc);
         } else {
            return null;
         }
      }

      /// <summary>
      /// A lone trailing '$' is kept as is. For example, "a$" stays "a$".
      /// </summary>
      public string ConvertString(string s, Sheet? sheet) {
         var sb = new StringBuilder();

         int pos = 0;
         while (pos < s.Length) {
            if (s[pos] == '$') {
               pos++;
               if (pos < s.Length) {
                  pos = ParseSpecialString(s, sb, pos, sheet);
               } else {
                  sb.Append('$');
               }
            } else {
               sb.Append(s[pos]);
               pos++;
            }
         }

         return sb.ToString();
      }

      /// <summary>
      /// Only the "{name}" form is a variable. Any other character after '$' is written back with
      /// its '$', so "$x" stays "$x" and "$$" stays "$$". For "${PageNumber}" on the third page the
      /// output is "3". An unknown name such as "${Foo}" gives "Foo", and "${}" disappears.
      /// </summary>
      private int ParseSpecialString(string s, StringBuilder sb, int pos, Sheet? sheet) {
         int index = pos;
         if (s[index] == '{') {
            index++;
            if (index < s.Length) {
               var end = s.IndexOf('}', index);
               // Without a closing brace, "${" is dropped and scanning resumes just after '{', so
               // "${abc" becomes "abc". A "${" at the very end falls through to return index and
               // is dropped as well.
               if (end < 0) return index; // not end. error...

               var varName = s[index..end];
               if (varName.Length > 0) {
                  var v = GetValue(varName);
                  if (v != null) {
                     sb.Append(v.Convert(_doc, sheet));
                  } else {
                     sb.Append(varName);
                  }
               }
               return end + 1;
            }
         } else {
            sb.Append('$');
            sb.Append(s[index]);
            index++;
         }

         return index;
      }
   }
}
