/*
 * Creates XML serializers and clones objects of any type T.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IXmlSerializationFactory
    {
        IXmlSerialization CreateXmlSerialization();
        T Clone<T>(T obj);
    }
}
