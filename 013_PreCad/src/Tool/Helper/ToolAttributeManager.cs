/*
 * Holds one default style object per style category, keyed by style ID, and routes tool attribute
 * reads and writes to it through per-type delegates. An attribute ID is mapped to its dictionary
 * key by ShapeAttribute.GetStyleID. ReadShapeStyles loads each style from a ".par" file in the
 * settings Style folder named after the style. WriteShapeStyles writes every style back to the
 * same file names under the same tag, so the two must stay in step.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace PreCad.Tool.Helper
{
    /// <summary>
    /// ツールの属性に関わるクラス
    /// </summary>
    internal class ToolAttributeManager
    {
        /// <summary>
        /// Bundles a style instance with its file base name and the delegates that cast it to its
        /// concrete type for ShapeAttribute.
        /// </summary>
        private class StyleAction
        {
            /// <summary>
            /// Used as the file base name, so renaming it orphans the stored file.
            /// </summary>
            public string styleName;
            public ShapeStyle style;
            public Func<ShapeStyle, int, object> getAttribute;
            public Action<ShapeStyle, int, object> setAttribute;

            public StyleAction(string styleName, ShapeStyle style,
                Func<ShapeStyle, int, object> getAttribute, Action<ShapeStyle, int, object> setAttribute)
            {
                this.styleName = styleName;
                this.style = style;
                this.getAttribute = getAttribute;
                this.setAttribute = setAttribute;
            }
        }

        /// <summary>
        /// These names become file names in the Style folder, e.g. "Line" is read from and written
        /// to "Line.par".
        /// </summary>
        private const string LINE_STYLE = "Line";
        private const string SOLID_STYLE = "Solid";
        private const string FILL_STYLE = "Fill";
        private const string TEXT_STYLE = "Text";
        private const string STARTARROW_STYLE = "StartArrow";
        private const string ENDARROW_STYLE = "EndArrow";
        private const string MARKER_STYLE = "Marker";
        private const string BALLOON_STYLE = "Balloon";
        private const string LEADER_STYLE = "Leader";
        private const string DIMENSION_STYLE = "Dimension";
        private const string ARCDIMENSION_STYLE = "ArcDimension";
        private const string DIAMETER_STYLE = "Diameter";
        private const string RADIUS_STYLE = "Radius";
        private const string ANGLE_STYLE = "Angle";

        /// <summary>
        /// Keys must equal the values ShapeAttribute.GetStyleID returns for attribute IDs, or the
        /// lookup fails.
        /// </summary>
        readonly Dictionary<int, StyleAction> shapeStyles;

        /// <summary>
        /// Tag that wraps a style's content in its file; reading looks only for this tag and
        /// writing emits it.
        /// </summary>
        const string STYLE_COMMON_NAME = "object";
        const string STYLE_FOLDER_NAME = "Style";


        //----------------------------------------------------------
        public ToolAttributeManager()
        {
            // The instances built here are the defaults that stay in use when no saved file
            // exists.
            shapeStyles = new Dictionary<int, StyleAction>()
            {
                // 各Styleには初期値を記載する
                [100] = new StyleAction(LINE_STYLE, new LineStyle(-16777216, 0f, LineTypeManager.LineTypeList[0], 0),
                    (style, id) => ShapeAttribute.GetAttribute(style as LineStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as LineStyle, id, obj)),
                [2000] = new StyleAction(FILL_STYLE, new FillStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as FillStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as FillStyle, id, obj)),
                [300] = new StyleAction(TEXT_STYLE, new TextStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as TextStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as TextStyle, id, obj)),

                [400] = new StyleAction(STARTARROW_STYLE, new ArrowStyle(ArrowType.None, 3),
                    (style, id) => ShapeAttribute.GetStartArrowAttribute(style as ArrowStyle, id),
                    (style, id, obj) => ShapeAttribute.SetStartArrowAttribute(style as ArrowStyle, id, obj)),
                [500] = new StyleAction(ENDARROW_STYLE, new ArrowStyle(ArrowType.None, 3),
                    (style, id) => ShapeAttribute.GetEndArrowAttribute(style as ArrowStyle, id),
                    (style, id, obj) => ShapeAttribute.SetEndArrowAttribute(style as ArrowStyle, id, obj)),

                [600] = new StyleAction(MARKER_STYLE, new MarkerStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as MarkerStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as MarkerStyle, id, obj)),
                [700] = new StyleAction(DIMENSION_STYLE, new DimensionStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as DimensionStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as DimensionStyle, id, obj)),
                [900] = new StyleAction(RADIUS_STYLE, new RadiusStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as RadiusStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as RadiusStyle, id, obj)),
                [800] = new StyleAction(DIAMETER_STYLE, new DiameterStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as DiameterStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as DiameterStyle, id, obj)),
                [1000] = new StyleAction(ANGLE_STYLE, new AngleStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as AngleStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as AngleStyle, id, obj)),
                [1300] = new StyleAction(ARCDIMENSION_STYLE, new ArcDimensionStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as ArcDimensionStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as ArcDimensionStyle, id, obj)),
                [1100] = new StyleAction(LEADER_STYLE, new LeaderStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as LeaderStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as LeaderStyle, id, obj)),
                [1200] = new StyleAction(BALLOON_STYLE, new BalloonStyle(),
                    (style, id) => ShapeAttribute.GetAttribute(style as BalloonStyle, id),
                    (style, id, obj) => ShapeAttribute.SetAttribute(style as BalloonStyle, id, obj)),
            };
        }

        //----------------------------------------------------------
        StyleAction GetShapeStyleAction(int id)
        {
            // An attribute ID whose style ID is not a key makes the dictionary indexer throw
            // KeyNotFoundException.
            return shapeStyles[ShapeAttribute.GetStyleID(id)];
        }

        /// <summary>
        /// 属性の取得
        /// </summary>
        /// <param name="id">属性ID</param>
        public object GetToolAttribute(int id)
        {
            StyleAction styleAction = this.GetShapeStyleAction(id);
            // The entry's own style object is passed, so reads and writes touch the tool's default
            // style, not any shape in the drawing.
            return styleAction?.getAttribute(styleAction.style, id);
        }

        public void SetToolAttribute(int id, object attrValue)
        {
            var styleAction = this.GetShapeStyleAction(id);
            styleAction?.setAttribute(styleAction.style, id, attrValue);
        }

        //----------------------------------------------------------
        public void ReadShapeStyles()
        {
            const string EXT_STYLE = ".par";
            var path = SystemUtility.GetSettingFolder(STYLE_FOLDER_NAME);

            foreach (var v in shapeStyles)
            {
                var styleName = v.Value.styleName;
                var styleFilePath = Path.Combine(path, styleName + EXT_STYLE);   // ~~Style.par。存在しなければ読み込まない。標準属性で初期化済み。
                // A style without a file is skipped and keeps the default from the constructor.
                if (File.Exists(styleFilePath))
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(styleFilePath))
                        {
                            var reader = new ParSerializeReader(sr);
                            // Content under the common tag is read into the existing style
                            // instance held by the dictionary entry.
                            reader.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                            {
                                [STYLE_COMMON_NAME] 
                                    = (ParSerializeReader r) => v.Value.style.Read(r),
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        // The style name is prefixed to the message. Only the message of the
                        // original exception is kept, and styles after the failing one are not
                        // read.
                        throw new ApplicationException("ReadShapeStyles()::" + styleName + "::" + e.Message);
                    }
                }
            }
        }
        public void WriteShapeStyles()
        {
            const string EXT_STYLE = ".par";
            var path = SystemUtility.GetSettingFolder(STYLE_FOLDER_NAME);

            foreach (var v in shapeStyles)
            {
                var styleName = v.Value.styleName;
                try
                {
                    // Each style is serialized into memory first, so a failure during Write throws
                    // before WriteAllText and leaves the file on disk as it was.
                    var sw = new StringWriter();
                    var writer = new ParSerializeWriter(sw);
                    v.Value.style.Write(writer, STYLE_COMMON_NAME);

                    sw.Flush();
                    // The same file name that ReadShapeStyles looks for.
                    System.IO.File.WriteAllText(Path.Combine(path, styleName + EXT_STYLE), sw.ToString());
                }
                catch (Exception e)
                {
                    // The first failing style stops the loop, so the styles after it are not
                    // written.
                    throw new ApplicationException("WriteShapeStyles()::" + styleName + "::" + e.Message);
                }
            }
        }
    }
}
