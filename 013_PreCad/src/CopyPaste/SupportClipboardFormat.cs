/*
 * Describes one format a handler offers: the clipboard format name, a display name and a
 * description. Equality and the hash code both use all three strings, so two instances with the
 * same values compare equal and hash alike.
 */
using System;

namespace PreCad.CopyPaste
{
    public class SupportClipboardFormat
    {
        public string Description { get; }
        public readonly string ClipboardFormat;
        public readonly string Name;
        public SupportClipboardFormat(string clipboardFormat, string name, string description = "")
        {
            ClipboardFormat = clipboardFormat;
            Name = name;
            Description = description;

        }
        /// <summary>
        /// For example, name "PreCad" with format "PreCAD_Data" gives "PreCad (PreCAD_Data)".
        /// </summary>
        public override string ToString()
        {
            return $"{Name} ({ClipboardFormat})";
        }

        public override bool Equals(object? obj)
        {
            if (obj is not SupportClipboardFormat x)
            {
                return false;
            }
            return ClipboardFormat == x.ClipboardFormat && Name == x.Name && Description == x.Description;
        }
        public override int GetHashCode() => HashCode.Combine(ClipboardFormat, Name, Description);
    }
}
