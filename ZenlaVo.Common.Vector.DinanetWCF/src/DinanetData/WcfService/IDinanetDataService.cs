using System.Collections.Generic;
using System.ServiceModel;
using ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService;

namespace ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService
{
    /// <summary>
    /// Сервис данных Динамапа
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(ConfigurationName = "DinanetData.WcfService.IDinanetDataService")]
    public interface IDinanetDataService
    {

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/OpenPcf", ReplyAction = "http://tempuri.org/IDinanetDataService/OpenPcfResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/OpenPcfServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        void OpenPcf(string pcf);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/ClosePcf", ReplyAction = "http://tempuri.org/IDinanetDataService/ClosePcfResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/ClosePcfServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        void ClosePcf();

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/Layers", ReplyAction = "http://tempuri.org/IDinanetDataService/LayersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/LayersServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        string[] Layers();

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/LayerInfo", ReplyAction = "http://tempuri.org/IDinanetDataService/LayerInfoResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/LayerInfoServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
         LayerInfo LayerInfo(string layer);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/DataSRID", ReplyAction = "http://tempuri.org/IDinanetDataService/DataSRIDResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/DataSRIDServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        int DataSRID(int zone);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/GetExtension", ReplyAction = "http://tempuri.org/IDinanetDataService/GetExtensionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/GetExtensionServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        Extension GetExtension(string layer, Dictionary<string, string> filter, System.DateTime dateTime);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/GetGeometriesByBox", ReplyAction = "http://tempuri.org/IDinanetDataService/GetGeometriesByBoxResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/GetGeometriesByBoxServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        byte[] GetGeometriesByBox(string layer, double x1, double y1, double x2, double y2, System.DateTime dateTime);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/GetGeometriesByOids", ReplyAction = "http://tempuri.org/IDinanetDataService/GetGeometriesByOidsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/GetGeometriesByOidsServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        byte[] GetGeometriesByOids(string layer, long[] oids, System.DateTime dateTime);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/GetGeometriesByFilter", ReplyAction = "http://tempuri.org/IDinanetDataService/GetGeometriesByFilterResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/GetGeometriesByFilterServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        byte[] GetGeometriesByFilter(string layer, Dictionary<string, string> filter, System.DateTime dateTime);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/GetAttributesByFilter", ReplyAction = "http://tempuri.org/IDinanetDataService/GetAttributesByFilterResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/GetAttributesByFilterServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        byte[] GetAttributesByFilter(string layer, Dictionary<string, string> filter, System.DateTime dateTime);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDinanetDataService/GetAttributesByOids", ReplyAction = "http://tempuri.org/IDinanetDataService/GetAttributesByOidsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.ServiceFaultException), Action = "http://tempuri.org/IDinanetDataService/GetAttributesByOidsServiceFaultExceptionFault", Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/DinanetData.WcfService.D" +
            "ataContract")]
        byte[] GetAttributesByOids(string layer, long[] oids, System.DateTime dateTime);
    }

}
