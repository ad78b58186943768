/*
 * Caps how many asynchronous calls run at once with a semaphore of Bound slots, by default the
 * processor count. Call blocks until a slot is free; on completion the pending count drops, the
 * finish events fire, and then the slot is released.
 */
using System;
using System.Threading;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.AsyncHelper
{
    public class BoundedAsyncCaller<TIn> : AsyncCaller<TIn>, IBoundedAsyncCaller<TIn> {
        private int pending;

        public event EventHandler AsyncCallerFinished = delegate {};

        public BoundedAsyncCaller() : this(Environment.ProcessorCount) {

        }
        
        public BoundedAsyncCaller(int bound) {
            pending = 0;
            Bound = bound;
            Semaphore = new Semaphore(Bound, Bound);
        }

        public int Pending { get { return pending; } private set { pending = value; } }
        protected Semaphore Semaphore { get; private set; }
        public int Bound { get; private set; }

        protected override void BeginInvoke(MethodCall<TIn> methodCall, TIn arg) {
            // Counted before waiting, so Pending includes callers still blocked on the semaphore.
            Interlocked.Increment(ref pending);
            Semaphore.WaitOne();
            base.BeginInvoke(methodCall, arg);
        }

        protected override void Invoke(MethodCall<TIn> methodCall, IAsyncResult result) {
            try {
                base.Invoke(methodCall, result);
            }
            finally {
                // In finally so the slot is returned even if an event handler throws.
                Semaphore.Release();
            }
        }

        protected override void OnFinished(AsyncCaller<TIn> caller) {
            int remaining = Interlocked.Decrement(ref pending);
            base.OnFinished(caller);
            // Zero means nothing is running or waiting, so three overlapping calls raise this
            // once.
            if (0 == remaining) {
                    AsyncCallerFinished(caller, EventArgs.Empty);
            }
        }
    }
}
