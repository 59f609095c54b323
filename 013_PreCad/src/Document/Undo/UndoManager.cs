using PreCad.ViewModel;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// アンドゥリドゥの調停を行う処理
	/// </summary>
	class UndoManager
	{
		/// <summary>
		/// Pushes to this buffer happen only in Update and Redo; pushes to the redo buffer happen
		/// only in Undo.
		/// </summary>
		private readonly UndoBuffer mUndoBuffer;
		private readonly UndoBuffer mRedoBuffer;

		/// <summary>
		/// Null outside an Edit/Update bracket, so AddUndoNode calls made then are dropped.
		/// </summary>
		private UndoPack? mUndoPack = null;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="size">バッファのサイズ</param>
		public UndoManager(int size)
		{
			mUndoBuffer = new UndoBuffer(size);
			mRedoBuffer = new UndoBuffer(size);
		}

		/// <summary>
		/// バッファをクリアする。
		/// </summary>
		public void Clear()
		{
			mUndoBuffer.Clear();
			mRedoBuffer.Clear();
			mUndoPack = null;
		}

		/// <summary>
		/// 編集を開始する。
		/// </summary>
		public void Edit()
		{
			// Starting a new edit discards any pack still open from an earlier Edit that never
			// reached Update.
			mUndoPack = new();
		}

		/// <summary>
		/// アンドゥノードを追加する。
		/// </summary>
		/// <param name="node">ノード</param>
		public void AddUndoNode(IUndoNode node)
		{
			if(mUndoPack != null)
			{
				mUndoPack.Add(node);
			}
		}


		/// <summary>
		/// 編集を終了する。
		/// </summary>
		public void Update(CadPage targetPage, Sheet targetSheet)
		{
			// An edit that added no nodes leaves no entry, so undo never stops on an empty step.
			if(mUndoPack != null && !mUndoPack.IsEmpty())
			{
				mUndoPack.SetTarget(targetPage, targetSheet);
				mUndoBuffer.Push(mUndoPack);
			}
			mUndoPack = null;
			// Any completed edit clears redo, even an empty one, because a new edit makes the redo
			// history stale.
			mRedoBuffer.Clear();
		}

		/// <summary>
		/// アンドゥできるかどうかを取得する。
		/// </summary>
		/// <returns>アンドゥできるかどうか</returns>
		public bool IsUndoable()
		{
			return !mUndoBuffer.IsEmpty();
		}

		/// <summary>
		/// リドゥできるかどうかを取得する。
		/// </summary>
		/// <returns>リドゥできるかどうか</returns>
		public bool IsRedoable()
		{
			return !mRedoBuffer.IsEmpty();
		}

		/// <summary>
		/// アンドゥ。
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		public void Undo(DrawController dc)
		{
			if(IsUndoable())
			{
				// DoUndo returns the inverse pack, which becomes the redo entry.
				var pack = mUndoBuffer.Pop().DoUndo(dc);
				mRedoBuffer.Push(pack);
			}
		}

		/// <summary>
		/// リドゥ。
		/// </summary>
		/// <param name="dc">描画コントローラ</param>
		public void Redo(DrawController dc)
		{
			if(IsRedoable())
			{
				// Redo reuses DoUndo, since each node's Back returns its own inverse; replaying
				// the inverse pack re-applies the edit.
				var pack = mRedoBuffer.Pop().DoUndo(dc);
				mUndoBuffer.Push(pack);
			}
		}
	}
}
