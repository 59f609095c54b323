/*
 * Saves and loads a parts file as a ParSerialize text document. The file holds a filetype tag,
 * then a fileinfo body with the format version and application info, then a contents body with the
 * group title and a partsList of parts bodies. Loading checks the filetype and then the fileinfo,
 * in that order, and rebuilds each CadParts through its own Read.
 */
using System.IO;
using PreCad.Plugin;
using PreCad.Utility;
using System.Collections.Generic;
using PreCad.Document.Serialize.ParSerialize;
using System;

namespace PreCad.Parts
{
    internal class PartsHelper
    {
        private const string PRECAD_PARTS_FILETYPE = "precad_parts";
        /// <summary>
        /// 部品ファイルを保存
        /// </summary>
        /// <param name="pg">部品グループ</param>
        /// <param name="partsList">部品リスト</param>
        public static void SavePartsList(PartsGroup pg, IReadOnlyList<CadParts> partsList)
        {
            // The file is created or overwritten, never appended to.
            using (var textWriter = new StreamWriter(pg.FilePath, false))
            {
                var writer = new ParSerializeWriter(textWriter, true);

                writer.WriteString("filetype", PRECAD_PARTS_FILETYPE);
                writer.Ln();

                writer.WriteBody("fileinfo", x =>
                {
                    const int PARTS_FILE_VERSION = 1;
                    x.WriteInt("fileversion", PARTS_FILE_VERSION);
                    x.WriteString("appinfo", "precad for windows version " + SystemUtility.GetAppVersion());
                }, true, true);

                writer.WriteBody("contents", it =>
                {
                    writer.WriteString("title", pg.Title);
                    writer.Ln();

                    // A null list still writes the title but no partsList body, which
                    // ReadPartsFile reads back as an empty list.
                    if (partsList != null)
                    {
                        writer.WriteBody("partsList", b => {
                            writer.WriteList(partsList, (_, p) => p.Write(writer));
                        }, true);
                    }
                }, true);
            }
        }

        /// <summary>
        /// 部品ファイルを読み込む
        /// </summary>
        /// <param name="pg">部品グループ</param>
        /// <param name="partsList">部品リスト</param>
        public static void ReadPartsFile(PartsGroup pg, IList<CadParts> partsList)
        {
            // The list is emptied before anything else. A null group therefore leaves it empty,
            // and a read that throws part way leaves only the parts read before the failure.
            partsList.Clear();
            if (pg == null)
            {
                return;
            }
            using StreamReader sr = new StreamReader(pg.FilePath);
            var reader = new ParSerializeReader(sr);
            CheckFileType(reader);
            ReadFileInfo(reader);

            reader.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
            {
                {"contents", x => ReadPartsContents(x, partsList) },
            });
        }

        private static void CheckFileType(ParSerializeReader r)
        {
            r.ReadTag("filetype", x =>
            {
                string fileTypeTag = x.ReadString();
                if (fileTypeTag != PRECAD_PARTS_FILETYPE)
                {
                    // Any filetype string other than the one SavePartsList writes stops loading
                    // here.
                    throw new Exception("parts:unknown file type");
                }
            });
        }

        private static void ReadFileInfo(ParSerializeReader r)
        {
            // A file without a fileinfo body is refused; the version in it is read only to move
            // past it and is not compared.
            if (!r.ReadTag("fileinfo", reader =>
            {
                reader.ReadTags(new Dictionary<string, Action<ParSerializeReader>>()
                {
                    {"fileversion", _ => _.ReadInt() },
                });
            }))
            {
                throw new Exception("parts:not find file info");
            }
        }

        private static void ReadPartsContents(ParSerializeReader r, IList<CadParts> partsList)
        {
            string title = "";
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>{
                { "title", x => title = x.ReadString() },
                { "partsList", x => ReadPartsList(x, partsList) },
            });
        }

        private static void ReadPartsList(ParSerializeReader r, IList<CadParts> partsList)
        {
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>{
                { "parts", x => { var p = new CadParts(); p.Read(x); partsList.Add(p); } },
            });
        }
    }
}
