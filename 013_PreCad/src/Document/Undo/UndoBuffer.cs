using PreCad.Utility;
using PreCad.ViewModel;
using System.Windows;

namespace PreCad.Document.Undo
{
	/// <summary>
	/// アンドゥリドゥ用バッファ。
	/// 単純なサイズ付きスタック
	/// </summary>
	class UndoBuffer
	{
		/// <summary>
		/// Capacity is fixed at construction; how overflow is handled is left to SizedStack.
		/// </summary>
		private readonly SizedStack<UndoPack> mUndoStack;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="size">バッファのサイズ</param>
		public UndoBuffer(int size)
		{
			mUndoStack = new(size);
		}

		/// <summary>
		/// バッファに積む。
		/// </summary>
		/// <param name="pack"></param>
		public void Push(UndoPack pack)
		{
			mUndoStack.Push(pack);
		}

		/// <summary>
		/// バッファから取り出す。
		/// </summary>
		/// <returns></returns>
		public UndoPack Pop()
		{
			// Callers check IsEmpty first; UndoManager does this through IsUndoable/IsRedoable.
			return mUndoStack.Pop();
		}

		/// <summary>
		/// バッファが空かどうか。
		/// </summary>
		/// <returns>バッファが空かどうか</returns>
		public bool IsEmpty()
		{
			return mUndoStack.Count == 0;
		}

		/// <summary>
		/// バッファをクリアする。
		/// </summary>
		public void Clear()
		{
			mUndoStack.Clear();
		}
	}
}
