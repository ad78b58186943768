/*
 * Keeps one preferences object of type T, loaded from and saved to an XML file. By default the
 * file is Preferences.config in a per-application folder under the user's application data.
 * Copying and comparing go through XML text, so two objects count as equal when they serialize
 * identically. Preferences stays null until LoadPreferences runs, so call it before the other
 * members. Each assignment to Preferences raises PreferencesChanged.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System;
	using System.IO;
	using System.Text;
	using Interfaces;
	using ZenlaVo.Common.Types.Interfaces;

	public class PreferencesManagerBase<T> : IBasePreferencesManager<T> where T : class, IPreferences, new()
	{
		private readonly IXmlSerializationFactory xmlSerializationFactory;
		private readonly IApp application;
		private T preferences;
		private String preferencesFileName;

		/// <summary>
		/// An empty handler is attached so Invoke never runs on a null delegate.
		/// </summary>
		public event EventHandler PreferencesChanged = delegate { };

		public PreferencesManagerBase(IApp app, IXmlSerializationFactory xmlSerializationFactory)
		{
			this.application = app;
			this.xmlSerializationFactory = xmlSerializationFactory;
		}

		public T Preferences
		{
			get { return preferences; }

			private set
			{
				preferences = value;
				PreferencesChanged.Invoke(this, EventArgs.Empty);
			}
		}

		public T ClonePreferences()
		{
			IXmlSerialization xmlFactory = xmlSerializationFactory.CreateXmlSerialization();
			String temp = xmlFactory.Serialize(Preferences);
			return xmlFactory.Deserialize<T>(temp);
		}

		public Boolean EqualPreferences(IPreferences otherPreferences)
		{
			IXmlSerialization xmlFactory = xmlSerializationFactory.CreateXmlSerialization();
			String xmlA = xmlFactory.Serialize(Preferences);
			String xmlB = xmlFactory.Serialize(otherPreferences);
			return xmlA.Equals(xmlB);
		}

		public void LoadPreferences(String file = null)
		{
			// With no file given, the remembered name is cleared first so the default path is used
			// instead of a previous file.
			if (string.IsNullOrEmpty(file))
			{
				preferencesFileName = string.Empty;
				file = GetPreferencesConfigFile();
			}

			IXmlSerialization xmlSerializer = xmlSerializationFactory.CreateXmlSerialization();
			if(File.Exists(file))
			{
				Preferences = xmlSerializer.DeserializeFromFile<T>(file);

				// Serializamos el resultado para asegurar que se tienen todas las etiquetas del fichero.
				string fileContents = File.ReadAllText(file, Encoding.UTF8);
				string serializedPreferences = xmlSerializer.Serialize(Preferences); // Serializa el contenido deserializado
				// The file is rewritten when it differs from the re-serialized object, for example
				// when it lacks settings added later, which are then written with their defaults.
				if (fileContents != serializedPreferences)
				{
					xmlSerializer.SerializeToFile(Preferences, file);
				}
			}
			else
			{
				// A missing file is created and filled with default preferences.
				Preferences = new T();
				xmlSerializer.SerializeToFile(Preferences, file);
			}

			this.preferencesFileName = file;
		}

		public void SavePreferences()
		{
			String file = GetPreferencesConfigFile();
			SavePreferences(file);
		}

		public void SavePreferences(String file)
		{
			IXmlSerialization xmlSerializer = xmlSerializationFactory.CreateXmlSerialization();
			xmlSerializer.SerializeToFile(Preferences, file);
			this.preferencesFileName = file;
		}

		public void SetPreferences(IPreferences newPreferences)
		{
			// Nothing is assigned or saved when the new preferences serialize the same as the
			// current ones. Otherwise the save goes to the last loaded file if it still exists.
			if (!EqualPreferences(newPreferences))
			{
				this.Preferences = newPreferences as T;
				this.SavePreferences();
			}
		}

		public String GetPreferencesDirectory()
		{
			String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), application.Name);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			return path;
		}

		private String GetPreferencesConfigFile()
		{
			// A remembered file is reused only while it still exists; otherwise the default path
			// under GetPreferencesDirectory is used.
			if (!String.IsNullOrEmpty(this.preferencesFileName) && File.Exists(this.preferencesFileName))
			{
				return this.preferencesFileName;
			}

			return Path.Combine(GetPreferencesDirectory(), "Preferences.config");
		}
	}
}
