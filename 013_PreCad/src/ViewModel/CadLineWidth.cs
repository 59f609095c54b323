/*
 * Immutable line width paired with an integer flag. Equality and hashing both use Width and Flag,
 * so separate instances with the same values match as dictionary keys.
 */
using CadMath2D;
using System;
using System.Drawing.Design;
using System.Windows;

namespace PreCad.ViewModel
{
    public class CadLineWidth
    {
        public const int LINEWIDTH_FLAG_BYLAYER = 1;
        public float Width
        {
            get;
        }
        public int Flag
        {
            get;
        }
        public CadLineWidth(float width, int flag = 0)
        {
            this.Width = width;
            this.Flag = flag;
        }
        public override string ToString()
        {
            // Only flag value 1 prints "-L-" and ignores Width. For example, (0.5f, 1) gives "-L-"
            // while (0.5f, 0) gives "0.5".
            if (this.Flag == LINEWIDTH_FLAG_BYLAYER) { return "-L-"; }
            return Width.ToString();
        }
        public override bool Equals(object? obj)
        {
            var another = obj as CadLineWidth;
            // Float comparison uses ==, so a NaN width never equals another instance.
            return another != null && this.Width == another.Width && this.Flag == another.Flag;
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(this.Width, this.Flag);
        }
    }
}
