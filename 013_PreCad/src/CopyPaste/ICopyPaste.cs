/*
 * Members shared by copy and paste handlers: offered formats, a summary, and an optional settings
 * action that is null by default.
 */
using System;

namespace PreCad.CopyPaste
{
    interface ICopyPaste
    {
        SupportClipboardFormat[] SupportFomats { get; }
        string SupportFormatsSummary { get; }
        Action<ViewModel.DrawController>? Settings
        {
            get { return null; }
        }

    }
}
