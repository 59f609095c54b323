/*
 * Registers each built-in drawing tool in a single lazily created instance, as ToolItem entries
 * that pair a tool with its category, display name, icon and tooltip. Lookups by index, by tool ID
 * or by tool instance all search this one list. The recent and favourite lists are observable
 * collections of the same ToolItem objects. AddRecentTool keeps the recent list newest first, free
 * of duplicate IDs and capped in length. Save and Load persist both lists to application settings
 * as space-separated tool IDs. UpdateState marks only the item whose tool matches as selected,
 * which raises change notifications for bound views.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;
using PreCad.Properties;
using PreCad.Utility;
using PreCad.ViewModel;
using Image = System.Windows.Controls.Image;

namespace PreCad.Tool
{
    /// <summary>
    /// Wraps one tool for display. Of its properties only IsSelected can change and raise
    /// PropertyChanged. Category is a plain public field and raises nothing.
    /// </summary>
    class ToolItem : INotifyPropertyChanged
    {
        public ToolCategory Category;
        public DrawTool Tool { get; }
        public String DisplayName { get; }
        public Bitmap Icon { get; }
        public String ToolTip { get; }

        public String ToolTipWithDisplayName
        {
            get
            {
                // An empty tooltip, such as the one the hatching tool passes, shows only the name.
                // Otherwise the name and tooltip go on separate lines.
                if(ToolTip != "")
                {
                    return this.DisplayName + "\n" + this.ToolTip;
                }
                else
                {
                    return this.DisplayName;
                }
            }
        }

        private bool mIsSelected;
        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                // Setting the same value raises no event, so UpdateState can assign every item
                // each time and notify only for the items that change.
                if (value == mIsSelected)
                {
                    return;
                }
                mIsSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public ToolItem(ToolCategory category, DrawTool tool, String name, Bitmap icon, String toolTip = "")
        {
            this.Category = category;
            this.Tool = tool;
            this.DisplayName = name;
            this.Icon = icon;
            this.ToolTip = toolTip;
        }

        /// <summary>
        /// Converted from the bitmap on every read, not cached.
        /// </summary>
        public System.Windows.Media.ImageSource IconImageSource => BitmapUtility.BitmapToImageSource(Icon);

        public Image IconImage
        {
            get
            {
                // A new Image control is built on every read and sized 16 by 16 regardless of the
                // bitmap's size, so each consumer gets its own control.
                var i = BitmapUtility.BitmapToControlsImage(Icon);
                i.Width = 16;
                i.Height = 16;
                return i;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }
    }

    class ToolManager
    {
        public List<ToolItem> ToolList { get; } = new();
        public ObservableCollection<ToolItem> FavoriteToolList { get; } = new();
        /// <summary>
        /// After AddRecentTool this holds at most mMaxRecentTools items, newest first.
        /// </summary>
        public ObservableCollection<ToolItem> RecentToolList = new();
        private int mMaxRecentTools = 10;

        /// <summary>
        /// A category missing from the map resolves to an empty name in GetToolCategoryMenuName,
        /// the same as NONE.
        /// </summary>
        private static readonly Dictionary<ToolCategory, string> mToolCategoryNameMap = new()
        {
            {ToolCategory.NONE, ""},
            {ToolCategory.LINE, Resources.ToolCategory_Line },
            {ToolCategory.CIRCLE, Resources.ToolCategory_Circle },
            {ToolCategory.TEXT, Resources.ToolCategory_Text },
            {ToolCategory.TRANSFORM, Resources.ToolCategory_Transform },
            {ToolCategory.COPY, Resources.ToolCategory_Copy },
            {ToolCategory.MEASURE, Resources.ToolCategory_Measure },
            {ToolCategory.DIMENSION, Resources.ToolCategory_Dimension },
            {ToolCategory.UNCATEGORIZED, Resources.ToolCategory_Uncategorized },
        };

        public static string GetToolCategoryMenuName(ToolCategory category)
        {
            return mToolCategoryNameMap.GetValueOrDefault(category, "");
        }

        /// <summary>
        /// Private, so the instance comes only from GetInstance. The order of the additions fixes
        /// the indices used by GetTool(int) and GetToolItem(int). The select tool is registered
        /// last, under NONE.
        /// </summary>
        private ToolManager()
        {
            ToolList.Add(new ToolItem(ToolCategory.LINE, new LineTool(), Resources.ToolName_Line, Resources.ic_tool_line_16, Resources.ToolTip_LineTool));
            ToolList.Add(new ToolItem(ToolCategory.LINE, new PolylineTool(), Resources.ToolName_Polyline, Resources.ic_tool_polyline_16, Resources.ToolTip_PolylineTool));
            ToolList.Add(new ToolItem(ToolCategory.LINE, new RectangleTool(), Resources.ToolName_Rect, Resources.ic_tool_rectangle_16, Resources.ToolTip_Rectangle));
            ToolList.Add(new ToolItem(ToolCategory.LINE, new NPolygonTool(), Resources.ToolName_NPolygon, Resources.ic_tool_npolygon_16, Resources.ToolTip_NPolygon));

            ToolList.Add(new ToolItem(ToolCategory.CIRCLE, new CircleTool(), Resources.ToolName_Circle, Resources.ic_tool_circle_16, Resources.ToolTip_CircleTool));
            ToolList.Add(new ToolItem(ToolCategory.CIRCLE, new Circle3PTool(), Resources.ToolName_Circle3P, Resources.ic_tool_circle3p_16, Resources.ToolTip_Circle3PTool));

            ToolList.Add(new ToolItem(ToolCategory.CIRCLE, new ArcTool(), Resources.ToolName_Arc, Resources.ic_tool_arc_16, Resources.ToolTip_ArcTool));
            ToolList.Add(new ToolItem(ToolCategory.CIRCLE, new Arc3PTool(), Resources.ToolName_Arc3P, Resources.ic_tool_arc3p_16, Resources.ToolTip_Arc3PTool));

            ToolList.Add(new ToolItem(ToolCategory.TRANSFORM, new CornerTool(), Resources.ToolName_Corner, Resources.ic_tool_corner_16, Resources.ToolTip_Corner));

            ToolList.Add(new ToolItem(ToolCategory.TEXT, new TextTool(), Resources.ToolName_Text, Resources.ic_tool_text_16, Resources.ToolTip_Text));

            ToolList.Add(new ToolItem( ToolCategory.DIMENSION, new DimensionTool(), Resources.ToolName_Dimension, Resources.ic_tool_dimension, Resources.ToolTip_DimensionTool));
            ToolList.Add(new ToolItem( ToolCategory.DIMENSION, new RadiusTool(), Resources.ToolName_Radius, Resources.ic_tool_radius, Resources.ToolTip_RadiusTool));
            ToolList.Add(new ToolItem( ToolCategory.DIMENSION, new DiameterTool(), Resources.ToolName_Diameter, Resources.ic_tool_diameter, Resources.ToolTip_DiameterTool));
            ToolList.Add(new ToolItem( ToolCategory.DIMENSION, new Angle3PTool(), Resources.ToolName_Angle3P, Resources.ic_tool_angle3p, Resources.ToolTip_Angle3PTool));

            ToolList.Add( new ToolItem( ToolCategory.COPY, new LineCopyTool(), Resources.ToolName_LineCopy, Resources.ic_tool_linecopy_16, Resources.ToolTip_LineCopyTool) );
            ToolList.Add( new ToolItem( ToolCategory.COPY, new OffsetTool(), Resources.ToolName_Offset, Resources.ic_tool_offset_16, Resources.ToolTip_OffsetTool) );

            ToolList.Add( new ToolItem( ToolCategory.MEASURE, new Measure2PTool(), Resources.ToolName_Measure2P, Resources.ic_tool_measure_16, Resources.ToolTip_Measure2PTool ));

            ToolList.Add(new ToolItem(ToolCategory.UNCATEGORIZED, new HatchingTool(), Resources.ToolName_Hatching, Resources.ic_tool_hatching, ""));

            ToolList.Add(new ToolItem(ToolCategory.NONE, new SelectTool(), Resources.ToolName_Select, Resources.DirectSelection_16x, Resources.ToolTip_Select));
        }

        public int NumTool()
        {
            return ToolList.Count;
        }

        public DrawTool GetTool(int i)
        {
            // An index outside 0 to NumTool() - 1 throws ArgumentOutOfRangeException.
            return ToolList[i].Tool;
        }

        public SelectTool GetSelectTool()
        {
            // Returns null if no tool has that ID, because casting null succeeds. It throws
            // InvalidCastException if the tool found is not a SelectTool.
            return (SelectTool)GetTool(DrawController.SelectToolName);
        }

        public DrawTool? GetTool(String name)
        {
            // Find returns the first match, so if two tools share an ID the earlier registration
            // wins.
            var t = ToolList.Find(x => x.Tool.ToolID == name);
            if (t != null)
            {
                return t.Tool;
            }
            else
            {
                return null;
            }
        }

        public ToolItem GetToolItem(int i)
        {
            return ToolList[i];
        }

        public ToolItem? GetToolItem(String name)
        {
            return ToolList.Find(x => x.Tool.ToolID == name);
        }

        public String GetDisplayName(DrawTool tool)
        {
            // Matches by instance, not by ID. A tool that was never registered gets an empty
            // string.
            var t = ToolList.Find(x => x.Tool == tool);
            if (t == null)
            {
                return "";
            }
            return t.DisplayName;
        }

        public void AddTool(DrawTool tool, ToolCategory category, String name, Bitmap icon, String toolTip)
        {
            // Appended after the built-in tools, so its index comes after theirs. No duplicate
            // check is made, and a repeated ID is shadowed by the earlier entry in name lookups.
            ToolList.Add(new ToolItem(category, tool, name, icon, toolTip));
        }

        public void Save()
        {
            // Each list is stored in list order, so the recent IDs are written newest first.
            var names = from x in RecentToolList select x.Tool.ToolID;
            Settings.Default.RecentToolNames = String.Join(" ", names);

            names = from x in FavoriteToolList select x.Tool.ToolID;
            Settings.Default.FavoriteToolNames = String.Join(" ", names);
        }

        public void Load()
        {
            var recentNames = Settings.Default.RecentToolNames.Split(" ");
            Array.Reverse(recentNames);
            foreach (var name in recentNames)
            {
                // Names are read oldest first and each is inserted at the front, so the stored
                // order is kept. Loading also applies the same favourite exclusion and size limit.
                var tool = GetTool(name);
                if (tool != null)
                {
                    AddRecentTool(tool);
                }
            }

            // Favourites load after recents. If the favourite list is empty when Load starts, the
            // DontAddFavoriteToRecent check in the loop above excludes nothing. Names with no
            // registered tool are skipped.
            var favoriteNames = Settings.Default.FavoriteToolNames.Split(" ");
            foreach (var name in favoriteNames)
            {
                var toolItem = GetToolItem(name);
                if (toolItem != null)
                {
                    // There is no duplicate check, so an ID stored twice is added twice.
                    FavoriteToolList.Add(toolItem);
                }
            }
        }

        public void AddRecentTool(DrawTool tool)
        {
            // Any entry with the same ID is removed first, so using a tool again moves it to the
            // front instead of listing it twice.
            var index = RecentToolList.IndexOf(x => x.Tool.ToolID == tool.ToolID);
            if (index >= 0)
            {
                RecentToolList.RemoveAt(index);
            }

            var item = GetToolItem(tool.ToolID);

            // A tool whose ID is not registered is ignored.
            if (item == null) { return; }

            // With this setting on, a favourite is not added back. Because its old entry was
            // already removed above, using a favourite takes it out of the recent list.
            if (Settings.Default.DontAddFavoriteToRecent && FavoriteToolList.Contains(item)) { return; }


            if (RecentToolList.Count == 0)
            {
                RecentToolList.Add(item);
            }
            else
            {
                RecentToolList.Insert(0, item);
            }

            // Trims from the end, where the oldest entries are. For example, with the limit of 10,
            // an insert that makes the count 11 gives removeNum 1, and the last item is removed.
            if (RecentToolList.Count > mMaxRecentTools)
            {
                var removeNum = RecentToolList.Count - mMaxRecentTools;
                for (var i = 0; i < removeNum; i++)
                {
                    RecentToolList.RemoveAt(RecentToolList.Count - 1);
                }
            }
        }

        public void RemoveFavoriteToolsFromRecentToolList()
        {
            // Removing an item that is not present does nothing. Only the recent list changes, so
            // enumerating the favourites stays valid.
            foreach (var toolItem in FavoriteToolList)
            {
                RecentToolList.Remove(toolItem);
            }
        }

        public void UpdateState(DrawTool tool)
        {
            foreach (var t in ToolList)
            {
                // Compares by reference. The item holding this exact tool instance becomes
                // selected and all others are cleared. A tool that is not in the list clears every
                // item.
                t.IsSelected = t.Tool == tool;
            }
        }

        /// <summary>
        /// Null until the first GetInstance call creates it. Later calls return the same object.
        /// </summary>
        private static ToolManager mManager = null;

        public static ToolManager GetInstance()
        {
            if (mManager == null)
            {
                mManager = new();
            }
            return mManager;
        }
    }
}
