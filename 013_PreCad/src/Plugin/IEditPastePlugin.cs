/*
 * Contract for a paste plugin: it is initialised with a host, maps clipboard format names to ids,
 * and turns a pasted stream into modify commands, returning a point.
 */
using CadMath2D;
using PreCad.Tool;
using System.Collections.Generic;
using System.IO;
using PreCad.CopyPaste;

namespace PreCad.Plugin
{
    public interface IEditPastePlugin : IPlugin
    {
        SupportClipboardFormat[] SupportFomats { get; }
        string SupportFormatsSummary { get; }
        void Initialize(IEditPastePluginHost host);
        int GetClipboardId(string formatName);
        CadPoint OnPaste(int supportFomatIndex, Stream stream, List<ModifyCommand>modifyCommands);
        System.Action Settings => null;
    }
}
