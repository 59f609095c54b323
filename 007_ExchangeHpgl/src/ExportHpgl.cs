/*
 * Exports the drawing to HPGL. The host handed to Initialize is stored, and the plugin declares
 * the HPGL file type with the hpgl and hgl extensions. ExportFile opens the path for overwriting
 * and has HpglWriter write that host's sheets and layers into it. Initialize must run before
 * ExportFile, because the writer is built from the stored host.
 */
using PreCad.Plugin;
using PreCad.Document;
using System.Windows;

namespace ExchangeHpgl
{
    public class ExportHpgl : IExportPlugin
    {
        IExportPluginHost mHost;

        #region プロパティ

        /// <summary>
        /// プラグインの名前(内部用)
        /// </summary>
        public string Name { get { return GetType().Name; } }

        /// <summary>
        /// プラグインの名前(表示用)
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "Export HPGL file";
            }
        }

        #endregion

        public void Initialize(IExportPluginHost host)
        {
            mHost = host;
        }

        public SupportFileType GetSupportFileType()
        {
            return new SupportFileType("HPGL file", new string[] { "hpgl", "hgl" });
        }

        /// <summary>
        /// ファイルを書き出すときに実行されます
        /// </summary>
        /// <param name="path"></param>
        public void ExportFile(string path)
        {
            // ファイルを開く
            using (var ts = new System.IO.StreamWriter(path, false))
            {
                // Textファイルに保存
                var w = new HpglWriter(mHost);
                // The options are fixed here: the paper's bottom-left corner becomes the plotter
                // origin, and circles and arcs are written as native commands rather than split
                // into lines.
                w.Write(ts, true, false, false);
                ts.Close();
            }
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
