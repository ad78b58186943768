/*
 * Collects all IPointProvider registrations from the resolver on first access and caches the
 * array, then attaches or detaches the same handlers on each of them. UnsubscribeAll walks the
 * cached array, so it reaches the very providers SubscribeAll attached to.
 */
using System;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap
{
    /// <summary>
    /// Every point provider registered in the container (GPS, manual entry...), read once on first
    /// use, so the map tools can listen to all of them together.
    /// </summary>
    public class PointProvidersService : IPointProvidersService
    {
        private readonly IDependencyResolver resolver;
        private IPointProvider[] pointProviders;

        public PointProvidersService(IDependencyResolver resolver)
        {
            this.resolver = resolver;
        }

        public IPointProvider[] PointProviders
        {
            // ResolveAll runs only on the first access, while the field is still null.
            get { return pointProviders ?? (pointProviders = resolver.ResolveAll<IPointProvider>()); }
        }

        public void SubscribeAll(Action<IPointProvider, DoublePoint> newVectorPoint, Action<IPointProvider, int, int> newViewPoint = null)
        {
            foreach (IPointProvider provider in PointProviders)
            {
                provider.NewVectorPoint += newVectorPoint;
                // The view-point handler is optional; pass the same null or delegate to
                // UnsubscribeAll as to SubscribeAll so both events are detached.
                if (newViewPoint != null)
                    provider.NewViewPoint += newViewPoint;
            }
        }

        public void UnsubscribeAll(Action<IPointProvider, DoublePoint> newVectorPoint, Action<IPointProvider, int, int> newViewPoint = null)
        {
            foreach (IPointProvider provider in PointProviders)
            {
                provider.NewVectorPoint -= newVectorPoint;
                if (newViewPoint != null)
                    provider.NewViewPoint -= newViewPoint;
            }
        }
    }
}
