/*
 * Parts importer: set up with a DrawController, Read turns a file path into a sequence of
 * CadParts, and GetSupportFileType reports the handled type.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.ViewModel;
using System.Collections.Generic;
using System.Windows;


namespace PreCad.Parts
{
    interface IPartsImportReader
    {
        void Initialize(DrawController dc);
        public IEnumerable<CadParts> Read(string path);
        SupportFileType GetSupportFileType();

    }
}
