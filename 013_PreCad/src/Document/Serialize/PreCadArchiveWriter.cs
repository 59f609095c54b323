/*
 * Saves the document held by the DrawController given to Initialize as a .pcad zip archive. Write
 * first stores the current page. It then fills a ziptmp folder inside a temporary folder with the
 * index file, a copy of every page's drawing file, and the media files each page uses. That folder
 * is zipped into the file name FileController.MirrorFile supplies, and the document's dirty flag
 * is cleared last.
 */
using System.IO;
using System.IO.Compression;
using System.Windows;
using PreCad.Document;
using PreCad.ViewModel;
using PreCad.Utility;

namespace PreCad.Document.Serialize
{
	/// <summary>
	/// ファイル書き込み
	/// </summary>
	internal class PreCadArchiveWriter : PreCadArchive, IDocumentWriter
	{
		/// <summary>
		/// 描画コントローラ
		/// </summary>
		private DrawController? mDrawController;

		/// <summary>
		/// アプリ情報（index書き込み用）
		/// </summary>
		private readonly string appInfo = "precad for windows version " + SystemUtility.GetAppVersion();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PreCadArchiveWriter() : base()
		{
		}

		/// <summary>
		/// 保存処理。
		/// </summary>
		/// <param name="path">保存先ファイルのパス</param>
		public void Write(string path)
		{
			FileController.MirrorFile(path, true, (string tmpFileName) =>
			{
				// SaveCurrentPage must come before WritePages, because WritePages copies drawing
				// files from disk rather than serializing the in-memory page. Without it, edits to
				// the current page would be missing from the archive.
				CadDocument document = mDrawController!.DocumentViewModel.Document;

				//出力前に現在ページの保存を行う
				document.PageManager.SaveCurrentPage();

				//一時フォルダ
				using TemporaryFolder temporaryFolder = new();

				//圧縮用フォルダ指定
				string zipTargetPath = Path.Combine(temporaryFolder.FullPath, "ziptmp");
				// Entries are stored relative to this folder, so the index file sits at the
				// archive root, where the reader looks for it.
				Directory.CreateDirectory(zipTargetPath);

				//インデックスファイル
				WriteIndexFile(zipTargetPath);

				//図面（シート/レイヤ/シェイプ)
				WritePages(zipTargetPath);

				//メディア
				WriteMedia(zipTargetPath);

				//zipファイル作成
				ZipFile.CreateFromDirectory(zipTargetPath, tmpFileName);

				//ドキュメントが未更新の状態
				document.IsDocumentDirty = false;
			});
		}

		/// <summary>
		/// インデックスファイルの書き込み処理。
		/// </summary>
		/// <param name="dirPath">保存先一時フォルダ</param>
		private void WriteIndexFile(string dirPath)
		{
			PreCadIndexWriter writer = new(mDrawController!.DocumentViewModel.Document);
			writer.Write(Path.Combine(dirPath, "index"));
		}


		/// <summary>
		/// 図面の出力（シート/レイヤ/シェイプ）
		/// </summary>
		/// <param name="folder">保存先</param>
		private void WritePages(string folder)
		{
			CadDocument document = mDrawController!.DocumentViewModel.Document;

			PageManager manager = document.PageManager;
			//ファイルの出力

			foreach (var page in manager.Pages)
			{
				//保存先計算
				string orgPath = document.PageManager.GetDrawingFullPath(page);
				// Each drawing is stored at the archive root under its bare DrawingName, which is
				// the name the reader later resolves for each indexed page.
				string fullpath = Path.Combine(folder, page.DrawingName);
				//ファイル保存
				File.Copy(orgPath, fullpath, true);
			}
		}


		/// <summary>
		/// メディアファイルの出力
		/// </summary>
		/// <param name="folder">メディア保存先フォルダ</param>
		private void WriteMedia(string folder)
		{
			CadDocument document = mDrawController!.DocumentViewModel.Document;

			MediaManager manager = document.PageManager.MediaManager;
			//ファイルの出力

			//メディアファイルの保存
			string baseDir = manager.GetBaseFolder();
			// Only files named in some page's media set are written. Each keeps the relative path
			// it has under the base folder.
			foreach(var page in document.PageManager.Pages)
			{
				foreach (var item in manager.GetMediaSet(page.DrawingName))
				{
					string sourcePath = Path.Combine(baseDir, item);
					string destinationPath = Path.Combine(folder, item);
					FileUtility.CreateDirAndCopyFile(sourcePath, destinationPath);
				}
			}
		}

		/// <summary>
		/// <see cref="IDocumentWriter.GetSupportFileType()"/>
		/// </summary>
		/// <returns><see cref="IDocumentWriter.GetSupportFileType()"/></returns>
		public SupportFileType GetSupportFileType()
		{
			return new SupportFileType("PreCad file", new string[1] { "pcad" });
		}

		/// <summary>
		/// <see cref="IDocumentWriter.Initialize(DrawController)"/>
		/// </summary>
		/// <param name="dc"><see cref="IDocumentWriter.Initialize(DrawController)"/></param>
		public void Initialize(DrawController dc)
		{
			mDrawController = dc;
		}

		/// <summary>
		/// 変換前の処理（特にないので記述のみ。正常終了）。
		/// </summary>
		/// <param name="path">保存先ファイルのパス</param>
		/// <returns>正常終了フラグ</returns>
		public bool PreProcess(string path)
		{
			return true;
		}

		/// <summary>
		/// 変換後の処理（特にないので記述のみ）。
		/// </summary>
		/// <param name="path">保存先ファイルのパス</param>
		/// <param name="isCompleted">正常終了フラグ</param>
		public void PostProcess(string path, bool isCompleted)
		{
		}
	}
}
