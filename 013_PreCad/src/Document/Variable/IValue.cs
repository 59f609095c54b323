/*
 * A value that is turned into a string for a given document and sheet.
 */
using System;

namespace PreCad.Document.Variable
{
    interface IValue
    {
        public string Convert(CadDocument doc, Sheet sheet);
    }
}
