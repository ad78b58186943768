/*
 * Serializable provider settings whose inner part holds server base addresses and alternate
 * addresses, each array written as repeated XML elements named Url and UrlNoGenerated.
 */
namespace ZenlaVo.Common.Image.StdRemoteKmlSource
{
    using System.Xml.Serialization;

    using ZenlaVo.Common.Types.Providers;

    public class KmlImageServerProviderSettings : ProviderSettings<KmlImageServerProviderSettings.InnerSettings>
    {
        public KmlImageServerProviderSettings()
        {
        }

        #region Class InnerSettings

        public class InnerSettings
        {
            [XmlElement("Url")]
            public string[] Url { get; set; }

            [XmlElement("UrlNoGenerated")]
            public string[] UrlNoGenerated { get; set; }
        }

        #endregion
    }
}
