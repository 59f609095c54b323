using System.Globalization;
using System.Text;

namespace PreCad.Utility
{
    /// <summary>
    /// Small helpers for enums, bit flags, ranges and strings.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// The member of T with the given value, or defaultValue when no member has it (for
        /// example a stale value read from the settings).
        /// </summary>
        public static T IntToEnum<T>(this int value, T defaultValue) where T : struct, Enum
        {
            var e = (T)Enum.ToObject(typeof(T), value);
            return Enum.IsDefined(typeof(T), e) ? e : defaultValue;
        }

        public static bool CheckFlag(int flag, int mask)
        {
            return (flag & mask) != 0;
        }

        /// <summary>
        /// Sets the mask bits in flag when on is true, clears them otherwise.
        /// </summary>
        public static void SetFlag(ref int flag, int mask, bool on)
        {
            if (on)
            {
                flag |= mask;
            }
            else
            {
                flag &= ~mask;
            }
        }

        /// <summary>
        /// True when min &lt;= value &lt;= max.
        /// </summary>
        public static bool InRange(double value, double min, double max)
        {
            return min <= value && value <= max;
        }

        /// <summary>
        /// For the bool property named propertyName of every item: when all of them are already
        /// true they all become false, otherwise they all become true.
        /// </summary>
        public static void ToggleAllFlagTrue<T>(IEnumerable<T> items, string propertyName)
        {
            var property = typeof(T).GetProperty(propertyName)
                ?? throw new ArgumentException($"{typeof(T).Name} has no property {propertyName}.", nameof(propertyName));
            bool allTrue = items.All(x => (bool)property.GetValue(x)!);
            foreach (var item in items)
            {
                property.SetValue(item, !allTrue);
            }
        }

        /// <summary>
        /// A name unique to this call, used for generated file names.
        /// </summary>
        public static string GetUuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Replaces occurrences of oldValue found with compareInfo and options (so, for example,
        /// case or character width may be ignored) by newValue, from left to right. count limits
        /// the number of replacements; a negative count replaces all.
        /// </summary>
        public static string StringReplace(string input, string oldValue, string newValue, int count,
            CompareInfo compareInfo, CompareOptions options)
        {
            // An empty search string matches everywhere and is not replaced.
            if (string.IsNullOrEmpty(oldValue)) return input;
            var sb = new StringBuilder();
            int start = 0;
            int replaced = 0;
            while (start < input.Length && (count < 0 || replaced < count))
            {
                int index = compareInfo.IndexOf(input.AsSpan(start), oldValue.AsSpan(), options, out int matchLength);
                // A match of length zero (for example only ignorable characters) would not move on.
                if (index < 0 || matchLength == 0) break;
                sb.Append(input, start, index);
                sb.Append(newValue);
                start += index + matchLength;
                replaced++;
            }
            sb.Append(input, start, input.Length - start);
            return sb.ToString();
        }

        /// <summary>
        /// Substring that never throws: start and length are clipped to the string, so a start
        /// past the end gives "".
        /// </summary>
        public static string SubString(string s, int start)
        {
            return SubString(s, start, int.MaxValue);
        }

        public static string SubString(string s, int start, int length)
        {
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            if (start >= s.Length || length <= 0) return "";
            return s.Substring(start, (int)Math.Min((long)length, s.Length - start));
        }

        /// <summary>
        /// The text without carriage returns, line feeds and tabs.
        /// </summary>
        public static string RemoveNewlinesTabs(string s)
        {
            return s.Replace("\r", "").Replace("\n", "").Replace("\t", "");
        }
    }
}
