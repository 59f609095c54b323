using System;
using System.Collections.Generic;
using System.Text;

namespace PreCad.Print
{
    /// <summary>
    /// Reads a page range such as "1-3,5" into page numbers (1 origin): 1, 2, 3, 5.
    /// </summary>
    internal static class PageRangeParser
    {
        /// <summary>
        /// Items are separated by commas (or spaces). An item is a number "5", a range "1-3"
        /// (also "3-1", which runs backwards), or an open range "4-" (to the last page) or "-2"
        /// (from the first page). Numbers outside 1 to pageCount are left out, and a number given
        /// twice is listed once, where it first appears. Full-width digits and hyphens are read as
        /// ASCII ones.
        /// </summary>
        /// <exception cref="FormatException">An item is not a number or a range.</exception>
        public static List<int> ParsePageRange(string s, int pageCount)
        {
            var result = new List<int>();
            if (string.IsNullOrWhiteSpace(s))
            {
                return result;
            }

            // 全角の数字や記号を半角にする
            var text = s.Normalize(NormalizationForm.FormKC);
            foreach (var item in text.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int hyphen = item.IndexOf('-');
                if (hyphen < 0)
                {
                    Add(result, ParseNumber(item), pageCount);
                    continue;
                }

                var first = item.Substring(0, hyphen);
                var last = item.Substring(hyphen + 1);
                int from = first.Length == 0 ? 1 : ParseNumber(first);
                int to = last.Length == 0 ? pageCount : ParseNumber(last);
                // Only the part of the range inside 1 to pageCount is walked.
                int lo = Math.Max(Math.Min(from, to), 1);
                int hi = Math.Min(Math.Max(from, to), pageCount);
                if (from <= to)
                {
                    for (int n = lo; n <= hi; n++)
                    {
                        Add(result, n, pageCount);
                    }
                }
                else
                {
                    for (int n = hi; n >= lo; n--)
                    {
                        Add(result, n, pageCount);
                    }
                }
            }
            return result;
        }

        private static int ParseNumber(string s)
        {
            if (int.TryParse(s.Trim(), out int n))
            {
                return n;
            }
            throw new FormatException($"Invalid page number: {s}");
        }

        private static void Add(List<int> result, int n, int pageCount)
        {
            if (n >= 1 && n <= pageCount && !result.Contains(n))
            {
                result.Add(n);
            }
        }
    }
}
