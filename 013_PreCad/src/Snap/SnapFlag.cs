/*
 * Snap modes as single-bit flags, so several can be enabled at once with OR; for example, Vertex |
 * Mid = 1 | 4 = 5.
 */
using System;

namespace PreCad.Snap; 

[Flags] 
public enum SnapFlag {
    None = 0,
    Vertex = 1,
    Center = 1<<1,
    Mid = 1<<2,
    Surface = 1<<3,
    Cross = 1<<4,
    Angle = 1<<5,
    Grid = 1<<6,
    Ortho = 1<<7,
    Tangent = 1<<8,
    OrthoFrom = 1<<9,
    TangentFrom = 1<<10,
    Handle = 1<<11
}
