/*
 * Builds a single CadParts from a jws file. CreateParts runs a JwsReader whose completion callback
 * converts the shapes, picks a scale, and copies the origin and bounds into mParts. CreateParts
 * then names the parts after the file. If mParts is still null when Read returns, an empty
 * sequence is returned.
 */
using CadMath2D;
using JwwHelper;
using PreCad.Document;
using PreCad.Parts;
using PreCad.Plugin;
using PreCad.Setting;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;

namespace ExchangeJww
{
    public class ImportJwwParts : IImportPartsPlugin
    {
        IImportPartsPluginHost mHost = null!;

        public string Name => GetType().Name;

        public string DisplayName => "Import jws file";

        public CadParts? mParts;

        public IEnumerable<CadParts> CreateParts(string path)
        {
            // Registering the code-page provider makes legacy code-page encodings available when
            // the reader decodes text.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var adapter = new JwsReader();
            mParts = null;
            adapter.Read(path, CompletedCallback);
            if (mParts != null)
            {
                mParts.Name = System.IO.Path.GetFileNameWithoutExtension(path);
                return new[] { mParts };
            }
            return Array.Empty<CadParts>();
        }

        void CompletedCallback(JwsReader reader)
        {
            // The converter needs a jww header, so the embedded template is written to a temporary
            // file only to initialize a writer's header, and the file is then deleted.
            var tmp = Path.GetTempFileName();
            var bin = Properties.Resources.template;
            File.WriteAllBytes(tmp, bin);

            var writer = new JwwHelper.JwwWriter();
            writer.InitHeader(tmp);

            File.Delete(tmp);

            var cv = new JwwToPreCadShapeConverter(mHost, writer.Header, reader.DataListList, null);
            var parts = new CadParts();

            // Counts converted shapes per layer group, with sixteen slots indexed by each shape's
            // group number.
            var layer_group_shape_count = new int[16];
            foreach (var data in reader.DataList)
            {
                var s = cv.ConvertShape(data);
                if (s != null)
                {
                    parts.Shapes.Add(s);
                    layer_group_shape_count[data.m_nGLayer]++;
                }
            }

            int max_layer_group_index = 0;
            int max_layer_group_count = 0;
            // The strict greater-than keeps the lowest index on ties, and group 0 is chosen when
            // no shape was converted.
            for(var i = 0; i < layer_group_shape_count.Length; i++)
            {
                if(layer_group_shape_count[i] > max_layer_group_count)
                {
                    max_layer_group_count = layer_group_shape_count[i];
                    max_layer_group_index = i;
                }
            }

            var header = reader.Header;
            var scale = header.m_Scales[max_layer_group_index];
            // A negative scale is negated and any other scale is inverted; for example, 100 gives
            // 0.01 and -2 gives 2.
            parts.Scale = (scale < 0) ? -scale : 1/ scale;
            parts.Origin.Set(header.m_Origin_x, header.m_Origin_y);
            parts.Bounds.Set(header.m_Bounds_Left, header.m_Bounds_Bottom,
                header.m_Bounds_Right, header.m_Bounds_Top);

            mParts = parts;
        }

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("jws file", new[] { "jws" });
        }

        public void Initialize(IImportPartsPluginHost host)
        {
            mHost = host;
        }

    }
}
