/*
 * Fault payload holding one message string; every service operation names it in its FaultContract.
 */
using System;
using System.Runtime.Serialization;

namespace DinanetData.WcfService.DataContract {
	[DataContract]
	public class ServiceFaultException {
		public ServiceFaultException() {
			this.Message = "Service encountered an error";
		}

		public ServiceFaultException(string message) {
			this.Message = message;
		}

		/// <summary>
		/// Copies only ex.Message; other exception details are not carried over.
		/// </summary>
		public ServiceFaultException(Exception ex) {
			this.Message = ex.Message;
		}

		[DataMember]
		public string Message { get; set; }
	}
}
