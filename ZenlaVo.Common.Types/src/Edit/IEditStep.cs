/*
 * A disposable edit step with an integer ID, plus Commit and Cancel.
 */
using System;

namespace ZenlaVo.Common.Types.Edit
{
    public interface IEditStep : IDisposable
    {
        int ID { get; }

        void Commit();

        void Cancel();
    }
}
