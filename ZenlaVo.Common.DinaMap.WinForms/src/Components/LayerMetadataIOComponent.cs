using System;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
    /// <summary>
    /// Serializador de la configuración del <see cref="Layer"/>
    /// </summary>
    public class LayerMetadataIOComponent : ILayerMetadataIO
    {
        private static string MSG_ReadingLayerConfigurationFile = "Leyendo archivo de configuración de capa";
        private static string MSG_SavingLayerConfigurationFile = "Salvando archivo de configuración de capa";

        /// <summary>
        /// The message fields are static and non-readonly so that the translation pass run once in
        /// the static constructor can overwrite them before any dialog uses them.
        /// </summary>
        static LayerMetadataIOComponent()
        {
            Helpers.TranslateMessages<LayerMetadataIOComponent>();
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LayerMetadataIOComponent"/>.
        /// </summary>
        public LayerMetadataIOComponent(IXmlSerializationFactory xmlSerializationFactory)
        {
            this.xmlSerializationFactory = xmlSerializationFactory;
        }

        /// <summary>
        /// Gets the name of the open file.
        /// </summary>
        /// <returns></returns>
        public string GetOpenFileName()
        {
            return Util.GetOpenFile(MSG_ReadingLayerConfigurationFile, "*.dmlayer");
        }

        /// <summary>
        /// Gets the name of the save file.
        /// </summary>
        /// <returns></returns>
        public string GetSaveFileName()
        {
            return Util.GetSaveFile(MSG_SavingLayerConfigurationFile, "*.dmlayer");
        }

        /// <summary>
        /// Deserializes the metadata configuration associated with a document
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Runtime.Serialization.SerializationException"></exception>
        public LayerMetadata LoadMetadata()
        {
            // An empty or null file name means the user cancelled the dialog, so null is returned
            // instead of an exception.
            string fileName = GetOpenFileName();

            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }

            return xmlSerializationFactory.CreateXmlSerialization().DeserializeFromFile<LayerMetadata>(fileName);
        }

        /// <summary>
        /// Serializes the metadata configuration associated with a document
        /// </summary>
        /// <param name="metadata"></param>
        public bool SaveMetadata(LayerMetadata metadata)
        {
            // Cancelling the save dialog returns false without writing anything, so callers can
            // tell a cancel from a completed save.
            string fileName = GetSaveFileName();
            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // A new serializer is created for every save and load, so this component holds no
            // serializer state between calls.
            xmlSerializationFactory.CreateXmlSerialization().SerializeToFile(metadata, fileName);
            return true;
        }

        private readonly IXmlSerializationFactory xmlSerializationFactory;
    }
}
