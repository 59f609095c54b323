/*
 * File reader contract: set up with a DrawController, takes a path through PreProcess, Read and
 * PostProcess, and reports its file type.
 */
using PreCad.ViewModel;
using System.Net.Mime;

namespace PreCad.Document
{
    interface IDocumentReader
    {
        void Initialize(DrawController dc);
        bool PreProcess(string path);
        void Read(string path);
        void PostProcess(string path, bool isCompleted);
        SupportFileType GetSupportFileType();
    }

}
