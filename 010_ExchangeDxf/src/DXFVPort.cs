/*
 * Holds one viewport size value, which is zero unless the constructor is given one.
 */
using CadMath2D;
using PreCad.Parts;
using PreCad;

namespace ExchangeDxf
{
    internal class DXFVPort
    {
        public double Size;

        public DXFVPort(double size = 0)
        {
            Size = size;
        }
    }
}
