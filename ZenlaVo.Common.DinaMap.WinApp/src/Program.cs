namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.Preferences;
	using ZenlaVo.Common.DinaMap.WinApp.VersionChecker;
	using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
	using ZenlaVo.Common.DinaMap.WinForms.GPS.Gps;
	using ZenlaVo.Common.DinaMap.WinForms.Components;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Globalization;
	using ZenlaVo.Common.Types.Interfaces;
	using ZenlaVo.Common.Types.Net;
	using ZenlaVo.Common.Vector.DinanetWCF;

	/// <summary>
	/// Starts the map program: shows the splash, builds the container from the Windsor file beside
	/// the exe, sets the static services the parts read, and runs the main window.
	/// </summary>
	public static class Program
	{
		public const string ComponentsFileName = "Windsor.xml";
		public const string SignablePreferencesFileName = "SignablePreferences.config";

		private static string MSG_Starting = "Iniciando";
		private static string MSG_LoadingPreferences = "Cargando preferencias";

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Translator.Initialize(new WinTranslator());
			Translator.LoadDictionary();
			Helpers.TranslateMessages(typeof(Program));

			AppContainer container = CreateContainer();
			IFormMain formMain;
			using (ISplash splash = container.Resolve<ISplash>())
			{
				splash.Show();
				splash.SetStatus(MSG_Starting);
				Start(container);
				splash.SetStatus(MSG_LoadingPreferences);
				var preferencesManager = container.Resolve<IPreferencesManager>();
				// The GPS preferences take effect as they are loaded and on each later change.
				preferencesManager.PreferencesChanged += delegate { GPSDevice.PrepareGPS(preferencesManager.Preferences.GPS, container.Resolve<ILogger>()); };
				preferencesManager.LoadPreferences();
				ReadFunctionalLimitation(container);
				formMain = container.Resolve<IFormMain>();
				CheckVersion(container);
				if (preferencesManager.Preferences.Startup.AskForProject)
					formMain.MainForm.Shown += delegate { container.Resolve<ICommandManager>().ExecuteCommand(((FormMain)formMain).GetCommand(typeof(CommandLoadDocumentConfig).AssemblyQualifiedName)); };
				splash.Close();
			}
			Application.Run(formMain.MainForm);
		}

		/// <summary>
		/// The program's container, with the components of the Windsor file beside the exe.
		/// </summary>
		public static AppContainer CreateContainer()
		{
			return new AppContainer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ComponentsFileName));
		}

		/// <summary>
		/// Sets the static resolver, exception handler and logger that the parts use.
		/// </summary>
		public static void Start(AppContainer container)
		{
			IoC.Initialize(container);
			ExceptionHandler.Initialize(container.Resolve<IExceptionHandler>(), container.Resolve<ILogger>());
			Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { ExceptionHandler.HandleException(e.Exception); };
		}

		/// <summary>
		/// Limits the program as the signed preferences in the program's common data folder say
		/// (written by Herramientas > Crear configuración limitada); a file whose signature the
		/// registered signing doesn't confirm limits the program.
		/// </summary>
		public static void ReadFunctionalLimitation(AppContainer container)
		{
			string file = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), container.Resolve<IApp>().Name), SignablePreferencesFileName);
			if (File.Exists(file))
				container.Resolve<IPreferencesManager>().FunctionalLimitation = container.Resolve<IXmlSigning>().XmlDocumentIsSigned(file) != SignedState.SIGNED_OK
					|| container.Resolve<IXmlSerializationFactory>().CreateXmlSerialization().DeserializeFromFile<SignablePreferences>(file).FunctionalLimitation;
		}

		/// <summary>
		/// Leaves the DinaNet database access enabled only when a version-check service of the
		/// preferences answered with no message; a message is told in the messages window.
		/// </summary>
		public static void CheckVersion(AppContainer container)
		{
			string message;
			DinanetWCFProvider.Allowed = !new AppChecked(container.Resolve<IApp>(), container.Resolve<IXmlSerializationFactory>(), container.Resolve<IHttpWebRequestFactory>())
				.CheckVersion(container.Resolve<IPreferencesManager>().Preferences.Advanced.VersionCheckerUrls, out message) && message == "";
			if (message != "")
				container.Resolve<ILogger>().Log(LoggerLevel.Warning, message);
		}
	}
}
