/*
 * Pairs a display name with the file extensions listed for it.
 */
namespace PreCad.Document {
   public class SupportFileType {
      public string Name;
      public string[] Extensions;

      public SupportFileType(string name, string[] extensions) {
         Name = name;
         Extensions = extensions;
      }
   }
}
