using System.Collections.Concurrent;

namespace Utilities.ExtendedClasses
{
    /// <summary>
    /// A ConcurrentQueue that raises ItemEnqueued on the enqueuing thread after each item is added.
    /// </summary>
    public class NotifyingConcurrentQueue<T> : ConcurrentQueue<T>
    {
        public delegate void ItemEnqueuedEventHandler(object sender);

        public event ItemEnqueuedEventHandler ItemEnqueued;

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            ItemEnqueued?.Invoke(this);
        }
    }
}
