/*
 * Tests the asynchronous callers. A single call raises `AsyncMethodFinished` with the caller as
 * sender, and its result is readable afterwards. A call whose method throws still raises the
 * event. A bounded caller given five calls runs no more than two at once and raises
 * `AsyncCallerFinished` once all are done. Each test waits on an event for at most 5 seconds.
 */
using System;
using System.Threading;
using Xunit;
using ZenlaVo.Common.AsyncHelper;
using ZenlaVo.Common.Types.Interfaces;

namespace Tests.AsyncHelper
{
    public class AsyncCallerTests
    {
        [Fact]
        public void CallFinishesWithItsResult()
        {
            IAsyncCaller<int, string> caller = new AsyncCaller<int, string>();
            var finished = new ManualResetEvent(false);
            object sender = null;
            // The sender is stored before the event is set, so it is already recorded when the
            // wait returns.
            caller.AsyncMethodFinished += (s, e) => { sender = s; finished.Set(); };
            caller.Call(text => text.Length, "cuatro");
            Assert.True(finished.WaitOne(5000));
            Assert.Same(caller, sender);
            // "cuatro".Length is 6.
            Assert.Equal(6, caller.Result);
        }

        [Fact]
        public void CallOfAMethodThatThrowsStillFinishes()
        {
            IAsyncCaller<int> caller = new AsyncCaller<int>();
            var finished = new ManualResetEvent(false);
            caller.AsyncMethodFinished += (s, e) => finished.Set();
            // Without the event being raised after the exception, the wait below would time out.
            caller.Call(n => { throw new InvalidOperationException("falla " + n); }, 1);
            Assert.True(finished.WaitOne(5000));
        }

        [Fact]
        public void BoundedCallerRunsAtMostBoundAndSignalsWhenAllDone()
        {
            var caller = new BoundedAsyncCaller<int>(2);
            var allDone = new ManualResetEvent(false);
            int running = 0, maxRunning = 0, done = 0;
            caller.AsyncCallerFinished += (s, e) => allDone.Set();
            // Counts how many calls run at once: the count rises on entry and falls after a 50 ms
            // sleep, so overlapping calls would push the peak above one.
            MethodCall<int> work = n =>
            {
                int now = Interlocked.Increment(ref running);
                // The peak is updated under a lock because the read, compare and write of Math.Max
                // are not atomic.
                lock (caller) maxRunning = Math.Max(maxRunning, now);
                Thread.Sleep(50);
                Interlocked.Decrement(ref running);
                Interlocked.Increment(ref done);
            };
            for (int i = 0; i < 5; i++)
                caller.Call(work, i);
            Assert.True(allDone.WaitOne(5000));
            Assert.Equal(5, done);
            Assert.Equal(0, caller.Pending);
            // With a bound of 2 the peak may be 1 or 2, never 3 or more.
            Assert.InRange(maxRunning, 1, 2);
        }
    }
}
