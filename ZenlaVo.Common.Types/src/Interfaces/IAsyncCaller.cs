/*
 * Defines delegate shapes for one- and two-argument calls, and a chain of async caller interfaces
 * that build on each other. The base interface runs a void call and signals AsyncMethodFinished.
 * The next adds a typed Result and a returning call, and the third adds a two-argument call. The
 * bounded variant adds a Bound and a second finish event.
 */
using System;

namespace ZenlaVo.Common.Types.Interfaces
{
    public delegate TOut MethodCall<TOut, in TIn>(TIn input);

    public delegate TOut MethodCall<TOut, in TIn, in TIn2>(TIn input, TIn2 input2);

    public delegate void MethodCall<in TIn>(TIn input);

    public interface IAsyncCaller<TIn>
    {
        event EventHandler AsyncMethodFinished;

        void Call(MethodCall<TIn> methodCall, TIn arg);
    }

    public interface IAsyncCaller<TOut, TIn> : IAsyncCaller<TIn>
    {
        TOut Result { get; set; }

        void Call(MethodCall<TOut, TIn> methodCall, TIn arg);
    }

    public interface IAsyncCaller<TOut, TIn, TIn2> : IAsyncCaller<TOut, TIn>
    {
        void Call(MethodCall<TOut, TIn, TIn2> methodCall, TIn arg, TIn2 arg2);
    }

    //Solo permite un nº máximo de llamadas asíncronas simultáneas
    public interface IBoundedAsyncCaller<TIn> : IAsyncCaller<TIn>
    {
        int Bound { get; }

        event EventHandler AsyncCallerFinished;
    }
}
