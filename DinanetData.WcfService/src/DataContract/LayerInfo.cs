/*
 * Data contract naming a layer and its entity type, with its attribute descriptions; the LayerInfo
 * service operation returns it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DinanetData.WcfService.DataContract {
	[DataContract]
	public class LayerInfo {
		[DataMember]
		public string EntityType;

		/// <summary>
		/// AttributeInfos is not set here, so it stays null until assigned.
		/// </summary>
		public LayerInfo(string layerName, string entityType) {
			LayerName = layerName;
			EntityType = entityType;
		}

		[DataMember]
		public string LayerName { get; set; }

		[DataMember]
		public IList<AttributeInfo> AttributeInfos { get; set; }

		public override string ToString() {
			return LayerName;
		}
	}
}
