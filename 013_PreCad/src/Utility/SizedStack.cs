using System.Collections.Generic;

namespace PreCad.Utility
{
    /// <summary>
    /// A stack that holds at most the size given to the constructor. Pushing onto a full stack
    /// drops the oldest item, so only the most recent items are kept.
    /// </summary>
    class SizedStack<T>
    {
        private readonly LinkedList<T> mItems = new();
        private readonly int mSize;

        public SizedStack(int size)
        {
            mSize = size;
        }

        public int Count => mItems.Count;

        public void Push(T item)
        {
            mItems.AddLast(item);
            // 溢れた分は古いものから捨てる
            while (mItems.Count > mSize)
            {
                mItems.RemoveFirst();
            }
        }

        /// <summary>
        /// Removes and returns the item pushed last. Throws on an empty stack.
        /// </summary>
        public T Pop()
        {
            if (mItems.Count == 0)
            {
                throw new System.InvalidOperationException("SizedStack is empty.");
            }
            var item = mItems.Last!.Value;
            mItems.RemoveLast();
            return item;
        }

        public void Clear()
        {
            mItems.Clear();
        }
    }
}
