/*
 * Log accepts one or two objects, checks them for null, and returns without producing any output.
 */
namespace PreCad.Utility
{
    static class DebugLog
    {
        public static void Log(object? s1, object? s2 = null)
        {
            if (s1 == null) return;
            if (s2 == null) return;
        }
    }
}
