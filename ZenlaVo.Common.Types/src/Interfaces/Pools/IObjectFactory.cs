/*
 * Creates and disposes untyped objects, the pair of operations an object pool needs.
 */
namespace ZenlaVo.Common.Types.Interfaces.Pools
{
    public interface IObjectFactory
    {
        object CreateObject();
        void DisposeObject(object o);
    }
}
