/*
 * Disposable pool that lends objects through BorrowObject and takes them back through
 * ReleaseObject.
 */
using System;

namespace ZenlaVo.Common.Types.Interfaces.Pools
{
    public interface IObjectPool : IDisposable
    {
        int Length { get; }

        object BorrowObject();
        void ReleaseObject(object obj);

        void Clear();
    }
}
