/*
 * Defines picking a source of type T, either with no restriction or from a given array.
 */
namespace ZenlaVo.Common.Types.Sources
{
    public interface ISelectSource
    {
        T SelectSource<T>();
        T SelectSource<T>(T[] sources);
    }
}
