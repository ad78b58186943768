/*
 * Retrieves registered components by generic type, runtime Type or string key, and releases them.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IDependencyResolver
    {
        T Resolve<T>();
        object Resolve(System.Type type);
        T Resolve<T>(string key);
        T[] ResolveAll<T>();
        void Release(object o);
    }
}
