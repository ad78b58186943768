/*
 * Declares the WCF operations clients call: open and close a pcf, list layer names, describe a
 * layer, get a SRID for a zone and an extension, then fetch geometries or attributes of a layer.
 * Features are selected by a box, by object ids or by a string-to-string filter, each with a
 * DateTime. Results come back as raw byte arrays whose layout this contract does not fix. Any
 * operation can fail with a ServiceFaultException fault carrying a message.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DinanetData.WcfService {

	[ServiceContract]
	public interface IDinanetDataService {
		/// <summary>
		/// OpenPcf returns no handle and ClosePcf takes no argument, so which pcf is open is held
		/// by the service, not passed by the client.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		void OpenPcf(string pcf);
		
		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		void ClosePcf();
		
		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		string[] Layers();

		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		DataContract.LayerInfo LayerInfo(string layer);

		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		int DataSRID(int zone);

		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		DataContract.Extension GetExtension(string layer, IDictionary<string, string> filter, DateTime dateTime);

		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		byte[] GetGeometriesByBox(string layer, double x1, double y1, double x2, double y2, DateTime dateTime);

		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		byte[] GetGeometriesByOids(string layer, long[] oids, DateTime dateTime);

		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		byte[] GetGeometriesByFilter(string layer, IDictionary<string, string> filter, DateTime dateTime);

		/// <summary>
		/// Attributes come back as bytes; LayerInfo is the only operation returning attribute
		/// descriptions as AttributeInfo objects.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		byte[] GetAttributesByFilter(string layer, IDictionary<string, string> filter, DateTime dateTime);

		[OperationContract]
		[FaultContract(typeof(DinanetData.WcfService.DataContract.ServiceFaultException))]
		byte[] GetAttributesByOids(string layer, long[] oids, DateTime dateTime);
	}
}
