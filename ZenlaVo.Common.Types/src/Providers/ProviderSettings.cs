/*
 * Generic IProviderSettings that wraps a settings object of type T. It reads and writes that
 * object as a child element named Settings, through an XmlSerializer built once per instance.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Types.Providers
{
    public class ProviderSettings<T> : IProviderSettings
        where T : class, new()
    {
        #region Constructors

        public ProviderSettings()
        {
            Name = GetType().Name;
            Settings = new T();
            // The root override makes T serialize under a Settings element whatever T's own name
            // is, and ReadXml checks for that element name.
            serializer = new XmlSerializer(typeof (T), new XmlRootAttribute(SettingsName));
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public T Settings { get; private set; }

        #endregion

        #region Methods

        public void ReadXml(XmlReader reader)
        {
            reader.Read();
            while (reader.NodeType == XmlNodeType.Whitespace)
            {
                reader.Read();
            }

            // Settings is cleared before the name check, so if no Settings element follows,
            // Settings ends up null rather than the initial new T().
            Settings = null;
            if (reader.Name != SettingsName)
            {
                return;
            }

            // A null or mismatched deserialization result also leaves Settings null.
            var settings = serializer.Deserialize(reader) as T;
            if (settings != null)
            {
                Settings = settings;
            }

            // Consumes the wrapper's end tag after the Settings child, so the caller's reader
            // continues after this element.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            serializer.Serialize(writer, Settings, null);
            writer.Flush();
        }

        #endregion

        #region Members

        public const string SettingsName = "Settings";
        private readonly XmlSerializer serializer;

        #endregion
    }
}
