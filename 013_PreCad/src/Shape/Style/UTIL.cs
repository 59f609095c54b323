namespace PreCad.Shape.Style
{
    /// <summary>
    /// Unit conversion for dimension values, which are measured in millimetres.
    /// </summary>
    internal static class UTIL
    {
        internal enum UNIT_TYPE
        {
            /// <summary>フィート</summary>
            FEET,
            /// <summary>マイクロメートル</summary>
            UM,
            /// <summary>変換しない（ミリメートルのまま）</summary>
            ZERO,
        }

        internal static class UnitFactory
        {
            private const double MillimetresPerFoot = 304.8;
            private const double MicrometresPerMillimetre = 1000.0;

            /// <summary>
            /// Converts a value in millimetres to the given unit; ZERO leaves it unchanged.
            /// </summary>
            internal static double To(UNIT_TYPE unit, double value)
            {
                return unit switch
                {
                    UNIT_TYPE.FEET => value / MillimetresPerFoot,
                    UNIT_TYPE.UM => value * MicrometresPerMillimetre,
                    _ => value,
                };
            }
        }
    }
}
