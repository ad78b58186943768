/*
 * Generic mapping from T1 to T2, contravariant in T1 and covariant in T2.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface ITransformation<in T1, out T2>
    {
        T2 Trf(T1 x);
    }
}
