/*
 * Placeholder settings that skip their XML element on read and write nothing. The property readers
 * fall back to it when a named settings type cannot be resolved.
 */
using System.Xml;

namespace ZenlaVo.Common.Types.Providers
{
    public class GarbageProviderSettings : IProviderSettings
    {
        #region Constructors

        public GarbageProviderSettings()
        {
            Name = GetType().Name;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        #endregion

        #region Methods

        public void ReadXml(XmlReader reader)
        {
            // Skip moves past the whole element, children included, so the enclosing reader stays
            // in step.
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
        }

        #endregion
    }
}
