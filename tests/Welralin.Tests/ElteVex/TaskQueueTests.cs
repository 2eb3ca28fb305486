using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElteVex;
using Xunit;

namespace Welralin.Tests.ElteVex
{
    /// <summary>
    /// Actions enqueued one after another: they keep their order and none runs under the queue's
    /// lock, so an action may wait for another thread's Enqueue.
    /// </summary>
    public class TaskQueueTests
    {
        [Fact]
        public void AnActionWaitingForAnotherEnqueueDoesNotBlockIt()
        {
            var queue = new TaskQueue();
            var order = new List<int>();
            queue.Enqueue(() => order.Add(1)).Wait();

            bool otherReturned = false;
            Task second = queue.Enqueue(() =>
            {
                order.Add(2);
                Task other = Task.Run(() => { queue.Enqueue(() => order.Add(3)); });
                otherReturned = other.Wait(TimeSpan.FromSeconds(5));
            });

            Assert.True(second.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(otherReturned);
            queue.Enqueue(() => { }).Wait(TimeSpan.FromSeconds(5));
            Assert.Equal(new[] { 1, 2, 3 }, order);
        }
    }
}
