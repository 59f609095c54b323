/*
 * Lets a callback supply clipboard or drag data for each format. When OnGetData is unset or
 * returns null, the data stored in the base DataObject is used.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace PreCad.Utility
{
    class CustomDataObject : System.Windows.Forms.DataObject
    {
        public Func<string, bool, object?>? OnGetData;
        public override object? GetData(string format, bool autoConvert)
        {
            return OnGetData?.Invoke(format, autoConvert) ?? base.GetData(format, autoConvert);
        }
    }
}
