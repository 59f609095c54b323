using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;
using System;
using System.Collections.Generic;

namespace PreCad.Document.Serialize
{
    /// <summary>
    /// Reads the body of "contents" in a version 2 drawing, as PreCadWriter.WriteContents writes
    /// it: "layers", then "sheets", then "shapes", where "sheet" and "layer" name the sheet and
    /// layer the following shapes and style changes belong to. The sheets and layers are added to
    /// the lists given to the constructor.
    /// </summary>
    internal class PreCadContentsReader
    {
        private readonly List<Sheet> mSheets;
        private readonly List<CadLayer> mLayers;

        public PreCadContentsReader(List<Sheet> sheets, List<CadLayer> layers)
        {
            mSheets = sheets;
            mLayers = layers;
        }

        public void Read(ParSerializeReader r)
        {
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
            {
                { "layers", x => x.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                    {
                        { "layer", y => mLayers.Add(ReadLayer(y, null)) },
                    })
                },
                { "sheets", x => x.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                    {
                        { "sheet", y => mSheets.Add(ReadSheet(y, null)) },
                    })
                },
                { "shapes", ReadShapes },
            });
        }

        /// <summary>
        /// Shapes before the first "sheet" and "layer", or under a name that is not there, are
        /// read and dropped. With several sheets (layers) of one name the first one gets them.
        /// </summary>
        private void ReadShapes(ParSerializeReader r)
        {
            ReadShapes(r,
                x =>
                {
                    var sheetName = x.ReadString();
                    return mSheets.Find(s => s.Name == sheetName);
                },
                x =>
                {
                    var layerName = x.ReadString();
                    return mLayers.Find(l => l.Name == layerName);
                });
        }

        /// <summary>
        /// Reads the body of "shapes". A "sheet" or "layer" tag chooses, through findSheet or
        /// findLayer (which read the tag's value), where the following shapes go; shapes before
        /// the first of both, or where a find gave null, are read and dropped.
        /// </summary>
        internal static void ReadShapes(ParSerializeReader r, Func<ParSerializeReader, Sheet?> findSheet, Func<ParSerializeReader, CadLayer?> findLayer)
        {
            // スタイルの状態は書き込み時と同じ順序で更新される
            var ctx = new SerializeContext();
            Sheet? sheet = null;
            CadLayer? layer = null;
            r.ReadTags2((x, tag) =>
            {
                switch (tag)
                {
                    case "sheet":
                        sheet = findSheet(x);
                        return true;

                    case "layer":
                        layer = findLayer(x);
                        return true;

                    default:
                        return ctx.Read(x, tag, shape =>
                        {
                            if (sheet != null && layer != null)
                            {
                                sheet.GetShapes(layer).Add(shape);
                            }
                        });
                }
            });
        }

        /// <summary>
        /// Reads the body of a "layer" tag. Flags absent from the file are true, the line type
        /// defaults to the first of the list. onId gets the value of an "id" tag (version 1).
        /// </summary>
        internal static CadLayer ReadLayer(ParSerializeReader r, Action<int>? onId)
        {
            var layer = new CadLayer();
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
            {
                { "id", x => onId?.Invoke(x.ReadInt()) },
                { "name", x => layer.Name = x.ReadString() },
                { "visible", x => layer.Visible = x.ReadBoolean() },
                { "printable", x => layer.Printable = x.ReadBoolean() },
                { "editable", x => layer.Editable = x.ReadBoolean() },
                { "color", x => layer.Color = x.ReadInt() },
                { "lineWidth", x => layer.LineWidth = x.ReadFloat() },
                { "lineType", x => layer.LineType = LineTypeManager.GetLineType(x.ReadString()) ?? LineTypeManager.LineTypeList[0] },
            });
            return layer;
        }

        /// <summary>
        /// Reads the body of a "sheet" tag. Flags absent from the file are true, the scale 1.
        /// onId gets the value of an "id" tag (version 1).
        /// </summary>
        internal static Sheet ReadSheet(ParSerializeReader r, Action<int>? onId)
        {
            var sheet = new Sheet();
            bool editable = true;
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
            {
                { "id", x => onId?.Invoke(x.ReadInt()) },
                { "name", x => sheet.Name = x.ReadString() },
                { "visible", x => sheet.Visible = x.ReadBoolean() },
                { "printable", x => sheet.Printable = x.ReadBoolean() },
                { "editable", x => editable = x.ReadBoolean() },
                // The sheet is still empty and editable here, so only its scale changes.
                { "scale", x => sheet.SetScale(x.ReadDouble(), true) },
            });
            sheet.Editable = editable;
            return sheet;
        }
    }
}
