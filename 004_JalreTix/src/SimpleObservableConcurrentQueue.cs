/*
 * Wraps a ConcurrentQueue and raises Enqueued after each item is added, so subscribers can react
 * to new items. The event fires on the enqueuing thread, after the item is already in the queue.
 */
using System;
using System.Collections.Concurrent;

namespace JalreTix
{
    internal class SimpleObservableConcurrentQueue<T>
    {
        public event EventHandler Enqueued;

        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();

        protected virtual void OnEnqueued()
        {
            Enqueued?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Enqueue(T item)
        {
            _queue.Enqueue(item);
            OnEnqueued();
        }

        public virtual bool TryDequeue(out T item)
        {
            if (_queue.TryDequeue(out item))
            {
                return true;
            }
            item = default;
            return false;
        }
    }
}
