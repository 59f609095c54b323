/*
 * An ObservableCollection whose change notifications are raised on the thread of the dispatcher
 * captured at construction. This lets bound WPF views be updated when worker threads modify the
 * collection.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Threading;

namespace PreCad.Utility
{
    class DispatchObservableCollection<T> : ObservableCollection<T>
    {
        public Dispatcher? EventDispatcher { get; set; }

        public DispatchObservableCollection()
            : base()
        {
            InitializeEventDispatcher();
        }

        public DispatchObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
            InitializeEventDispatcher();
        }

        public DispatchObservableCollection(List<T> list)
            : base(list)
        {
            InitializeEventDispatcher();
        }

        private void InitializeEventDispatcher()
        {
            // Takes the dispatcher of the constructing thread, so notifications go to whichever
            // thread created the collection.
            EventDispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsUiThreadAccess())
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                // DispatcherのスレッドからOnCollectionChangedを呼ぶ
                EventDispatcher?.Invoke(() =>
                {
                    // Invoke is synchronous, so the modifying thread blocks until the handlers
                    // finish on the dispatcher thread. If EventDispatcher has been set to null, no
                    // notification is raised at all.
                    base.OnCollectionChanged(e);
                });
            }
        }
        /// <summary>
        /// EventDispatcherが存在しないか、UIスレッドでなければfalse
        /// </summary>
        /// <returns></returns>
        private bool IsUiThreadAccess()
        {
            return (EventDispatcher?.Thread == Thread.CurrentThread);
        }
    }
}
