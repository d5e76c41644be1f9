/*
 * The thread pool runs every queued item on its workers, keeps a failing item's exception, and
 * hands back the items that no worker has taken when flushed.
 */
using System;
using System.Threading;
using Xunit;

namespace FenriNor.Tests
{
    public class CustomThreadPoolTests
    {
        [Fact]
        public void ItemsRunAndFailuresAreKeptOnTheItem()
        {
            int sum = 0;
            // Four items add 1, 2, 3 and 4 to the shared sum, so a full run gives 10. The fifth
            // item throws. The using block disposes the pool only after every assertion has run.
            using (CustomThreadPool pool = new CustomThreadPool(3))
            {
                for (int i = 1; i <= 4; i++)
                    pool.QueueWorkerItem(pool.CreateWorkerItem(p => Interlocked.Add(ref sum, (int)p), i));
                pool.QueueWorkerItem(pool.CreateWorkerItem(p => { throw new InvalidOperationException("bad"); }, null));
                // The loop waits until all five items are listed as completed. That list includes
                // the item that threw, so a failure still counts as a completion.
                while (pool.CompletedItems.Length < 5)
                    pool.WaitForItemCompletion();

                Assert.Equal(10, sum);
                // The exception from the fifth item is kept on its own WorkerItem instead of
                // escaping from WaitForItemCompletion.
                Assert.Single(pool.CompletedItems, item => item.Exception is InvalidOperationException);
            }
        }

        [Fact]
        public void FlushReturnsTheItemsNotYetTaken()
        {
            // With 0 passed to the constructor, the test expects both items to be returned by
            // Flush, so none of them was taken.
            CustomThreadPool pool = new CustomThreadPool(0);
            pool.QueueWorkerItem(pool.CreateWorkerItem(p => { }, 1));
            pool.QueueWorkerItem(pool.CreateWorkerItem(p => { }, 2));
            CustomThreadPool.WorkerItem[] pending;
            pool.Flush(out pending);
            // The pending items come back in the order they were queued, parameter 1 and then 2.
            Assert.Equal(new object[] { 1, 2 }, Array.ConvertAll(pending, item => item.Parameter));
            // The first Flush removed the items from the queue, so a second Flush returns an empty
            // array.
            pool.Flush(out pending);
            Assert.Empty(pending);
        }
    }
}
