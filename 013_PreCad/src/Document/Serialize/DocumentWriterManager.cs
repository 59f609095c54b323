using System.Collections.Generic;
using System.IO;

namespace PreCad.Document.Serialize
{
	/// <summary>
	/// プレキャド図面ファイル出力マネージャ。
	/// ファイルの拡張子からファイルライターオブジェクトを紐づける処理
	/// </summary>
	internal class DocumentWriterManager
	{
		/// <summary>
		/// シングルトンのインスタンス
		/// </summary>
		static DocumentWriterManager? mManager;

		/// <summary>
		/// ネイティブライター
		/// </summary>
		readonly PreCadArchiveWriter mNativeWriter = new();

		/// <summary>
		/// ファイルライターのリスト
		/// </summary>
		readonly List<IDocumentWriter> mList = new();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private DocumentWriterManager()
		{
			// The native writer is always first, so for the shared extension GetWriter returns it
			// before any writer added later.
			mList.Add(mNativeWriter);
		}

		/// <summary>
		/// ファイルライタクラスの追加。
		/// </summary>
		/// <param name="writer">ファイルライタークラス</param>
		public void AddWriter(IDocumentWriter writer)
		{
			mList.Add(writer);
		}

		/// <summary>
		/// ファイルライターのリスト。
		/// </summary>
		public IEnumerable<IDocumentWriter> Writers => mList;

		/// <summary>
		/// ファイルパスからファイルライターを特定して取得。
		/// 特定できない場合はnullを返す。
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>該当するファイルライター/null</returns>
		public IDocumentWriter? GetWriter(string path)
		{
			var ext = Path.GetExtension(path);
			foreach (var writer in Writers)
			{
				var type = writer.GetSupportFileType();
				foreach (var targetExt in type.Extensions)
				{
					// Extensions are stored without the dot and compared ignoring case, so
					// "a.PCAD" matches "pcad".
					if (ext.Equals("." + targetExt, System.StringComparison.OrdinalIgnoreCase))
					{
						return writer;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// パスがネイティブファイルかどうかを取得。
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>ネイティブファイルかどうか</returns>
		public bool IsNatieFile(string path)
		{
			// Reference equality with the instance registered here; another writer that claims the
			// extension does not count.
			return GetWriter(path) == mNativeWriter;
		}

		/// <summary>
		/// ファイルライターのリストからファイルダイアログ用のフィルタ文字列に変換。
		/// </summary>
		/// <returns>ファイルダイアログフィルタ用文字列</returns>
		public string GetFilterString()
		{
			string buf = "";
			foreach (var item in mList)
			{
				string[] exts = item.GetSupportFileType().Extensions;
				// Each writer needs at least one extension, or exts[0] throws. For extensions
				// {"a","b"} the entry is "Name|*.a;*.b|".
				var filterString = "*." + exts[0];
				for (int i = 1; i < exts.Length; i++)
				{
					filterString += ";*." + exts[i];
				}
				buf += item.GetSupportFileType().Name + "|" + filterString + "|";
			}
			// The catch-all entry is appended last, which also closes the pipe-separated pairs.
			buf += "All files (*.*)|*.*";
			return buf;
		}

		/// <summary>
		/// ドキュメントライター間のマネージャを取得。
		/// ドキュメントライターマネージャはシングルトンに限定。
		/// </summary>
		/// <returns>ドキュメントライタマネージャ</returns>
		public static DocumentWriterManager GetInstance()
		{
			// Not thread-safe; two first calls at the same time could each create an instance.
			if (mManager == null)
			{
				mManager = new DocumentWriterManager();
			}
			return mManager;
		}
	}
}
