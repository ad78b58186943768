/*
 * Named settings that read and write themselves as XML.
 */
using System.Xml;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IProviderSettings
    {
        string Name { get; }

        void ReadXml(XmlReader reader);

        void WriteXml(XmlWriter writer);
    }
}
