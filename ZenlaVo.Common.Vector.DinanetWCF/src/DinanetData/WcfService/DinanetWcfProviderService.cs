namespace ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService
{
	using System.Runtime.Serialization;
	
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="LayerInfo", Namespace="http://schemas.datacontract.org/2004/07/DinanetData.WcfService.Da" +
		"taContract")]
	[System.SerializableAttribute()]
	public class LayerInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
		
		[System.NonSerializedAttribute()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.AttributeInfo[] AttributeInfosField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string EntityTypeField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string LayerNameField;
		
		[global::System.ComponentModel.BrowsableAttribute(false)]
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
			get {
				return this.extensionDataField;
			}
			set {
				this.extensionDataField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.AttributeInfo[] AttributeInfos {
			get {
				return this.AttributeInfosField;
			}
			set {
				if ((object.ReferenceEquals(this.AttributeInfosField, value) != true)) {
					this.AttributeInfosField = value;
					this.RaisePropertyChanged("AttributeInfos");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string EntityType {
			get {
				return this.EntityTypeField;
			}
			set {
				if ((object.ReferenceEquals(this.EntityTypeField, value) != true)) {
					this.EntityTypeField = value;
					this.RaisePropertyChanged("EntityType");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string LayerName {
			get {
				return this.LayerNameField;
			}
			set {
				if ((object.ReferenceEquals(this.LayerNameField, value) != true)) {
					this.LayerNameField = value;
					this.RaisePropertyChanged("LayerName");
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="AttributeInfo", Namespace="http://schemas.datacontract.org/2004/07/DinanetData.WcfService.Da" +
		"taContract")]
	[System.SerializableAttribute()]
	public class AttributeInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
		
		[System.NonSerializedAttribute()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool CanCopyField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool IsSurfaceField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string NameField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private bool ReadOnlyField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string TypeFullNameField;
		
		[global::System.ComponentModel.BrowsableAttribute(false)]
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
			get {
				return this.extensionDataField;
			}
			set {
				this.extensionDataField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool CanCopy {
			get {
				return this.CanCopyField;
			}
			set {
				if ((this.CanCopyField.Equals(value) != true)) {
					this.CanCopyField = value;
					this.RaisePropertyChanged("CanCopy");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsSurface {
			get {
				return this.IsSurfaceField;
			}
			set {
				if ((this.IsSurfaceField.Equals(value) != true)) {
					this.IsSurfaceField = value;
					this.RaisePropertyChanged("IsSurface");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string Name {
			get {
				return this.NameField;
			}
			set {
				if ((object.ReferenceEquals(this.NameField, value) != true)) {
					this.NameField = value;
					this.RaisePropertyChanged("Name");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool ReadOnly {
			get {
				return this.ReadOnlyField;
			}
			set {
				if ((this.ReadOnlyField.Equals(value) != true)) {
					this.ReadOnlyField = value;
					this.RaisePropertyChanged("ReadOnly");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string TypeFullName {
			get {
				return this.TypeFullNameField;
			}
			set {
				if ((object.ReferenceEquals(this.TypeFullNameField, value) != true)) {
					this.TypeFullNameField = value;
					this.RaisePropertyChanged("TypeFullName");
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="Extension", Namespace="http://schemas.datacontract.org/2004/07/DinanetData.WcfService.Da" +
		"taContract")]
	[System.SerializableAttribute()]
	public class Extension : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
		
		[System.NonSerializedAttribute()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private int SRIDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private double X1Field;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private double X2Field;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private double Y1Field;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private double Y2Field;
		
		[global::System.ComponentModel.BrowsableAttribute(false)]
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
			get {
				return this.extensionDataField;
			}
			set {
				this.extensionDataField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int SRID {
			get {
				return this.SRIDField;
			}
			set {
				if ((this.SRIDField.Equals(value) != true)) {
					this.SRIDField = value;
					this.RaisePropertyChanged("SRID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public double X1 {
			get {
				return this.X1Field;
			}
			set {
				if ((this.X1Field.Equals(value) != true)) {
					this.X1Field = value;
					this.RaisePropertyChanged("X1");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public double X2 {
			get {
				return this.X2Field;
			}
			set {
				if ((this.X2Field.Equals(value) != true)) {
					this.X2Field = value;
					this.RaisePropertyChanged("X2");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public double Y1 {
			get {
				return this.Y1Field;
			}
			set {
				if ((this.Y1Field.Equals(value) != true)) {
					this.Y1Field = value;
					this.RaisePropertyChanged("Y1");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public double Y2 {
			get {
				return this.Y2Field;
			}
			set {
				if ((this.Y2Field.Equals(value) != true)) {
					this.Y2Field = value;
					this.RaisePropertyChanged("Y2");
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/DinanetData.WcfServi" +
		"ce.DataContract")]
	[System.SerializableAttribute()]
	public class ServiceFaultException : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
		
		[System.NonSerializedAttribute()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string MessageField;
		
		[global::System.ComponentModel.BrowsableAttribute(false)]
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
			get {
				return this.extensionDataField;
			}
			set {
				this.extensionDataField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string Message {
			get {
				return this.MessageField;
			}
			set {
				if ((object.ReferenceEquals(this.MessageField, value) != true)) {
					this.MessageField = value;
					this.RaisePropertyChanged("Message");
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
	public class DinanetDataServiceClient : System.ServiceModel.ClientBase<ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.IDinanetDataService>, ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.IDinanetDataService {
		
		public DinanetDataServiceClient() {
		}
		
		public DinanetDataServiceClient(string endpointConfigurationName) : 
				base(endpointConfigurationName) {
		}
		
		public DinanetDataServiceClient(string endpointConfigurationName, string remoteAddress) : 
				base(endpointConfigurationName, remoteAddress) {
		}
		
		public DinanetDataServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(endpointConfigurationName, remoteAddress) {
		}
		
		public DinanetDataServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(binding, remoteAddress) {
		}
		
		public void OpenPcf(string pcf) {
			base.Channel.OpenPcf(pcf);
		}
		
		public void ClosePcf() {
			base.Channel.ClosePcf();
		}
		
		public string[] Layers() {
			return base.Channel.Layers();
		}
		
		public ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.LayerInfo LayerInfo(string layer) {
			return base.Channel.LayerInfo(layer);
		}
		
		public int DataSRID(int zone) {
			return base.Channel.DataSRID(zone);
		}
		
		public ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.Extension GetExtension(string layer, System.Collections.Generic.Dictionary<string, string> filter, System.DateTime dateTime) {
			return base.Channel.GetExtension(layer, filter, dateTime);
		}
		
		public byte[] GetGeometriesByBox(string layer, double x1, double y1, double x2, double y2, System.DateTime dateTime) {
			return base.Channel.GetGeometriesByBox(layer, x1, y1, x2, y2, dateTime);
		}
		
		public byte[] GetGeometriesByOids(string layer, long[] oids, System.DateTime dateTime) {
			return base.Channel.GetGeometriesByOids(layer, oids, dateTime);
		}
		
		public byte[] GetGeometriesByFilter(string layer, System.Collections.Generic.Dictionary<string, string> filter, System.DateTime dateTime) {
			return base.Channel.GetGeometriesByFilter(layer, filter, dateTime);
		}
		
		public byte[] GetAttributesByFilter(string layer, System.Collections.Generic.Dictionary<string, string> filter, System.DateTime dateTime) {
			return base.Channel.GetAttributesByFilter(layer, filter, dateTime);
		}
		
		public byte[] GetAttributesByOids(string layer, long[] oids, System.DateTime dateTime) {
			return base.Channel.GetAttributesByOids(layer, oids, dateTime);
		}
	}
}
