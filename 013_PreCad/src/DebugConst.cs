namespace PreCad
{
    internal static class DebugConst
    {
        internal static bool DEBUG_SHOW_HIT_BITMAP =
#if DEBUG
            false
#else
            false
#endif
            ;
        internal static bool DEBUG_SHOW_SHAPE_EXTENT =
#if DEBUG
            false
#else
            false
#endif
            ;
        internal static bool DEBUG_USE_FIXEDTEMPORARYPATH = 
#if DEBUG
            false
#else
            false
#endif
            ;
        internal static bool DEBUG_SHOW_GETPIXEL_BITMAP = 
#if DEBUG
   false
#else
   false
#endif
;
    }
}
