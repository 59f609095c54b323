/*
 * A paste handler maps format names to clipboard ids and pastes the format at an index.
 */
namespace PreCad.CopyPaste
{
    internal interface IPaster : ICopyPaste
    {
        int GetClipboardId(string formatName);
        void Paste(ViewModel.DrawController dc, int supportFomatIndex, bool toSelectedLayer);
    }
}
