/*
 * File writer contract: set up with a DrawController, takes a path through PreProcess, Write and
 * PostProcess.
 */
using PreCad.ViewModel;

namespace PreCad.Document
{
    interface IDocumentWriter
    {
        void Initialize(DrawController dc);
        bool PreProcess(string path);
        void Write(string path);
        void PostProcess(string path, bool isCompleted);
        SupportFileType GetSupportFileType();
    }
}
