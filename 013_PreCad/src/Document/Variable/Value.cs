/*
 * Each class produces the replacement text for one variable from the document and an optional
 * sheet. Most return an empty string when the current page, the sheet or its name is missing. The
 * dollar value is the literal "$", and the page count needs no current page. The page number is
 * 1-based, so the first page in the list gives "1".
 */
namespace PreCad.Document.Variable {
   class DollarValue : IValue {
      public string Convert(CadDocument doc, Sheet? sheet) {
         return "$";
      }
   }

   class PageTitleValue : IValue {
      public string Convert(CadDocument doc, Sheet? sheet) {
         if (doc.PageManager.CurrentPage == null) return "";
         return doc.PageManager.CurrentPage.Title;
      }
   }

   class SheetNameValue : IValue {
      public string Convert(CadDocument doc, Sheet? sheet) {
         if (sheet?.Name == null) return "";
         return sheet.Name;
      }
   }

   class SheetScaleValue : IValue {
      public string Convert(CadDocument doc, Sheet? sheet) {
         if (sheet == null || sheet.PaperScale?.Name == null) return "";
         return sheet.PaperScale.Name;
      }
   }

   class PageNumberValue : IValue {
      public string Convert(CadDocument doc, Sheet? sheet) {
         var page = doc.PageManager.CurrentPage;
         if (page == null) return "";
         return (doc.PageManager.Pages.IndexOf(page) + 1).ToString();
      }
   }

   class PageCountValue : IValue {
      public string Convert(CadDocument doc, Sheet? sheet) {
         return doc.PageManager.Pages.Count().ToString();
      }
   }
}
