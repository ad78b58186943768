/*
 * Serializable provider settings holding a single server base address, which StoreSettings writes
 * and LoadSettings reads back to load the catalog.
 */
namespace ZenlaVo.Common.Image.StdRemoteKmlSource
{
    using System.Xml.Serialization;
    using Types.Providers;

    public class KmlServerProviderSettings : ProviderSettings<KmlServerProviderSettings.InnerSettings>
    {
        public KmlServerProviderSettings()
        {
        }

        #region Nested type: InnerSettings

        public class InnerSettings
        {
            public string Url { get; set; }
        }

        #endregion
    }
}
