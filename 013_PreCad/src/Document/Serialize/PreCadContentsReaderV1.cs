using PreCad.Document.Serialize.ParSerialize;
using System;
using System.Collections.Generic;

namespace PreCad.Document.Serialize
{
    /// <summary>
    /// Reads the body of "contents" in a version 1 drawing. Its layers and sheets carry a numeric
    /// "id", and in "shapes" the "sheet" and "layer" tags name them by that id, as do the
    /// currentSheet and currentLayer settings (looked up through rc). Otherwise the layout is that
    /// of version 2.
    /// </summary>
    internal class PreCadContentsReaderV1
    {
        /// <summary>
        /// The ids read from the file.
        /// </summary>
        internal class ReadContext
        {
            public Dictionary<int, CadLayer> IDLayerMap { get; } = new();
            public Dictionary<int, Sheet> IDSheetMap { get; } = new();
        }

        public readonly ReadContext rc = new();

        private readonly List<Sheet> mSheets;
        private readonly List<CadLayer> mLayers;

        public PreCadContentsReaderV1(List<Sheet> sheets, List<CadLayer> layers)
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
                        { "layer", y =>
                            {
                                int? id = null;
                                var layer = PreCadContentsReader.ReadLayer(y, i => id = i);
                                mLayers.Add(layer);
                                if (id != null)
                                {
                                    rc.IDLayerMap[id.Value] = layer;
                                }
                            }
                        },
                    })
                },
                { "sheets", x => x.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
                    {
                        { "sheet", y =>
                            {
                                int? id = null;
                                var sheet = PreCadContentsReader.ReadSheet(y, i => id = i);
                                mSheets.Add(sheet);
                                if (id != null)
                                {
                                    rc.IDSheetMap[id.Value] = sheet;
                                }
                            }
                        },
                    })
                },
                { "shapes", ReadShapes },
            });
        }

        /// <summary>
        /// Shapes before the first "sheet" and "layer", or under an unknown id, are read and
        /// dropped.
        /// </summary>
        private void ReadShapes(ParSerializeReader r)
        {
            PreCadContentsReader.ReadShapes(r,
                x => rc.IDSheetMap.TryGetValue(x.ReadInt(), out var sheet) ? sheet : null,
                x => rc.IDLayerMap.TryGetValue(x.ReadInt(), out var layer) ? layer : null);
        }
    }
}
