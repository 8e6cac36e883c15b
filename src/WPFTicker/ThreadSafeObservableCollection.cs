using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace WPFTicker
{
    /// <summary>
    /// Description of ThreadSafeObservableCollection.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Dispatcher of the constructing thread. Every mutation runs there, so the collection
        /// should be constructed on the UI thread.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Lets ToSyncArray read from other threads while writes on the dispatcher thread are
        /// excluded.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock;
        private bool _suppressNotification = false;

        public ThreadSafeObservableCollection()
            : base()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            // Recursion lets a change handler, which runs inside the write lock, call ToSyncArray.
            _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }

        /// <summary>
        /// Adds all items with one Reset notification instead of one per item; empty input raises
        /// nothing. The sequence is enumerated twice, once by Any and once by the loop.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (items.Any())
            {
                try
                {
                    this._suppressNotification = true;
                    foreach (var item in items)
                    {
                        this.Add(item);
                    }
                }
                finally
                {
                    // The flag is cleared before raising, or the Reset would be dropped as well.
                    // The Reset is raised even when an Add throws.
                    this._suppressNotification = false;
                    _dispatcher.InvokeIfRequired(() => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)), DispatcherPriority.DataBind);
                }

            }

        }

        /// <summary>
        /// Clears the items in this <see cref="ThreadSafeObservableCollection{T}"/>
        /// </summary>
        protected override void ClearItems()
        {
            _dispatcher.InvokeIfRequired(() =>
            {
                _lock.EnterWriteLock();
                try
                {
                    base.ClearItems();
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            },
              DispatcherPriority.DataBind);
        }

        /// <summary>
        /// This method inserts an item into this <see cref="ThreadSafeObservableCollection{T}"/>
        /// </summary>
        /// <param name="index">
        /// The index in which to insert the item.
        /// </param>
        /// <param name="item">
        /// The item to insert
        /// </param>
        protected override void InsertItem(int index, T item)
        {
            _dispatcher.InvokeIfRequired(() =>
            {
                //  check if index is large than count, if so return
                if (index > Count)
                {
                    return;
                }

                _lock.EnterWriteLock();
                try
                {
                    base.InsertItem(index, item);
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            },
            DispatcherPriority.DataBind);
        }

        /// <summary>
        /// This method will move an item from the old index to the new index
        /// </summary>
        /// <param name="oldIndex">
        /// The old index of the item.
        /// </param>
        /// <param name="newIndex">
        /// The new index of the item.
        /// </param>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            //----- Dispatcher Invocation -----
            _dispatcher.InvokeIfRequired(() =>
            {
                //----- Read Index Lock -----
                _lock.EnterReadLock();
                // ReaderWriterLockSlim throws if the write lock is requested while the read lock is
                // held, so the read lock is released first.
                var count = Count;
                _lock.ExitReadLock();

                //------ Only perform move if indexes are within range -------
                if (oldIndex >= count || newIndex >= count || oldIndex == newIndex)
                {
                    return;
                }

                _lock.EnterWriteLock();
                try
                {
                    base.MoveItem(oldIndex, newIndex);
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            },
             DispatcherPriority.DataBind);
        }

        /// <summary>
        /// This method removes an item from this <see cref="ThreadSafeObservableCollection{T}"/> at the index specified 
        /// by the method parameter.
        /// </summary>
        /// <param name="index">
        /// The index in which to remove the item.
        /// </param>
        protected override void RemoveItem(int index)
        {
            _dispatcher.InvokeIfRequired(() =>
            {
                // An index at or past Count is ignored without error.
                if (index >= Count)
                {
                    return;
                }

                _lock.EnterWriteLock();
                try
                {
                    base.RemoveItem(index);
                }
                finally
                {
                    _lock.ExitWriteLock();
                }

            },
             DispatcherPriority.DataBind);
        }

        /// <summary>
        /// This method set the item as the new object specified in the second method parameter at the index 
        /// passed in the first method parameter
        /// </summary>
        /// <param name="index">
        /// The index specifying the index in which the item should be set.
        /// </param>
        /// <param name="item">
        /// The item to set it as.
        /// </param>
        protected override void SetItem(int index, T item)
        {
            // There is no range check here, so a bad index throws from the base class.
            _dispatcher.InvokeIfRequired(() =>
            {
                _lock.EnterWriteLock();
                try
                {
                    base.SetItem(index, item);
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            },
             DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Every change notification passes through here, including those from the base
        /// ObservableCollection methods.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // if notification is not suppressed.
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Creates a new array containg the elements in this collection and returns it.
        /// Does so in a thread safe way.
        /// </summary>
        /// <returns>Array<T></returns>
        public T[] ToSyncArray()
        {
            _lock.EnterReadLock();
            try
            {
                var arr = new T[Count];
                this.CopyTo(arr, 0);
                return arr;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

    }
}
