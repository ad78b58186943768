using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

namespace ZenlaVo.Common.Vector.DinanetWCF
{
	/// <summary>
	/// Channel factory whose client endpoint (binding, binding configuration and address) is read
	/// from a configuration file of its own, not from the program's. A relative path is taken from
	/// the folder of this assembly. Timeouts are in seconds; 0 keeps the file's value.
	/// </summary>
	public class CustomClientChannel<T> : ChannelFactory<T>
	{
		public CustomClientChannel(string configurationPath, int sendTimeout, int receiveTimeout)
			: base(ReadEndpoint(configurationPath))
		{
			if (sendTimeout > 0)
				Endpoint.Binding.SendTimeout = TimeSpan.FromSeconds(sendTimeout);
			if (receiveTimeout > 0)
				Endpoint.Binding.ReceiveTimeout = TimeSpan.FromSeconds(receiveTimeout);
		}

		private static ServiceEndpoint ReadEndpoint(string configurationPath)
		{
			var contract = ContractDescription.GetContract(typeof(T));
			var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Path.GetDirectoryName(typeof(CustomClientChannel<T>).Assembly.Location), configurationPath) };
			var serviceModel = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
			var client = serviceModel.Client.Endpoints.Cast<ChannelEndpointElement>()
				.First(e => e.Contract == contract.ConfigurationName);

			var bindings = serviceModel.Bindings[client.Binding];
			var binding = (Binding)Activator.CreateInstance(bindings.BindingType);
			var configured = bindings.ConfiguredBindings.FirstOrDefault(b => b.Name == client.BindingConfiguration);
			if (configured != null)
				configured.ApplyConfiguration(binding);

			return new ServiceEndpoint(contract, binding, new EndpointAddress(client.Address));
		}
	}
}
