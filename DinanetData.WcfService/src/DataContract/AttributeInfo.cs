/*
 * Serializable description of one layer attribute: its name, type full name and three flags.
 * LayerInfo carries a list of these.
 */
using System.Runtime.Serialization;

namespace DinanetData.WcfService.DataContract {
	[DataContract]
	public class AttributeInfo {
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string TypeFullName { get; set; }

		[DataMember]
		public bool ReadOnly { get; set; }

		[DataMember]
		public bool IsSurface { get; set; }

		[DataMember]
		public bool CanCopy { get; set; }
	}
}
