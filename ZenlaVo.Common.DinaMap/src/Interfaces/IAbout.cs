/*
 * About contract with Show, a settable AdditionalInfo string, and Dispose through IDisposable.
 */
using System;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IAbout:IDisposable
    {
        void Show();
        String AdditionalInfo { get; set; }
    }
}
