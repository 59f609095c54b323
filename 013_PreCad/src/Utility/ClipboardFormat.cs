namespace PreCad.Utility
{
    /// <summary>
    /// Standard Win32 clipboard format IDs (CF_*) used by the copy and paste handlers.
    /// </summary>
    public enum ClipboardFormat : uint
    {
        Bitmap = 2,
        Dib = 8,
        UnicodeText = 13,
    }
}
