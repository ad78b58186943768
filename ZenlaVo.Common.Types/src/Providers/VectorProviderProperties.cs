#region Using Directives

using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Contiene la configuración de un proveedor de datos vectoriales que se persiste cuando MapSuite cierra y es leída cuando se abre.
    /// </summary>
    public class VectorProviderProperties : IXmlSerializable
    {
        #region Constants

        public static string MSG_EmptyName = "VectorProviderProperties: No hay valor en 'Name'";

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before first use so MSG_EmptyName is replaced by its translated text.
        /// </summary>
        static VectorProviderProperties()
        {
            Helpers.TranslateMessages<VectorProviderProperties>();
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
            // The "Name" attribute must be read before the content, because Settings.ReadXml moves
            // the reader.
            string name = reader.GetAttribute("Name");

            if (string.IsNullOrEmpty(name))
            {
                // With no name the element is skipped and Settings keeps its previous
                // value.
                ExceptionHandler.LogException(new Exception(MSG_EmptyName));
                reader.Skip();
                return;
            }

            try
            {
                // A name that cannot be resolved falls back to GarbageProviderSettings, which
                // skips the element so reading goes on.
                Settings = IoC.Resolve<IProviderSettings>(name);
          }
            catch (Exception exc)
            {
                Settings = new GarbageProviderSettings();
                ExceptionHandler.LogException(exc);
            }

            Settings.ReadXml(reader);
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized. </param>
        public void WriteXml(XmlWriter writer)
        {
            // Nothing is written when Settings is null, so reading back gives an empty name and
            // only logs.
            if (Settings == null)
            {
                return;
            }

            writer.WriteAttributeString("Name", Settings.Name);

            Settings.WriteXml(writer);
        }

        #endregion
    }
}
