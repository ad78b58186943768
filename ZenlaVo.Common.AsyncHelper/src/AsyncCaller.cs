using ZenlaVo.Common.Types.Interfaces;
using System;

namespace ZenlaVo.Common.AsyncHelper {
    /// <summary>
    /// Ruft eine Methode mit einem parameters asynchron auf.
    /// Mit dem ruckgabewert, Callback-falls es notig ist.
    /// </summary>
    /// <typeparam name="TIn">Typ des Parameters der Methode</typeparam>
    public class AsyncCaller<TIn> : IAsyncCaller<TIn> {
        /// <summary>
        /// Starts with an empty delegate so the event can be raised without a null check, even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler AsyncMethodFinished = delegate { };

        public void Call(MethodCall<TIn> methodCall, TIn arg) {
            BeginInvoke(methodCall, arg);
        }

        protected virtual void BeginInvoke(MethodCall<TIn> methodCall, TIn arg) {
            // EndInvoke runs in the completion callback on a pool thread, so exceptions from the
            // method surface there, not in Call.
            methodCall.BeginInvoke(arg, (result) => Invoke(methodCall, result), null);
        }
        protected virtual void Invoke(MethodCall<TIn> methodCall, IAsyncResult result) {
            try {
                methodCall.EndInvoke(result);
            } catch (Exception) {
                // An exception here cannot reach the caller of Call from the pool thread.
            }
            // Raised after EndInvoke returns, whether or not the method threw.
            OnFinished(this);
        }
        protected virtual void OnFinished(AsyncCaller<TIn> caller) {
            AsyncMethodFinished(caller, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The Call overloads of these two subclasses bypass BeginInvoke and Invoke and call OnFinished
    /// directly.
    /// </summary>
    public class AsyncCaller<TOut, TIn> : AsyncCaller<TIn>, IAsyncCaller<TOut, TIn> {
        public TOut Result { get; set; }
        public void Call(MethodCall<TOut, TIn> methodCall, TIn arg) {
            methodCall.BeginInvoke(arg, (result) => {
                // Result holds only the most recent completion; overlapping calls overwrite each
                // other. A method that threw leaves the default value.
                try {
                    Result = methodCall.EndInvoke(result);
                } catch (Exception) {
                    Result = default(TOut);
                }
                OnFinished(this);
            }, null);
        }
    }

    public class AsyncCaller<TOut, TIn, TIn2> : AsyncCaller<TOut, TIn>, IAsyncCaller<TOut, TIn, TIn2> {
        public void Call(MethodCall<TOut, TIn, TIn2> methodCall, TIn arg, TIn2 arg2) {
            methodCall.BeginInvoke(arg, arg2,
            (result) => {
                try {
                    Result = methodCall.EndInvoke(result);
                } catch (Exception) {
                    Result = default(TOut);
                }
                OnFinished(this);
            }, null);
        }
    }
}
