/*
 * Modifier key state as bit flags, where Offset uses bit 7, value 128.
 */
using System;

namespace PreCad.Tool;

[Flags]
public enum ModifierKey
{
    None = 0,
    Shift = 1,
    Ctrl = 1 << 1,
    Alt = 1 << 2,
    Offset = 1 << 7,
}
