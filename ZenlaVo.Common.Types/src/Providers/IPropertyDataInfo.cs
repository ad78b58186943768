/*
 * Pairs a property name with its runtime Type.
 */
using System;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IPropertyDataInfo
    {
        string Name { get; }
        Type Type { get; }
    }
}
