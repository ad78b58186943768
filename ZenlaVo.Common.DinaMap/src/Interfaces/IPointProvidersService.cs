/*
 * SubscribeAll and UnsubscribeAll take the same handler shapes as IPointProvider's two events, and
 * the view-point handler is optional, defaulting to null.
 */
using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IPointProvidersService
    {
        IPointProvider[] PointProviders { get; }

        void SubscribeAll(Action<IPointProvider, DoublePoint> newVectorPoint, Action<IPointProvider, int, int> newViewPoint = null);
        void UnsubscribeAll(Action<IPointProvider, DoublePoint> newVectorPoint, Action<IPointProvider, int, int> newViewPoint = null);
    }
}
