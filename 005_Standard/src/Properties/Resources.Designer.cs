namespace Standard.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Standard.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   すべてに及ぶ厳密に型付けされた、このリソース クラスを使用して、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string CutType {
            get {
                return ResourceManager.GetString("CutType", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ic_tool_cutline {
            get {
                object obj = ResourceManager.GetObject("ic_tool_cutline", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ToolName_CutLine {
            get {
                return ResourceManager.GetString("ToolName_CutLine", resourceCulture);
            }
        }
        
        public static string ToolOption_CutLine_InsideRect {
            get {
                return ResourceManager.GetString("ToolOption_CutLine_InsideRect", resourceCulture);
            }
        }
        
        public static string ToolOption_CutLine_OutsideRect {
            get {
                return ResourceManager.GetString("ToolOption_CutLine_OutsideRect", resourceCulture);
            }
        }
        
        public static string ToolOption_CutLine_Point {
            get {
                return ResourceManager.GetString("ToolOption_CutLine_Point", resourceCulture);
            }
        }
        
        public static string ToolStatusMessage_CutLIneTool_Point_Sel {
            get {
                return ResourceManager.GetString("ToolStatusMessage_CutLIneTool_Point_Sel", resourceCulture);
            }
        }
        
        public static string ToolStatusMessage_CutLIneTool_Rect_Set {
            get {
                return ResourceManager.GetString("ToolStatusMessage_CutLIneTool_Rect_Set", resourceCulture);
            }
        }
        
        public static string ToolStatusMessage_CutLIneTool_Set {
            get {
                return ResourceManager.GetString("ToolStatusMessage_CutLIneTool_Set", resourceCulture);
            }
        }
        
        public static string ToolTip_CutLine {
            get {
                return ResourceManager.GetString("ToolTip_CutLine", resourceCulture);
            }
        }
    }
}
