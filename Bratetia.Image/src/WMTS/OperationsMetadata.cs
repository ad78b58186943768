/*
 * Models the OperationsMetadata part of a capabilities document as a chain of nested types.
 * OperationsMetadata lists Operation entries, each named by its name attribute and holding DCP
 * entries. A DCP holds one HTTP element, whose Get and Post lists hold GetAndPost entries. Each of
 * those holds one Constraint, whose AllowedValues elements each become a Value carrying the text
 * of a Value child. Every level is a plain property bag filled by the serializer, with lists built
 * from repeated elements of the given name and no wrapping element, and nothing here checks or
 * interprets the values.
 */
namespace Bratetia.Image.WMTS
{
    public class Constraint
    {
        private System.Collections.Generic.List<Value> valueItems;
        public Constraint() { }
        /// <summary>
        /// Each AllowedValues element becomes one Value object, so the list length counts
        /// AllowedValues elements, not Value elements.
        /// </summary>
        [System.Xml.Serialization.XmlElement("AllowedValues")]
        public System.Collections.Generic.List<Value> ValueItems
        {
            get
            {
                return this.valueItems;
            }
            set
            {
                this.valueItems = value;
            }
        }
    }
    public class DCP
    {
        private HTTP hTTPField;
        public DCP() { }
        /// <summary>
        /// A DCP keeps a single HTTP child; the property is named HttpInfo but maps to the HTTP
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("HTTP")]
        public HTTP HttpInfo
        {
            get
            {
                return this.hTTPField;
            }
            set
            {
                this.hTTPField = value;
            }
        }
    }
    public class GetAndPost
    {
        private Constraint constraintField;
        public GetAndPost() { }
        [System.Xml.Serialization.XmlElement("Constraint")]
        public Constraint ConstraintInfo
        {
            get
            {
                return this.constraintField;
            }
            set
            {
                this.constraintField = value;
            }
        }
    }
    public class HTTP
    {
        private System.Collections.Generic.List<GetAndPost> getInfoItems;
        private System.Collections.Generic.List<GetAndPost> postInfoItems;
        public HTTP() { }
        /// <summary>
        /// Get and Post both use GetAndPost, so the two lists have the same shape and differ only
        /// in which element filled them.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Get")]
        public System.Collections.Generic.List<GetAndPost> GetInfoItems
        {
            get
            {
                return this.getInfoItems;
            }
            set
            {
                this.getInfoItems = value;
            }
        }
        [System.Xml.Serialization.XmlElement("Post")]
        public System.Collections.Generic.List<GetAndPost> PostInfoItems
        {
            get
            {
                return this.postInfoItems;
            }
            set
            {
                this.postInfoItems = value;
            }
        }
    }
    public class Operation
    {
        private System.Collections.Generic.List<DCP> dCPItemsField;
        private string nameField;
        public Operation() { }
        [System.Xml.Serialization.XmlElement("DCP")]
        public System.Collections.Generic.List<DCP> DCPItems
        {
            get
            {
                return this.dCPItemsField;
            }
            set
            {
                this.dCPItemsField = value;
            }
        }
        /// <summary>
        /// Read from the name attribute of the Operation element, not from a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "name")]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }
    public class OperationsMetadata
    {
        private System.Collections.Generic.List<Operation> operationItemsField;
        public OperationsMetadata() { }
        [System.Xml.Serialization.XmlElement("Operation")]
        public System.Collections.Generic.List<Operation> OperationItems
        {
            get
            {
                return this.operationItemsField;
            }
            set
            {
                this.operationItemsField = value;
            }
        }
    }
    public class Value
    {
        private string valueField;
        public Value() { }
        [System.Xml.Serialization.XmlElement("Value")]
        public string ValueInfo
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
