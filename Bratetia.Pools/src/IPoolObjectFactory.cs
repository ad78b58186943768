/*
 * Lets a pool create new objects and dispose of those it discards.
 */
namespace Bratetia.Pools {
    public interface IPoolObjectFactory {

        object CreateObject();
        void DisposeObject(object o);

    }

}
