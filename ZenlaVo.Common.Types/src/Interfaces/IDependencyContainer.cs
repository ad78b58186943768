using System;

namespace ZenlaVo.Common.Types.Interfaces
{
    /// <summary>
    /// Singleton shares one instance, while Transient gives a new instance on every resolve.
    /// </summary>
    public enum Lifestyle
    {
        Singleton,
        Transient
    }

    public interface IDependencyContainer
    {
        void AddComponent(Type classType, Lifestyle lifeStyle);
        void AddComponent(Type serviceType, Type classType, Lifestyle lifeStyle);
        //Permite registrar distintos comportamientos para una misma interface
        void AddComponent(string key, Type serviceType, Type classType, Lifestyle lifeStyle);

        /// <summary>
        /// Instance registrations take no Lifestyle, because the object is supplied by the caller.
        /// </summary>
        void AddComponentInstance(Type classType, object o);
        //Permite registrar distintos comportamientos para una misma interface
        void AddComponentInstance(Type serviceType, Type classType, object o);
    }
}
