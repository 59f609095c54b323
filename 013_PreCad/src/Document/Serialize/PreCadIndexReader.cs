/*
 * Parses an archive index text file. It first checks that the opening line is the archive
 * file-type marker, then reads a fileinfo block, then contents and settings blocks, each through a
 * dictionary that maps a tag to its handler. File info sets Version, which picks between a
 * single-page layout (1) and a list of pages (2); each page becomes a CadPage appended to Pages.
 * Settings go into a private holder and reach a document only when ApplySettings is called after
 * Read.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Properties;
using PreCad.Snap;
using System;
using System.Collections.Generic;
using System.IO;

namespace PreCad.Document.Serialize;

internal class PreCadIndexReader: PreCadArchive
{
    /// <summary>
    /// Set from the fileversion tag, then replaced by the major part of the version string when
    /// that part parses as a number.
    /// </summary>
    public int Version
    {
        get;
        private set;
    }

    public List<CadPage> Pages
    {
        get;
        
    } = new List<CadPage>();

    public string VersionString
    {
        get;
        private set;
    } = "";


    /// <summary>
    /// Stays 0 when the file has no pageIndex tag, because the holder's int field keeps its
    /// default.
    /// </summary>
    public int SelectedPageIndex
    {
        get { return mSettings.SelectedPageIndex; }
    }

    public void Read(string filePathName)
    {
        using StreamReader streamReader = new StreamReader(filePathName);
        // The first line must equal, character for character, the marker line the writer emits; an
        // empty file makes ReadLine return null, which also fails this check.
        string text = streamReader.ReadLine();
        if (text != "filetype(\"precad_archive\")")
        {
            throw new Exception("archive:unknown file type");
        }

        ParSerializeReader r = new ParSerializeReader(streamReader);
        // File info has to be read before contents, because ReadContents chooses its parser from
        // Version.
        ReadFileInfo(r);
        r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
        {
            {
                "contents",
                delegate(ParSerializeReader x)
                {
                    this.ReadContents(x);
                }
            },
            {
                "settings",
                delegate(ParSerializeReader x)
                {
                    this.ReadSettings(x, this.mSettings);
                }
            }
        });
    }

    /// <summary>
    /// Call after Read. Only blocks present in the file are applied: Grid and PrintInfo are copied
    /// into the document's existing objects through Set, while PaperSize replaces the document's
    /// reference.
    /// </summary>
    public void ApplySettings(CadDocument document)
    {
        if (mSettings.Grid != null)
        {
            document.Grid.Set(mSettings.Grid);
        }

        if (mSettings.PaperSize != null)
        {
            document.PaperSize = mSettings.PaperSize;
        }

        if (mSettings.PrintInfo != null)
        {
            document.PrintInfo.Set(mSettings.PrintInfo);
        }
    }

    private void ReadContents(ParSerializeReader r)
    {
        switch (Version)
        {
            case 1:
                this.ReadContentsV1(r);
                break;
            case 2:
                this.ReadContentsV2(r);
                break;
            default:
                // Also reached when neither a fileversion tag nor a numeric version string set
                // Version, since it then stays 0.
                throw new Exception($"index:file version {Version} in not supported ");
        }
    }

    private void ReadContentsV1(ParSerializeReader r)
    {
        // Version 1 holds one page directly under contents, with no pages or page wrapper.
        ReadPage(r);
    }

    private void ReadContentsV2(ParSerializeReader r)
    {
        r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
        {
            {
                "pages",
                delegate(ParSerializeReader _)
                {
                    r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                    {
                        {
                            "page",
                            delegate
                            {
                                this.ReadPage(r);
                            }
                        }
                    });
                }
            }
        });
    }

    /// <summary>
    /// A missing title or drawing tag leaves an empty string, and the page is still added.
    /// </summary>
    private void ReadPage(ParSerializeReader r)
    {
        string drawingFileName = "";
        string title = "";
        r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
        {
            {
                "title",
                delegate
                {
                    title = r.ReadString();
                }
            },
            {
                "drawing",
                delegate
                {
                    drawingFileName = r.ReadString();
                }
            }
        });
        CadPage item = new CadPage(title, drawingFileName);
        Pages.Add(item);
    }

    private void ReadFileInfo(ParSerializeReader r)
    {
        // Throws when ReadTag returns false for the fileinfo tag.
        if (!r.ReadTag("fileinfo", delegate(ParSerializeReader e)
            {
                e.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                {
                    {
                        "fileversion",
                        delegate(ParSerializeReader a)
                        {
                            Version = a.ReadInt();
                        }
                    },
                    {
                        "version",
                        delegate(ParSerializeReader b)
                        {
                            VersionString = b.ReadString();
                        }
                    }
                });
            }))
        {
            throw new Exception("archive:not find file info");
        }

        // The version string takes precedence over fileversion: "2.12.0" gives Version 2. If its
        // first part is not a number, the fileversion value is kept.
        string[] array = VersionString.Split(".");
        if (array.Length != 0 && int.TryParse(array[0], out var result))
        {
            Version = result;
        }

        // Files from a newer format are refused with a localized message. Older or equal versions
        // pass here, and ReadContents then rejects any value other than 1 or 2.
        if (Version > PreCadFileConst.PRECAD_ARCHIVE_VERSION)
        {
            throw new Exception(Resources.Message_ErrorNewVersion);
        }
    }

    private void ReadSettings(ParSerializeReader r, Settings settings)
    {
        r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
        {
            {
                "pageIndex",
                delegate(ParSerializeReader x)
                {
                    settings.SelectedPageIndex = x.ReadInt();
                }
            },
            {
                "paper",
                delegate(ParSerializeReader x)
                {
                    settings.PaperSize = PaperSizeManager.Read(x);
                }
            },
            {
                "grid",
                delegate(ParSerializeReader x)
                {
                    // A new Grid is created only when the tag appears, so ApplySettings can use a
                    // non-null value to tell that the block was present; PrintInfo below follows
                    // the same rule.
                    settings.Grid = new Grid();
                    settings.Grid.Read(x);
                }
            },
            {
                "printInfo",
                delegate(ParSerializeReader x)
                {
                    settings.PrintInfo = new PrintInfo();
                    settings.PrintInfo.Read(x);
                }
            }
        });
    }

    private Settings mSettings = new Settings();

    /// <summary>
    /// Holds settings parsed from the file until ApplySettings copies them onto a document.
    /// </summary>
    private class Settings
    {
        public int SelectedPageIndex;

        public PaperSize PaperSize;

        public Grid Grid;

        public PrintInfo PrintInfo;
    }
}
