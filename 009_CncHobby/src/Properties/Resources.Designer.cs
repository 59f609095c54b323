namespace CncHobby.Properties {
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CncHobby.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to * P-NCParser Project *
        ///  NC Cutting Plotter Interface Tool
        ///.
        /// </summary>
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ic_tool_connectivitycheck {
            get {
                object obj = ResourceManager.GetObject("ic_tool_connectivitycheck", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ic_tool_millinggcode_16 {
            get {
                object obj = ResourceManager.GetObject("ic_tool_millinggcode_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load.
        /// </summary>
        public static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Summary.
        /// </summary>
        public static string Summary {
            get {
                return ResourceManager.GetString("Summary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tolerance (mm).
        /// </summary>
        public static string Tolerance {
            get {
                return ResourceManager.GetString("Tolerance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connectivity Check.
        /// </summary>
        public static string ToolName_ConnectivityCheck {
            get {
                return ResourceManager.GetString("ToolName_ConnectivityCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Milling to G-Code.
        /// </summary>
        public static string ToolName_MillingGCode {
            get {
                return ResourceManager.GetString("ToolName_MillingGCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Depth (mm).
        /// </summary>
        public static string ToolOption_Depth {
            get {
                return ResourceManager.GetString("ToolOption_Depth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Down Gap (mm).
        /// </summary>
        public static string ToolOption_DownGap {
            get {
                return ResourceManager.GetString("ToolOption_DownGap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Endmill Dia. (mm).
        /// </summary>
        public static string ToolOption_EndmillDiameter {
            get {
                return ResourceManager.GetString("ToolOption_EndmillDiameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feed rate (mm/min).
        /// </summary>
        public static string ToolOption_FeedRate {
            get {
                return ResourceManager.GetString("ToolOption_FeedRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First layer Depth (mm).
        /// </summary>
        public static string ToolOption_FirstLayerDepth {
            get {
                return ResourceManager.GetString("ToolOption_FirstLayerDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hover height (mm).
        /// </summary>
        public static string ToolOption_HoverHeight {
            get {
                return ResourceManager.GetString("ToolOption_HoverHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last layer thickness (mm).
        /// </summary>
        public static string ToolOption_LastLayerThickness {
            get {
                return ResourceManager.GetString("ToolOption_LastLayerThickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layer depth (mm).
        /// </summary>
        public static string ToolOption_LayerDepth {
            get {
                return ResourceManager.GetString("ToolOption_LayerDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pocket (pts).
        /// </summary>
        public static string ToolOption_Pocket {
            get {
                return ResourceManager.GetString("ToolOption_Pocket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spindle Speed (RPM).
        /// </summary>
        public static string ToolOption_SpindleSpeed {
            get {
                return ResourceManager.GetString("ToolOption_SpindleSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start height (mm).
        /// </summary>
        public static string ToolOption_StartHeight {
            get {
                return ResourceManager.GetString("ToolOption_StartHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Z Feed rate (mm/min).
        /// </summary>
        public static string ToolOption_ZFeedRate {
            get {
                return ResourceManager.GetString("ToolOption_ZFeedRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select lines or polylines to find connectivity. And then click the mouse right button..
        /// </summary>
        public static string ToolStatusMessage_ConnectivityCheck_Sel {
            get {
                return ResourceManager.GetString("ToolStatusMessage_ConnectivityCheck_Sel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select line, arc, circle or polyline to plot, then click the right button of mouse..
        /// </summary>
        public static string ToolStatusMessage_MillingGCode_Sel {
            get {
                return ResourceManager.GetString("ToolStatusMessage_MillingGCode_Sel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pre-determined value of distance between points about to recognize as same point..
        /// </summary>
        public static string ToolTip_Connectivity_Tolerance {
            get {
                return ResourceManager.GetString("ToolTip_Connectivity_Tolerance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find not connected lines from a set of lines. It requires tolerance value..
        /// </summary>
        public static string ToolTip_ConnectivityCheck {
            get {
                return ResourceManager.GetString("ToolTip_ConnectivityCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distance between Origin and final tool position..
        /// </summary>
        public static string ToolTip_Depth {
            get {
                return ResourceManager.GetString("ToolTip_Depth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distance between origin to lowest height of tool..
        /// </summary>
        public static string ToolTip_DownGap {
            get {
                return ResourceManager.GetString("ToolTip_DownGap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XY Feed rate..
        /// </summary>
        public static string ToolTip_FeedRate {
            get {
                return ResourceManager.GetString("ToolTip_FeedRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First layer up-down gap..
        /// </summary>
        public static string ToolTip_FirstLayerDepth {
            get {
                return ResourceManager.GetString("ToolTip_FirstLayerDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moving from Start height to here by G0..
        ///And then descending to completed current layer.
        /// </summary>
        public static string ToolTip_HoverHeight {
            get {
                return ResourceManager.GetString("ToolTip_HoverHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last layer 
        ///up-down thickness..
        /// </summary>
        public static string ToolTip_LastLayerThickness {
            get {
                return ResourceManager.GetString("ToolTip_LastLayerThickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Each layer 
        ///up-down thickness..
        /// </summary>
        public static string ToolTip_LayerDepth {
            get {
                return ResourceManager.GetString("ToolTip_LayerDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect selected objects and make a Polyline..
        /// </summary>
        public static string ToolTip_LineConeectionButton {
            get {
                return ResourceManager.GetString("ToolTip_LineConeectionButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Milling drawing to G-Code..
        /// </summary>
        public static string ToolTip_MillingGCode {
            get {
                return ResourceManager.GetString("ToolTip_MillingGCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pocket feature in inner region of a polygon..
        /// </summary>
        public static string ToolTip_Pocket {
            get {
                return ResourceManager.GetString("ToolTip_Pocket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spindle Speed RPM..
        /// </summary>
        public static string ToolTip_SpindleSpeed {
            get {
                return ResourceManager.GetString("ToolTip_SpindleSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distance between start position including marginal area and origin..
        /// </summary>
        public static string ToolTip_StartHeight {
            get {
                return ResourceManager.GetString("ToolTip_StartHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Up-Down Feed rate..
        /// </summary>
        public static string ToolTip_ZFeedRate {
            get {
                return ResourceManager.GetString("ToolTip_ZFeedRate", resourceCulture);
            }
        }
    }
}
