/*
 * Loads a drawing file in two stages: the first line must name the document type, then a
 * "fileinfo" block gives the format version, and the major version picks the reader for the
 * "contents" and "settings" tags. Sheets and layers fill the public lists through a contents
 * reader that is made for that version. The same contents reader is handed to the settings
 * handler, which looks up the current sheet and layer in what contents produced. Paper, grid and
 * print settings are held in fields and are only copied onto a document when ApplySettingsForV1 is
 * called after Read.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Snap;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace PreCad.Document.Serialize
{
    /// <summary>
    /// Each instance is meant for one Read call, because the Sheets and Layers lists are appended
    /// to and never cleared.
    /// </summary>
    internal class PreCadReader
    {
        public List<Sheet> Sheets { get; } = new List<Sheet>();
        public List<CadLayer> Layers { get; } = new List<CadLayer>();
        /// <summary>
        /// Stays null unless the settings block names a sheet that the contents actually produced;
        /// CurrentLayer below follows the same rule.
        /// </summary>
        public Sheet? CurrentSheet { get; private set; }
        public CadLayer? CurrentLayer { get; private set; }

        private readonly PageManager mPageManager;

        /// <summary>
        /// Version starts at 0, so a fileinfo block with no usable version tag ends in the
        /// unknown-version exception in Read.
        /// </summary>
        private int Version = 0;
        private int MinorVersion = 0;
        private string VersionName = "";

        /// <summary>
        /// These settings stay null until their tags are read, and a null value means the
        /// document's own value is kept.
        /// </summary>
        private PaperSize? mPaperSize = null;
        private Grid? mGrid = null;

        private PrintInfo? mPrintInfo = null;


        public PreCadReader(PageManager pageManager)
        {
            mPageManager = pageManager;
        }

        /// <summary>
        /// Reads the whole file at the given path; the stream is disposed when the method returns,
        /// including when a format exception is thrown.
        /// </summary>
        public void Read(string path)
        {
            using var sr = new StreamReader(path);
            // The first line must match exactly, with no surrounding whitespace, or reading stops
            // before any tags are parsed.
            if (sr.ReadLine() != "filetype(\"precad_document\")")
            {
                throw new Exception("drawing:unknown file type");
            }
            var reader = new ParSerializeReader(sr, mPageManager.MediaManager); //EX1 システムオブジェクト作成
            this.ReadFileInfo(reader);
            // ReadFileInfo has already set Version; for example, a file written as "2.12.0"
            // reaches ReadVersion2.
            switch (this.Version)
            {
                case 1:
                    ReadVersion1(reader);
                    break;

                case 2:
                    ReadVersion2(reader);
                    break;

                default:
                    throw new Exception(Properties.Resources.Message_ErrorUnknownVersion + ": Version");
            }
        }

        /// <summary>
        /// Call this after Read. Each setting that appeared in the file overwrites the document's
        /// value, and each missing one leaves the document unchanged.
        /// </summary>
        public void ApplySettingsForV1(CadDocument document)
        {
            if (mGrid != null)
            {
                document.Grid.Set(mGrid);
            }
            if (mPaperSize != null)
            {
                document.PaperSize = mPaperSize;
            }
            if (mPrintInfo != null)
            {
                document.PrintInfo.Set(mPrintInfo);
            }
        }

        /// <summary>
        /// The same contents reader object is captured by both handlers, so the settings ID lookups
        /// only find entries once "contents" has been read; the writer puts contents ahead of
        /// settings.
        /// </summary>
        private void ReadVersion1(ParSerializeReader r)
        {
            var scr = new PreCadContentsReaderV1(Sheets, Layers);
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
            {
                {
                    "contents", (x) =>
                    {
                        scr.Read(x);
                    }
                },
                {
                    "settings", (x) =>
                    {
                        this.ReadSettings(scr, x);
                    }
                }
            });
        }

        /// <summary>
        /// Same layout as ReadVersion1, but the lambda passes a PreCadContentsReader, so overload
        /// resolution picks the name-based ReadSettings.
        /// </summary>
        private void ReadVersion2(ParSerializeReader r)
        {
            var scr = new PreCadContentsReader(Sheets, Layers);
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
            {
                {
                    "contents", (x) =>
                    {
                        scr.Read(x);
                    }
                },
                {
                    "settings", (x) =>
                    {
                        ReadSettings(scr, x);
                    }
                }
            });
        }

        /// <summary>
        /// Throws if the "fileinfo" tag is absent. If both "fileversion" and "version" are present,
        /// a parsable major part of "version" overrides the integer from "fileversion".
        /// </summary>
        private void ReadFileInfo(ParSerializeReader reader)
        {
            string? ver = null;
            if (!reader.ReadTag("fileinfo", (a) =>
            {
                a.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                {
                    { "fileversion", (r) =>
                        {
                            Version = r.ReadInt();
                        }
                    },
                    {
                        "version", (r) =>
                        {
                            ver = r.ReadString();
                        }
                    }
                });
            }))
            {
                throw new Exception("drawing:not find file info");
            }
            // For example, "2.12.0" splits into ["2","12","0"], which sets Version 2 and
            // MinorVersion 12; the third part is ignored, and a part that does not parse leaves
            // its field unchanged.
            if (ver is not null)
            {
                this.VersionName = ver;
                var vers = ver.Split(".");
                if (vers.Length > 0)
                {
                    if (Int32.TryParse(vers[0], out var v1))
                    {
                        Version = v1;
                    }
                }
                if (vers.Length > 1)
                {
                    if (Int32.TryParse(vers[1], out var v2))
                    {
                        MinorVersion = v2;
                    }
                }
            }
            // A file whose major version is newer than this build supports is rejected here,
            // before any contents are read.
            if (Version > PreCadFileConst.PRECAD_FILE_MAJOR_VERSION)
            {
                throw new Exception(Properties.Resources.Message_ErrorNewVersion);
            }
        }

        /// <summary>
        /// In this older format the current layer and sheet are stored as integer IDs and resolved
        /// through the ID maps built while contents were read.
        /// </summary>
        private void ReadSettings(PreCadContentsReaderV1 sr, ParSerializeReader reader)
        {
            try
            {
                reader.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                {
                    {
                        "currentLayer", (x) =>
                        {
                            var id = x.ReadInt();
                            // An ID with no map entry is ignored, so the property keeps its
                            // earlier value, null by default.
                            if (sr.rc.IDLayerMap.ContainsKey(id))
                            {
                                CurrentLayer = sr.rc.IDLayerMap[id];
                            }
                        }
                    },
                    {
                        "currentSheet", (x) =>
                        {
                            var id = x.ReadInt();
                            if (sr.rc.IDSheetMap.ContainsKey(id))
                            {
                                CurrentSheet = sr.rc.IDSheetMap[id];
                            }
                        }
                    },
                    {
                        "paper", (x) =>
                        {
                            mPaperSize = PaperSizeManager.Read(reader);
                        }
                    },
                    {
                        "grid", (x) =>
                        {
                            mGrid = new Grid();
                            mGrid.Read(x);
                        }
                    },
                    {
                        "printInfo", (x) =>
                        {
                            mPrintInfo = new PrintInfo();
                            mPrintInfo.Read(x);
                        }
                    }
                });
            }
            catch (Exception)
            {
                // Any failure inside a settings handler is rethrown with the lexer's last position
                // added to the message, and the original exception is dropped.
                throw new WarningException("Failed to read setting" + "\n" + reader.GetLastLexinfo());
            }
        }

        /// <summary>
        /// In the newer format the current layer and sheet are stored by name and matched against
        /// the lists filled by contents.
        /// </summary>
        private void ReadSettings(PreCadContentsReader sr, ParSerializeReader reader)
        {
            try
            {
                reader.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                {
                    {
                        "currentLayer", (x) =>
                        {
                            var name = x.ReadString();
                            // List.Find returns the first layer with that name, so when names are
                            // duplicated the earliest one wins; when nothing matches, CurrentLayer
                            // keeps its earlier value.
                            var layer = Layers.Find(a => a.Name == name);
                            if (layer != null)
                            {
                                DebugLog.Log("PreCadReader", "ReadSettings::currentLayer");
                                CurrentLayer = layer;
                            }
                        }
                    },
                    {
                        "currentSheet", (x) =>
                        {
                            var name = x.ReadString();
                            var sheet = Sheets.Find(a => a.Name == name);
                            if (sheet != null)
                            {
                                DebugLog.Log("PreCadReader", "ReadSettings::currentSheet");
                                CurrentSheet = sheet;
                            }
                        }
                    },
                    {
                        "paper", (x) =>
                        {
                            mPaperSize = PaperSizeManager.Read(reader);
                        }
                    },
                    {
                        "grid", (x) =>
                        {
                            mGrid = new Grid();
                            mGrid.Read(x);
                        }
                    },
                    {
                        "printInfo", (x) =>
                        {
                            mPrintInfo = new PrintInfo();
                            mPrintInfo.Read(x);
                        }
                    }
                });
            }
            catch (Exception)
            {
                throw new WarningException("Failed to read setting" + "\n" + reader.GetLastLexinfo());
            }
        }

        /// <summary>
        /// This type is private, so code outside the reader can only catch it as a plain Exception.
        /// </summary>
        private class WarningException : Exception
        {
            public WarningException(string message) : base(message)
            {
                ;
            }
        }
    }


}
