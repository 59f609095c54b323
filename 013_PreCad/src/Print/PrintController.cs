/*
 * Drives printing of a CAD document's pages through a System.Drawing PrintDocument whose page
 * events this controller handles itself. SetupPrintPageIndexList decides which zero-based page
 * indexes to print, and the BeginPrint, PrintPage and EndPrint handlers walk that list with
 * mPrintPos. Each page is drawn by temporarily making it the document's current page, and the
 * original current page is put back afterwards. Page settings for each printer can be saved to and
 * restored from an XML file named after the printer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using PreCad.Document;
using PreCad.UI.Dialog;

namespace PreCad.Print
{
    internal class PrintController
    {
        /// <summary>
        /// Zero-based indexes into the document's page list, in print order; the PrintPage handler
        /// reads them from start to end.
        /// </summary>
        public List<int> PrintPageIndexList { get; } = new();

        /// <summary>
        /// Position in PrintPageIndexList of the next page to print; reset to zero before each job
        /// and by every setup call.
        /// </summary>
        private int mPrintPos;
        private CadDocument mDocument;
        private readonly PrintDocument mPrintDocument;
        /// <summary>
        /// Current page saved at BeginPrint so EndPrint can restore it.
        /// </summary>
        private CadPage? mSavedCurrentPage;

        /// <summary>
		/// プリントコントローラクラスの初期化
		/// </summary>
		/// <param name="doc">使用する文書オブジェクト</param>
		public PrintController(CadDocument doc)
        {
            mDocument = doc;

            // プリントドキュメントを初期化
            mPrintDocument = new PrintDocument();
            // The three handlers work as a set: BeginPrint resets state, PrintPage draws one page
            // per call, EndPrint restores the current page.
            mPrintDocument.PrintPage += PrintDocument_PrintPage;
            mPrintDocument.BeginPrint += PrintDocument_BeginPrint;
            mPrintDocument.EndPrint += PrintDocument_EndPrint;
            // Sets the document's print paper size from the default printer's page settings right
            // away.
            InitPrintSize();
        }

        /// <summary>
        /// 印刷ドキュメントを返す。
        /// </summary>
        public PrintDocument PrintDocument
        {
            get { return mPrintDocument; }
        }

        /// <summary>
        /// ページ数を返す。
        /// </summary>
        public int TotalNumberOfPages
        {
            get { return mDocument.PageManager.Pages.Count; }
        }

        /// <summary>
        /// アプリケーションの終了
        /// </summary>
        public void CloseApp()
        {
            Properties.Settings.Default.PrinterName = mPrintDocument.PrinterSettings.PrinterName;
        }

        /// <summary>
        /// プリンタ名（PrinterSettings.PrinterName と同じ）
        /// </summary>
        public void SetPrinter(string name)
        {
            // A null or empty name leaves the current printer unchanged.
            if (string.IsNullOrEmpty(name)) { return; }
            mPrintDocument.PrinterSettings.PrinterName = name;
        }

        /// <summary>
        /// プリンタデバイスの設定を保存する
        /// </summary>
        public void SavePrinterSetting()
        {
            // Overwrites the file for the current printer, in UTF-8 without a byte order mark.
            using (var sw = new StreamWriter(GetPrinterSettingPath(PrintDocument), false, new UTF8Encoding(false)))
            {
                var serizalizer = new XmlSerializer(typeof(PageSettings), string.Empty);
                serizalizer.Serialize(sw, PrintDocument.DefaultPageSettings);
            }
        }

        /// <summary>
        /// プリンタデバイスの設定を復帰
        /// </summary>
        public void RestorePrinterSetting()
        {
            try
            {
                using (var sr = new StreamReader(GetPrinterSettingPath(PrintDocument), new UTF8Encoding(false)))
                {
                    var text = sr.ReadToEnd();
                    // Every substring matching this pattern is replaced by an empty string through
                    // RemoveText before the XML is deserialized.
                    var newText = Regex.Replace(text, "<[a-zA-Z].[^(><.)]+/>", new MatchEvaluator(RemoveText));
                    var ms = new MemoryStream(new UTF8Encoding().GetBytes(newText));
                    var serizalizer = new XmlSerializer(typeof(PageSettings));
                    var pageSettings = serizalizer.Deserialize(ms) as PageSettings;
                    // If the result is not a PageSettings, the existing default page settings are
                    // kept.
                    if (pageSettings != null)
                    {
                        PrintDocument.DefaultPageSettings = pageSettings;
                    }
                }
            }
            finally
            {
                // Runs even when reading or deserializing throws, so the paper size always follows
                // whatever page settings are in effect; the exception itself still reaches the
                // caller.
                InitPrintSize();
            }
        }

        private static string RemoveText(Match m) { return ""; }

        /// <summary>
        /// 印刷するページのインデックスを設定します。
        /// </summary>
        /// <param name="mode">印刷モード</param>
        /// <param name="pageNumberScript">印刷ページのスクリプト</param>
        /// <returns>リストに変更があれば <see langword="true"/>, なければ <see langword="false"/></returns>
        public bool SetupPrintPageIndexList(PrintPageMode mode, string pageNumberScript)
        {
            var pageNumberList = new List<int>();
            // Setting up a new page list always restarts printing from its first entry.
            mPrintPos = 0;
            switch (mode)
            {
                case PrintPageMode.CurrentPage:
                    // With no current page, or one not found in the page list, the list stays
                    // empty and falls back to all pages below.
                    if (mDocument.PageManager.CurrentPage != null)
                    {
                        var index = mDocument.PageManager.Pages.IndexOf(mDocument.PageManager.CurrentPage);
                        if (index >= 0)
                        {
                            pageNumberList.Add(index);
                        }
                    }
                    break;
                case PrintPageMode.AllPages:
                    for (int i = 0; i < mDocument.PageManager.Pages.Count; ++i)
                    {
                        pageNumberList.Add(i);
                    }
                    break;
                case PrintPageMode.SelectedPages:
                    pageNumberList = ParsePageScript(pageNumberScript);
                    break;
            }

            // Covers an empty or failed page script and a missing current page; if the document
            // has no pages the list stays empty and BeginPrint cancels the job.
            if (pageNumberList.Count == 0)
            {
                // 何も引っかかってない場合は全ページを対象とする
                for (int i = 0; i < mDocument.PageManager.Pages.Count; ++i)
                {
                    pageNumberList.Add(i);
                }
            }

            // 前と同じなら変更なし
            if (pageNumberList.SequenceEqual(PrintPageIndexList))
            {
                return false;
            }

            // 変更あり
            PrintPageIndexList.Clear();
            PrintPageIndexList.AddRange(pageNumberList);

            return true;
        }

        /// <summary>
        /// 印刷を実行する
        /// </summary>
        /// <param name="pd">印刷コントロールダイアログ</param>
        public void Print(PrintControlDialog pd) { DoPrint(pd); }

        /// <summary>
        /// 印刷実行
        /// </summary>
        /// <param name="g">印刷先の Graphics オブジェクト</param>
        /// <param name="d">描画コンテキスト</param>
        public void Print(Graphics g, DrawContext d) { DocumentHelper.Print(g, d, mDocument.PageManager, true); }

        /// <summary>
        /// 印刷サイズを現在の描画ターゲットで初期化
        /// </summary>
        public void InitPrintSize()
        {
            try
            {
                // If reading the printer's page settings throws, the parameterless overload sets
                // the paper size instead.
                mDocument.PrintInfo.SetPrintPaperSize(PrintDocument.DefaultPageSettings);
            }
            catch
            {
                mDocument.PrintInfo.SetPrintPaperSize();
            }
        }

        private List<int> ParsePageScript(string s)
        {
            List<int> result = new List<int>();
            try
            {
                // The parser gets the page count as its upper bound; its numbers are one-based.
                var pageNumberList = PageRangeParser.ParsePageRange(s, mDocument.PageManager.Pages.Count);
                foreach (var n in pageNumberList)
                {
                    // Numbers of zero or below are dropped; for example, parser output 1 and 3
                    // becomes indexes 0 and 2.
                    if (n > 0)
                    {
                        // 1 origin をページインデックス（0 origin) に
                        result.Add(n - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // 失敗したらログしてゼロを返す
                Utility.DebugLog.Log(this, ex.Message);
                // Any parse error gives an empty list, which the caller turns into all pages.
                result.Clear();
            }
            return result;
        }

        private void DoPrint(PrintControlDialog pd)
        {
            // 元のページを保持
            var currentPage = mDocument.PageManager.CurrentPage;

            try
            {
                // The page events run during this call; the finally block puts the current page
                // back even if printing throws.
                mPrintDocument.Print();
            }
            finally
            {
                // 元のページに戻す
                mDocument.PageManager.CurrentPage = currentPage;
            }
        }

        private void PrintDocument_BeginPrint(object? sender, PrintEventArgs e)
        {
            // Cancelling here stops the job before any PrintPage call.
            if (PrintPageIndexList.Count == 0)
            {
                // 印刷ページがなければ印刷を抜ける
                e.Cancel = true;
            }

            mPrintPos = 0;

            // Paper size is refreshed so any page settings changed since the last call apply to
            // this job.
            InitPrintSize();

            // 印刷中の処理
            mSavedCurrentPage = mDocument.PageManager.CurrentPage;
        }

        private void PrintDocument_EndPrint(object? sender, PrintEventArgs e)
        {
            // 元に戻す
            mDocument.PageManager.CurrentPage = mSavedCurrentPage;
        }

        private void PrintDocument_PrintPage(object? sender, PrintPageEventArgs e)
        {
            // Assumes mPrintPos is within the list; HasMorePages at the end stops the job before
            // it runs past the last entry.
            var page = mDocument.PageManager.Pages[PrintPageIndexList[mPrintPos]];

            // 印刷中はカレントページを一時的に差し替える
            mDocument.PageManager.CurrentPage = page;

            //「用紙範囲（用紙四隅の座標）を決める」
            DrawContext DC = DrawContext.CreatePrintDC(mDocument.VariableManager, mDocument.PrintInfo.GetPrintArea());
            // The black-and-white choice is read from application settings for every page.
            DC.DrawBlackAndWhite = PreCad.Properties.Settings.Default.PrintBlackAndWhite;

            // 「キャンバスに描画し用紙に印刷をするためのステップ」
            Graphics GPRINT = e.Graphics;
            // Saving the graphics state lets the scale and translation below be undone once this
            // page is drawn.
            var CanvasState = GPRINT.Save();

            // mm から 1/100 インチへの換算（100 / 25.4）を印刷倍率で割る
            float printScale = 3.937008f / (float)mDocument.PrintInfo.PrintScale;

            // この時点でスケールが表示倍率から印刷倍率になる。
            DC.TranslateScale = printScale;
            // For example, with a print scale of 2 the factor is 3.937008 / 2, about 1.9685, so 10
            // mm maps to about 19.7 hundredths of an inch.
            GPRINT.ScaleTransform(printScale, printScale);

            // CLIENT_RECT が原点でなかったら原点からスタートするようにする。
            PointF ptOrg = DrawContext.PaperToCanvas(DC.ClientRect.TopLeft());
            // Shifts drawing so the top-left corner of the client rectangle lands at the page
            // origin.
            GPRINT.TranslateTransform(-ptOrg.X, -ptOrg.Y);

            // 印刷実処理
            Print(GPRINT, DC);

            // 終わったら戻す
            GPRINT.Restore(CanvasState);

            //「印刷ページごとに必要な物」
            mPrintPos++;
            // The job continues until every index in the list has been printed once.
            e.HasMorePages = (mPrintPos < this.PrintPageIndexList.Count);
        }

        private string GetPrinterSettingPath(PrintDocument doc)
        {
            var settingFolder = Utility.SystemUtility.GetSettingFolder("Printer");
            // Characters that are invalid in file names are replaced with underscores, so a
            // printer named "A/B" uses the file "A_B.dat".
            var fileName = string.Join("_", doc.PrinterSettings.PrinterName.Split(Path.GetInvalidFileNameChars()));
            return Path.Combine(settingFolder, fileName + ".dat");
        }
    }
}
