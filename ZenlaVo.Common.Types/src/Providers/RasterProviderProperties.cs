#region Using Directives

using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Configuración del proveedor de datos raster.
    /// </summary>
    public class RasterProviderProperties : IXmlSerializable
    {
        #region Constants

        public static string MSG_EmptyName = "RasterProviderProperties: No hay valor en 'Name'";

        #endregion

        #region Constructors

        static RasterProviderProperties()
        {
            Helpers.TranslateMessages<RasterProviderProperties>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public IProviderSettings Settings { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
        public void ReadXml(XmlReader reader)
        {
            // Same reading rules as VectorProviderProperties, plus one renamed settings type.
            string name = reader.GetAttribute("Name");

            if (string.IsNullOrEmpty(name))
            {
                ExceptionHandler.LogException(new Exception(MSG_EmptyName));
                reader.Skip();
                return;
            }

            Settings = GetProviderSettings(name);
            if (Settings == null)
            {
                // Files saved under the name "KmlImageServerProviderSettings" are read with
                // "KmlServerProviderSettings".
                if (name == "KmlImageServerProviderSettings")
                {
                    name = "KmlServerProviderSettings";
                    Settings = GetProviderSettings(name);
                }
                if (Settings == null)
                {
                    // Any name still unresolved falls back to settings that skip their element,
                    // keeping the reader in step.
                    Settings = new GarbageProviderSettings();
                }
            }
            
            Settings.ReadXml(reader);
        }

        /// <summary>
        /// Returns null instead of throwing when the name cannot be resolved.
        /// </summary>
        private static IProviderSettings GetProviderSettings(string name)
        {
            try
            {
                return IoC.Resolve<IProviderSettings>(name);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized. </param>
        public void WriteXml(XmlWriter writer)
        {
            if (Settings != null)
            {
                writer.WriteAttributeString("Name", Settings.Name);

                Settings.WriteXml(writer);
            }
        }

        #endregion
    }
}
