/*
 * Runs queued callbacks on a fixed set of background threads, all started in the constructor.
 * Producers enqueue items under a lock on the queue and set a wake event; each worker waits on it,
 * takes one item and re-sets the event so another worker checks what is left. Finished items, with
 * any exception caught, go to a completed queue that callers can copy or wait on. Dispose queues
 * one exit item per thread and then joins them all.
 */
using System;
using System.Collections.Generic;

using System.Threading;

namespace FenriNor
{
    // Represents a threadpool that executes work items.
    public class CustomThreadPool : IDisposable
    {
        #region Protected members

        #region Protected members - Work Items

        // Threads that this pool comprises of.
        protected Thread[] m_threads;

        // The maximum threads this pool comprises of. This member cannot be changed.
        private readonly int m_maxThreads;

        // A list of work items queued for processing.
        protected Queue<WorkerItem> m_workerItems = new Queue<WorkerItem>();
        
        // An event that is set when new work items are queued.
        protected AutoResetEvent m_wakeEvent = new AutoResetEvent(false);
        #endregion

        #region Protected members - Completed Items

        // A list of completed work items.
        protected Queue<WorkerItem> m_completedItems = new Queue<WorkerItem>();

        // An event that is set when new work items are added to the completed items.
        protected AutoResetEvent m_completedEvent = new AutoResetEvent(false);
        #endregion
        #endregion

        #region Constructors

        // Creates a new instance of the CustomThreadPool class.
        public CustomThreadPool(int maxThreads)
        {
            this.m_maxThreads = maxThreads;
            // With maxThreads of zero no worker exists, so queued items are never run.
            this.m_threads = new Thread[m_maxThreads];
            for (int i = 0; i < m_maxThreads; i++)
            {
                Thread thread = new Thread(new ThreadStart(this.ExecuteWorkerItems));
                // Background threads do not keep the process alive if Dispose is never called.
                thread.IsBackground = true;
                this.m_threads[i] = thread;
                thread.Start();
            }
        }
        #endregion

        #region Properties

        public int MaxThreads
        {
            get
            {
                return m_maxThreads;
            }
        }

        public WorkerItem[] CompletedItems
        {
            get
            {
                // The copy is taken under the lock; items stay in the completed queue, so later
                // reads include them again.
                WorkerItem[] items;
                lock (m_completedItems)
                {
                    items = new WorkerItem[m_completedItems.Count];
                    this.m_completedItems.CopyTo(items, 0);
                }
                return items;
            }
        }
        #endregion

        #region Public methods

        public void WaitForItemCompletion()
        {
            // The event is auto-reset and holds only one signal, so several completions before
            // this call release a single wait.
            m_completedEvent.WaitOne();
        }

        public void Flush(out WorkerItem[] pendingItems)
        {
            // Removes only items no worker has taken yet; items already running finish and still
            // reach the completed queue.
            lock (m_workerItems)
            {
                pendingItems = new WorkerItem[m_workerItems.Count];
                this.m_workerItems.CopyTo(pendingItems, 0);
                this.m_workerItems.Clear();
            }
        }

        public WorkerItem CreateWorkerItem(WaitCallback callback, object parameter)
        {
            return new WorkerItem(callback, parameter);
        }

        public void QueueWorkerItem(WorkerItem item)
        {
            lock (m_workerItems)
            {
                m_workerItems.Enqueue(item);
                // One signal wakes one waiting worker, which passes it on if more items remain.
                m_wakeEvent.Set();
            }
        }
        #endregion

        #region Protected methods

        // Thread callback. This method is the body of each worker item thread.
        protected void ExecuteWorkerItems()
        {
            WorkerItem item = null;
            while (true)
            {
                // Blocks until an item is queued or another worker passes the signal on.
                m_wakeEvent.WaitOne();
                lock (m_workerItems)
                {
                    item = null;
                    if (this.m_workerItems.Count > 0)
                    {
                        item = this.m_workerItems.Dequeue();
                        // Chains the wake-up: an auto-reset event releases one thread, so the
                        // taker re-signals. With three items and one Set, each of three workers
                        // takes an item and signals the next; the last signal finds an empty queue
                        // and nothing is taken.
                        m_wakeEvent.Set();
                    }
                }
                if (item != null)
                {
                    try
                    {
                        if (item is ExitWorkerItem)
                        {
                            // The break still runs the finally block, so each exit item also lands
                            // in the completed queue.
                            break;
                        }
                        item.Callback(item.Parameter);
                    }
                    catch (ThreadAbortException)
                    {
                        // Rethrown so an aborted thread ends rather than having the abort stored
                        // as the item's failure; finally still records the item.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Failures are kept on the item instead of ending the thread, so one
                        // failing callback does not stop its worker.
                        item.Exception = ex;
                    }
                    finally
                    {
                        lock (m_completedItems)
                        {
                            m_completedItems.Enqueue(item);
                            m_completedEvent.Set();
                        }
                    }
                }
            }
        }
        #endregion

        #region Nested classes

        public class WorkerItem
        {
            private readonly WaitCallback m_callback;
            
            internal WorkerItem(WaitCallback callback, object parameter)
            {
                m_callback = callback;
                this.Parameter = parameter;
            }

            protected WorkerItem() 
            { }

            public WaitCallback Callback
            {
                get { return m_callback; }
            }

            public object Parameter
            {
                get;
                set;
            }

            public Exception Exception
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Marker item with no callback; a worker that takes one leaves its loop.
        /// </summary>
        private class ExitWorkerItem : WorkerItem
        { }
        #endregion

        #region IDisposable members

        public void Dispose()
        {
            lock (m_workerItems)
            {
                // One exit item per thread, queued behind any pending work, so workers finish
                // earlier items before stopping.
                for (int i = 0; i < this.m_maxThreads; i++)
                {
                    this.m_workerItems.Enqueue(new ExitWorkerItem());
                    m_wakeEvent.Set();
                }
            }
            for (int i = 0; i < m_maxThreads; i++)
            {
                // Blocks until every worker has reached its exit item.
                m_threads[i].Join();
            }
        }
        #endregion
    }
}
