/*
 * Exposes five read-only services: dependency resolver, dependency container, logger, XML
 * serialization factory, and the IApp description.
 */
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IBaseFramework
    {
        #region "Properties"
        IDependencyResolver Resolver { get; }
        IDependencyContainer Container { get; }
        ILogger Logger { get; }
        IXmlSerializationFactory XmlSerializationFactory { get; }
        IApp App { get; }
        #endregion "Properties"
    }
}
