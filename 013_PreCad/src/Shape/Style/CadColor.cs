/*
 * Holds a CAD colour as an ARGB int plus a flag; flag 1 marks a by-layer colour. By-layer and
 * plain black share the Color value, so Equals and GetHashCode must include Flag to tell them
 * apart.
 */
using System;



namespace PreCad.Shape.Style;

public class CadColor {
    internal static CadColor FromColor (int color) {
        return new CadColor (color);
    }
    internal static CadColor ByLayer () {
        // Same Color as the default black; only Flag distinguishes by-layer.
        return new CadColor (~0x00FFFFFF, 1);
    }
    internal int Color { get; private set; } = ~0x00FFFFFF; // alpha=0xFF, rgb = 0 -> black
    internal int Flag { get; private set; } = 0;
    internal bool IsByLayer => Flag == 1;
    private CadColor (int color, int flag = 0) {
        Color = color;
        Flag = flag;
    }
    public override bool Equals (object obj) {
        if (obj is CadColor c) {
            if (Color.Equals (c.Color) && Flag == c.Flag) {
                return true;
            }
        }
        return false;
    }
    public override int GetHashCode () {
        return HashCode.Combine (Color, Flag);
    }
}
