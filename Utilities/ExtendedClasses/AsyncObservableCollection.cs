using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Utilities.ExtendedClasses
{
    /// <summary>
    /// An ObservableCollection that worker threads may change: its events are raised on the
    /// synchronization context (the UI thread) it was created on, and changes are made under a lock.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext m_SynchronizationContext = SynchronizationContext.Current;
        private readonly object m_Lock = new object();

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list) : base(list)
        {
        }

        /// <summary>
        /// Removes every item that matches and tells whether any did.
        /// </summary>
        public bool RemoveWhere(Func<T, bool> predicate)
        {
            lock (m_Lock)
            {
                List<T> matches = this.Where(predicate).ToList();
                matches.ForEach(item => Remove(item));
                return matches.Count > 0;
            }
        }

        /// <summary>
        /// Replaces the whole content with the items and raises one Reset.
        /// </summary>
        public void ReplaceAll(IEnumerable<T> items)
        {
            CheckReentrancy();
            lock (m_Lock)
            {
                Items.Clear();
                foreach (T item in items)
                {
                    Items.Add(item);
                }
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Replaces the entries from index on with the items, as far as the collection reaches, and
        /// raises one Replace whose NewItems[0] is the items as handed in and OldItems[0] the list of
        /// the entries they replaced.
        /// </summary>
        public void ReplaceRange(int index, IEnumerable<T> items)
        {
            CheckReentrancy();
            List<T> replaced = new List<T>();
            lock (m_Lock)
            {
                List<T> newItems = items.Take(Math.Max(0, Count - index)).ToList();
                for (int i = 0; i < newItems.Count; i++)
                {
                    replaced.Add(Items[index + i]);
                    Items[index + i] = newItems[i];
                }
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, (object)items, (object)replaced, index));
        }

        protected override void InsertItem(int index, T item)
        {
            lock (m_Lock)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (m_Lock)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (m_Lock)
            {
                base.SetItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            lock (m_Lock)
            {
                base.ClearItems();
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_SynchronizationContext == null || SynchronizationContext.Current == m_SynchronizationContext)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                m_SynchronizationContext.Send(state => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (m_SynchronizationContext == null || SynchronizationContext.Current == m_SynchronizationContext)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                m_SynchronizationContext.Send(state => base.OnPropertyChanged(e), null);
            }
        }
    }
}
