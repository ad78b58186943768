/*
 * Root of a deserialized capabilities document, mapped to the Capabilities element and holding its
 * Contents, OperationsMetadata and ServiceIdentification parts. Its mappings carry no namespace,
 * so with the serializer's default settings they match only where the reader reports no namespace,
 * as NamespaceIgnorantXmlTextReader does.
 */
using System.Xml.Serialization;
using System;

namespace Bratetia.Image.WMTS
{
    [System.Xml.Serialization.XmlRootAttribute("Capabilities")]
    public class WMTSCatalog : IDisposable
    {
        private Contents contentsField;
        private OperationsMetadata operationsMetadataField;
        private ServiceIdentification serviceIdentificationField;
        public WMTSCatalog() { }
        [System.Xml.Serialization.XmlElement("Contents")]
        public Contents Contents
        {
            get
            {
                return this.contentsField;
            }
            set
            {
                this.contentsField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("OperationsMetadata")]
        public OperationsMetadata OpMetadata
        {
            get
            {
                return this.operationsMetadataField;
            }
            set
            {
                this.operationsMetadataField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("ServiceIdentification")]
        public ServiceIdentification ServiceIdentification
        {
            get
            {
                return this.serviceIdentificationField;
            }
            set
            {
                this.serviceIdentificationField = value;
            }
        }

        /// <summary>
        /// Clears only Contents, leaving OpMetadata and ServiceIdentification set, then forces a
        /// blocking full garbage collection. Afterwards Contents is null, so any read through it
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            this.Contents = null;
            GC.Collect();
        }
    }
}
