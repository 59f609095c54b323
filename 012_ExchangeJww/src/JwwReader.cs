/*
 * Reads a jww file into the host document. Read loads the import options from module settings and
 * starts a JwwHelper reader. The reader's completion callback sets the paper size, creates one
 * sheet per layer group and a layer for each layer in it, converts and places the shapes, and
 * finally drops empty sheets and layers, optionally folding all groups into the first sheet.
 * mLayerMap, keyed by group * 16 + layer, links the layer pass to the shape pass.
 */
using PreCad;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Setting;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PreCad.Shape.Style;
using JwwHelper;

namespace ExchangeJww
{
    class JwwReader
    {
        readonly IImportPluginHost mHost;

        JwwReadOptions mOpt = new();

        Dictionary<int, PreCad.Document.CadLayer> mLayerMap = new();

        public JwwReader(IImportPluginHost host)
        {
            mHost = host;
        }

        public void Read(string path)
        {
            var ms = mHost.GetModuleSetting();
            mOpt.Read(ms);

            // Clearing the map stops layers from an earlier read from being matched or reused.
            mLayerMap.Clear();

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var adapter = new JwwHelper.JwwReader();
            adapter.Read(path, CompletedCallback);
        }

        void CompletedCallback(JwwHelper.JwwReader reader)
        {
            // The order matters: shapes need the sheets and the layer map built first, and the
            // cleanup counts the shapes already placed.
            SetupPaper(reader);
            ConvertLayers(reader);
            ConvertShapes(reader);
            RemoveUnusedLayers();
        }

        void SetupPaper(JwwHelper.JwwReader reader)
        {
            var h = reader.Header;
            mHost.SetPaperSize(Helper.GetPaperSize(h.m_nZumen), true);
        }

        void ConvertShapes(JwwHelper.JwwReader reader)
        {
            var cv = new JwwToPreCadShapeConverter(mHost, reader.Header, reader.DataListList, reader.Images);
            foreach (var d in reader.DataList)
            {
                var s = cv.ConvertShape(d);
                if (s != null) AddShape(s, d);
            }
        }

        void AddShape(PreCad.Shape.CadShape s, JwwData jd)
        {
            // Sheets are indexed by group number, which relies on the sixteen group sheets sitting
            // at positions 0 to 15 in the order ConvertLayers added them; the layer key for group
            // 2, layer 5 is 5 + 2 * 16 = 37.
            var sheet = mHost.Sheets[jd.m_nGLayer];
            var layer = mLayerMap[jd.m_nLayer + jd.m_nGLayer * 16];
            mHost.AddShape(sheet, layer, s);
            if (s is PreCad.Shape.TextShape ts)
            {
                // Text size is initialized only after the shape is added, using the draw context
                // of its sheet and layer.
                ts.InitSize(mHost.GetDrawContext(sheet, layer));
            }
        }

        void ConvertLayers(JwwHelper.JwwReader reader)
        {
            var h = reader.Header;

            //シート
            for (var i = 0; i < 16; i++)
            {
                var sheet = mHost.CreateNewSheet(h.m_aStrGLayName[i]);
                // Edit mode 0 hides the sheet, 2 or 3 makes it editable, and 1 leaves it visible
                // but not editable.
                var vEditMode = h.m_anGLay[i];
                sheet.Visible = (vEditMode != 0);
                // Same scale rule as the parts import: a positive value is inverted and a negative
                // value is negated. The scale is set first: SetScale does nothing on a locked sheet.
                if (h.m_adScale[i] > 0) sheet.SetScale(1.0 / h.m_adScale[i], true);
                else sheet.SetScale(-h.m_adScale[i], true);
                sheet.Editable = (vEditMode == 2 || vEditMode == 3);

                mHost.Sheets.Add(sheet);

                //レイヤー
                for (var j = 0; j < 16; j++)
                {
                    var layer = mHost.CreateNewLayer(h.m_aStrLayName[i][j]);

                    // LayerNameMatchingがtrueの場合はLayer名が同じレイヤーが存在する場合同じレイヤーにマージする
                    if (mOpt.LayerNameMatching)
                    {
                        // Only layers created in this read are searched. A match reuses that
                        // layer, so this layer's own visibility and edit settings are skipped and
                        // no new layer is added; for example, two groups that each have a layer
                        // named A share one layer.
                        var match_layer = mLayerMap.Values.FirstOrDefault(x => x.Name == layer.Name);
                        if(match_layer != null)
                        {
                            mLayerMap[((i * 16) + j)] = match_layer;
                            continue;
                        }
                    }

                    var vLayerEditMode = h.m_aanLay[i][j];
                    layer.Visible = (vLayerEditMode != 0);
                    layer.Editable = (vLayerEditMode == 2 || vLayerEditMode == 3);
                    mHost.Layers.Add(layer);

                    mLayerMap[((i * 16) + j)] = layer;
                }
            }
        }

        //未使用のシート・レイヤーを削除する

        void RemoveUnusedLayers()
        {
            //シートとレイヤーカウント用辞書
            var sc = new Dictionary<Sheet, int>();
            // Every sheet and layer starts at zero, so empty ones are still listed for removal.
            var lc = new Dictionary<CadLayer, int>();
            //レイヤーカウントリセット
            foreach (var s in mHost.Sheets) sc[s] = 0;
            foreach (var l in mHost.Layers) lc[l] = 0;
            //シートとレイヤーカウント
            foreach (var s in mHost.Sheets)
            {
                foreach (var l in mHost.Layers)
                {
                    // Each shape count adds to both its sheet's total and its layer's total.
                    var shapes = mHost.GetShapes(s, l);
                    lc[l] += shapes.Count;
                    sc[s] += shapes.Count;
                }
            }
            // Removed from the end, the first sheet and layer are kept when the file has no shapes.
            //未使用シートを削除
            foreach (var x in sc.Reverse()) if (x.Value == 0 && mHost.Sheets.Count > 1) mHost.Sheets.Remove(x.Key);
            //未使用レイヤーを削除
            foreach (var x in lc.Reverse()) if (x.Value == 0 && mHost.Layers.Count > 1) mHost.Layers.Remove(x.Key);
            //レイヤーグループを展開する
            if(mOpt.ExpandLayerGroup) {
                // Moves each remaining sheet's shapes, layer by layer, into the first sheet, then
                // removes every sheet except the first, starting from the end.
                for (var si = 1; si < mHost.Sheets.Count; si++)
                {
                    var si_mv_to = mHost.Sheets[0];
                    var si_mv_from = mHost.Sheets[si];
                    foreach (var l in mHost.Layers)
                    {
                        var shapes_from = mHost.GetShapes(si_mv_from, l);
                        var shapes_to = mHost.GetShapes(si_mv_to, l);
                        foreach(var shape in shapes_from) {
                            shapes_to.Add(shape);
                        }
                        shapes_from.Clear();
                    }
                }
                for (var si = mHost.Sheets.Count - 1; si >= 1; si--)
                {
                    mHost.Sheets.RemoveAt(si);
                }
            }
        }

    }

    /// <summary>
    /// Import options kept in module settings under the same keys for Read and Write; a missing key
    /// reads as false.
    /// </summary>
    internal class JwwReadOptions
    {
        public bool LayerNameMatching = false;

        public bool ExpandLayerGroup = false;

        public void Read(ModuleSetting ms)
        {
            LayerNameMatching = ms.GetBoolean("LayerNameMatching", false);
            ExpandLayerGroup = ms.GetBoolean("ExpandLayerGroup", false);
        }

        public void Write(ModuleSetting ms)
        {
            ms.PutBoolean("LayerNameMatching", LayerNameMatching);
            ms.PutBoolean("ExpandLayerGroup", ExpandLayerGroup);
        }

    }
}
