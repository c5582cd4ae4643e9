/*
 * A FIFO queue of call records shared between interceptors, which raises an event after each
 * enqueue and dequeue. All queue access locks on the inner queue, but the event handlers run
 * outside the lock, so they can call back into the trace. Items exposes a copy for JSON
 * serialization and replaces the whole content when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Cybevel.Core.Proxy
{
    public class CallTrace<T>
    {
        public CallTrace()
        {
            queue = new Queue<T>();
        }

        /// <summary>
        ///    This property is provided for JSON serialization purposes.
        ///    Do not use this property directly; instead use the queue
        ///    methods like Enqueue and Dequeue.
        /// </summary>
        public List<T> Items
        {
            get
            {
                lock (queue)
                {
                    // Returns a snapshot copy, so changes to the returned list do not reach the
                    // queue.
                    return queue.ToList();
                }
            }
            set
            {
                lock (queue)
                {
                    queue.Clear();
                    // A null list leaves the trace empty.
                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            queue.Enqueue(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignored so that only Items carries the content in JSON.
        /// </summary>
        [JsonIgnore]
        public int Count
        {
            get
            {
                lock (queue)
                {
                    return queue.Count;
                }
            }
        }

        public event EventHandler<T> CallEnqueued;
        public event EventHandler<T> CallDequeued;

        public void Enqueue(T item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }

            CallEnqueued?.Invoke(this, item);
        }

        public T Dequeue()
        {
            T item;
            lock (queue)
            {
                // Throws InvalidOperationException when the queue is empty, as Queue<T> does.
                item = queue.Dequeue();
            }

            CallDequeued?.Invoke(this, item);

            return item;
        }

        public T Peek()
        {
            lock (queue)
            {
                // Leaves the item in place, and also throws when the queue is empty.
                return queue.Peek();
            }
        }

        public void ClearEventHandlers()
        {
            // Removes every subscriber from both events.
            CallEnqueued = null;
            CallDequeued = null;
        }

        private readonly Queue<T> queue;
    }
}
