/*
 * Loads a .pcad zip archive into the document held by the DrawController given to Initialize,
 * which must run before Read. Read extracts the archive into a temporary folder and parses its
 * index file. It copies any media folder into the document's media folder, then imports each page
 * listed in the index. Last it applies the index settings and the selected page. A file with the
 * same major version and a newer minor version is loaded in full and then reported by throwing
 * WarningException.
 */
using PreCad.Utility;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace PreCad.Document.Serialize
{
	/// <summary>
	/// アーカイブファイルの読み書きの基底クラス。
	/// </summary>
	class PreCadArchive
	{
	}

	/// <summary>
	/// アーカイブファイル（zip形式）の読み込み。
	///   index : インデックス情報
	///   media : メディアを配置するフォルダ
	///   各ページの図面ファイル
	/// </summary>
	internal class PreCadArchiveReader : PreCadArchive, IDocumentReader
	{
		/// <summary>
		/// 設定データの永続化処理
		/// </summary>
		private class Settings
		{
			/// <summary>
			/// 選択されているページの位置
			/// </summary>
			public int SelectedPageIndex;

			/// <summary>
			/// 用紙サイズの情報
			/// </summary>
			public PaperSize PaperSize;

			/// <summary>
			/// グリッドの情報
			/// </summary>
			public PreCad.Snap.Grid Grid;
		}

		/// <summary>
		/// 描画コントローラ
		/// </summary>
		private DrawController? mDrawController;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public PreCadArchiveReader() : base()
		{

		}

		/// <summary>
		/// <see cref="IDocumentReader.GetSupportFileType"/>
		/// </summary>
		/// <returns><see cref="IDocumentReader.GetSupportFileType"/></returns>
		public SupportFileType GetSupportFileType()
		{
			return new SupportFileType("PreCad file", new string[1] { "pcad" });
		}

		/// <summary>
		/// <see cref="IDocumentReader.Initialize(DrawController)"/>
		/// </summary>
		/// <param name="dc"><see cref="IDocumentReader.Initialize(DrawController)"/></param>
		public void Initialize(DrawController dc)
		{
			mDrawController = dc;
		}

		/// <summary>
		/// <see cref="IDocumentReader.PreProcess(string)"/>
		/// </summary>
		/// <param name="path"><see cref="IDocumentReader.PreProcess(string)"/></param>
		/// <returns><see cref="IDocumentReader.PreProcess(string)"/></returns>
		public bool PreProcess(string path)
		{
			//特になし
			return true;
		}

		/// <summary>
		/// <see cref="IDocumentReader.PostProcess(string, bool)"/>
		/// </summary>
		/// <param name="path">読み込み対象ファイル</param>
		/// <param name="isCompleted"><see cref="IDocumentReader.PostProcess(string, bool)"/></param>
		public void PostProcess(string path, bool isCompleted)
		{
			//特になし
		}

		/// <summary>
		/// 読み込み処理本体。
		/// </summary>
		/// <param name="path">読み込み対象ファイル</param>
		public void Read(string path)
		{
			// Read stops here rather than failing later at the null-forgiving accesses in
			// ReadMedia and ReadContents.
			if (mDrawController == null)
			{
				throw new Exception("DrawController is null.");
			}

			using TemporaryFolder fileController = new();
			// The temporary folder is disposed when Read exits, including by exception, so every
			// extracted file must be used before then.
			var tmpFolder = fileController.FullPath;

			//解凍し、内部フォルダを一時フォルダに作成
			ZipFile.ExtractToDirectory(path, tmpFolder, true);

			//index読み込み
			PreCadIndexReader indexReader = new();
			// The index must be read first, because ReadContents takes its page list, selected
			// page index and format version from it.
			indexReader.Read(Path.Combine(tmpFolder, "index"));

			//media読み込み
			ReadMedia(tmpFolder);

			//ページ読み込み
			ReadContents(indexReader, tmpFolder);

			//バージョン確認しユーザに通知
			string[] versions = indexReader.VersionString.Split(".");
			// A missing or non-numeric part falls back to 0. For example, "2.13.1" gives major 2
			// and minor 13, and "abc" gives 0 and 0.
			int major = 0;
			int minor = 0;
			if (versions.Length > 0 && int.TryParse(versions[0], out var iMajor))
			{
				major = iMajor;
			}
			if (versions.Length > 1 && int.TryParse(versions[1], out var iMinor))
			{
				minor = iMinor;
			}

			// Only a newer minor version within the same major version warns, and any different
			// major version passes silently. The warning is thrown after all pages are imported,
			// so the caller gets a populated document together with the exception.
			if (major == PreCadFileConst.PRECAD_FILE_MAJOR_VERSION && minor > PreCadFileConst.PRECAD_FILE_MINOR_VERSION)
			{
				throw new WarningException(string.Format(
					Properties.Resources.File_Warning_Message_NewVersion,
					"2.12.0",
					indexReader.VersionString));
			}
		}

		/// <summary>
		/// メディアの読み込み。
		/// </summary>
		/// <param name="tmpFolder"></param>
		private void ReadMedia(string tmpFolder)
		{
			var document = mDrawController!.DocumentViewModel.Document;

			string mediaFolder = Path.Combine(tmpFolder, "media");
			// An archive without a media folder is accepted, and nothing is copied.
			if (Directory.Exists(mediaFolder))
			{
				FileUtility.DirectoryCopy(mediaFolder, document.PageManager.MediaManager.GetMediaFolder());
			}
		}

		/// <summary>
		/// ページ（シート/レイヤ/シェイプ）の読み込み
		/// </summary>
		/// <param name="indexReader"><see cref="PreCadIndexReader"/></param>
		/// <param name="tmpFolder">一時フォルダのパス</param>
		private void ReadContents(PreCadIndexReader indexReader, string tmpFolder)
		{
			DebugLog.Log(this, "ReadContents Start");
			CadDocument doc = mDrawController!.DocumentViewModel.Document;

			// An index that lists no pages is rejected before any import, so no page data reaches
			// the document.
			if(indexReader.Pages.Count == 0)
			{
				//なぜかページがなかった場合の処理
				//ファイル/バージョン不整合となる前に例外を送出しないと
				//データロスが生じるのでそのように設計
				throw new Exception($"Unknown error. No contents. Version {indexReader.Version}");
			}

			//読み込みと同時インポート処理を行う
			CadPage? currentPage = null;
			for (int i = 0; i < indexReader.Pages.Count; i++)
			{
				CadPage p = indexReader.Pages[i];
				// DrawingName comes from the index inside the archive, so it is resolved through
				// GetPathInFolder, which throws if the name points outside the temporary folder.
				string drawingPath = GetPathInFolder(tmpFolder, p.DrawingName);
				// A new PreCadReader is made for each page, so each page is read into its own
				// reader instance.
				PreCadReader reader = new(doc.PageManager);

				//インポート処理
				doc.ImportPage(p.Title, (page) =>
				{
					//読み込み
					reader.Read(drawingPath);

					//インポートしたデータをドキュメントにくみ入れる
					doc.PageManager.Sheets.AddRange(reader.Sheets);
					// Sheets and layers are appended to the page manager as it stands inside the
					// import callback. The read CurrentSheet and CurrentLayer replace whatever was
					// current.
					doc.PageManager.Layers.AddRange(reader.Layers);
					doc.PageManager.CurrentSheet = reader.CurrentSheet;
					doc.PageManager.CurrentLayer = reader.CurrentLayer;

					//レイヤ/シートのシリアライズで重複が出る可能性がある対応
					DebugLog.Log(this, "start normalize");
					//シートはリネーム
					DocumentHelper.NormalizeSheets(doc.PageManager, SheetsNormalizeMode.AddSuffixNumber);
					//レイヤも同じ処理
					DocumentHelper.NormalizeLayers(doc.PageManager, LayersNormalizeMode.AddSuffixNumber);
					DebugLog.Log(this, "end normalize");

					//バージョン1のファイルは設定を個別に適用する
					if (indexReader.Version == 1)
					{
						//シート
						reader.ApplySettingsForV1(doc);
					}

					//インポートしたページがカレントページだったら覚えておく
					if (i == indexReader.SelectedPageIndex)
					{
						// currentPage stays null if SelectedPageIndex matches no loop index, for
						// example 5 with three pages, and that null is then assigned as the
						// current page.
						currentPage = page;
					}

					//インポート成功フラグ
					var result = true;
					return result;
				});
			}

			//index 情報から情報を復元
			indexReader.ApplySettings(doc);

			//カレントページの設定
			doc.PageManager.CurrentPage = currentPage;
			DebugLog.Log(this, "ReadContents Done");
		}

		/// <summary>
		/// フォルダ内のファイルパスを取得する。フォルダ外を指す名前は例外とする。
		/// </summary>
		/// <param name="folder">基準フォルダ</param>
		/// <param name="name">ファイル名</param>
		/// <returns>フルパス</returns>
		private static string GetPathInFolder(string folder, string name)
		{
			// The prefix always ends in a separator, so a sibling folder whose name starts the
			// same way is rejected. With base C:\t\a, the name ..\ab\x resolves to C:\t\ab\x,
			// which does not start with C:\t\a\ and throws. The name sub\x resolves to
			// C:\t\a\sub\x and is returned.
			string baseFull = Path.GetFullPath(folder);
			string prefix = Path.EndsInDirectorySeparator(baseFull) ? baseFull : baseFull + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(baseFull, name));
			// The comparison ignores case, in line with Windows path rules.
			if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				throw new Exception($"Invalid drawing name: {name}");
			}
			return full;
		}
	}
}
