using System.Configuration;

namespace Bratetia.DinaNetConfig
{
	/// <summary>
	/// The DinaNet settings: values by section and key, read from the program's configuration
	/// file (appSettings, key "section.key").
	/// </summary>
	public class DNConfig
	{
		private static readonly DNConfig instance = new DNConfig();
		private readonly ConfigManager manager = new ConfigManager();

		public static DNConfig GetInstance()
		{
			return instance;
		}

		public ConfigManager Manager
		{
			get { return manager; }
		}
	}

	public class ConfigManager
	{
		/// <summary>The value set for the key of the section, null if none.</summary>
		public string GetValue(string section, string key)
		{
			return ConfigurationManager.AppSettings[section + "." + key];
		}
	}
}
