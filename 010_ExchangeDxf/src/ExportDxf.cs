using PreCad.Document;
using PreCad.Plugin;
using System.Globalization;
using System.Text;

namespace ExchangeDxf
{
    public class ExportDxf : IExportPlugin
    {
        IExportPluginHost mHost;

        /// <summary>
        /// プラグインの名前(内部用)
        /// </summary>
        public string Name => GetType().Name;

        /// <summary>
        /// プラグインの名前(表示用)
        /// </summary>
        public string DisplayName => "Export DXF file";

        public void Initialize(IExportPluginHost host)
        {
            mHost = host;
        }

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("DXF file", new[] { "dxf" });
        }

        /// <summary>
        /// ファイルを書き出すときに実行されます
        /// </summary>
        public void ExportFile(string path)
        {
            // The AutoCAD 2007 (UTF-8) form: handles, line widths and any layer name survive, so
            // no layer is renamed. Dash patterns are paper millimetres while coordinates are
            // written in drawing units (divided by the first sheet's scale), so the line-type
            // scale undoes that scale.
            var w = new DxfWriter(mHost, isConvertNonAsciiLayer: false, ltScale: 1 / mHost.Sheets[0].GetScale(), isUtf8: true);

            // The writer formats numbers with its writer's culture, which must use '.'.
            using var sw = new StringWriter(CultureInfo.InvariantCulture);
            w.Write(sw);
            File.WriteAllText(path, sw.ToString(), new UTF8Encoding(false));
        }

        public bool PreProcess(string path)
        {
            return true;
        }

        public void PostProcess(string path, bool isCompleted)
        {
        }
    }
}
