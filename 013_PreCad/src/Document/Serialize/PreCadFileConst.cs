/*
 * Holds the fixed names and version numbers used to write and read the archive index. The major
 * and minor file versions are worked out at run time from the version string.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Properties;
using System;
using System.Xml.Serialization;

namespace PreCad.Document.Serialize;

internal static class PreCadFileConst
{
    public const string PRECAD_APPNAME = "precad for windows";

    public const string FILETYPE_PRECAD_ARCHIVE = "precad_archive";

    public const string MediaFolderName = "media";

    public const string PRECAD_DOCUMENT_FILETYPE = "precad_document";

    public const string PRECAD_INDEX_FILE = "index";

    public const string PRECAD_ARCHIVE_DRAWING_FILE_NAME_V1 = "drawing";

    public const int PRECAD_ARCHIVE_OLD_VERSION = 1;

    /// <summary>
    /// Archive format number that the index reader takes as its upper limit; any larger major
    /// version read from a file is refused.
    /// </summary>
    public const int PRECAD_ARCHIVE_VERSION = 2;

    public const int PRECAD_FILE_OLD_VERSION = 1;

    public static int PRECAD_FILE_MINOR_VERSION
    {
        get
        {
            // Splits on dots, so "2.12.0" gives parts 2, 12 and 0, and the minor version is 12; a
            // missing or non-numeric second part yields 0.
            string[] array = "2.12.0".Split('.');
            if (array.Length < 2)
            {
                return 0;
            }

            if (!int.TryParse(array[1], out var result))
            {
                return 0;
            }

            return result;
        }
    }

    public static int PRECAD_FILE_MAJOR_VERSION
    {
        get
        {
            // Same parsing as the minor version, but takes the first part, giving 2 for "2.12.0".
            string[] array = "2.12.0".Split('.');
            if (array.Length < 1)
            {
                return 0;
            }

            if (!int.TryParse(array[0], out var result))
            {
                return 0;
            }

            return result;
        }
    }

    public const string PRECAD_FILE_VERSION_STRING = "2.12.0";

    public const string PRECAD_ARCHIVE_VERSION_STRING = "2.12.0";
}
