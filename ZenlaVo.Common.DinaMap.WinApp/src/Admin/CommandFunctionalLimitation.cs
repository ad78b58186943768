/*
 * Admin command that, once the user confirms, writes a signed preferences file with functional
 * limitation turned on. The shared helper asks for a folder, serializes and signs the file; this
 * command only supplies the true flag.
 */
namespace ZenlaVo.Common.DinaMap.WinApp.Admin
{
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.DinaMap.WinForms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.Preferences;

	public class CommandFunctionalLimitation : CommandBase
	{
		private readonly IXmlSigning xmlSigning;
		private static string MSG_Confirmation = "CREACIÓN DE UNA CONFIGURACIÓN DE USUARIO LIMITADO\n\n" +
			"Este comando crea una configuración de usuario con posibilidades limitadas\n" +
			"al que no se le permite realizar labores tipicas de administracíón como crear proyectos,\n" +
			"añadir o quitar capas, etc.\n\nConfirme que desea continuar.";

		/// <summary>
		/// Static constructor, so the message translation call runs once for the type, before any
		/// instance can show MSG_Confirmation.
		/// </summary>
		static CommandFunctionalLimitation()
		{
			Helpers.TranslateMessages<CommandFunctionalLimitation>();
		}

		public CommandFunctionalLimitation(
			ICommandManager commandManager, 
			IPreferencesManager preferencesManager, 
			IXmlSigning xmlSigning) : base(commandManager)
		{
			this.xmlSigning = xmlSigning;
			// Hidden and disabled on a machine whose own preferences already have functional
			// limitation set.
			Enabled = Visible = !preferencesManager.FunctionalLimitation;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			// Answering no returns before the folder browser opens, so nothing is written.
			if (!Util.YesNoMsg(MSG_Confirmation))
				return;

			FunctionalLimitationHelper.SaveSignablePreferences(xmlSigning, true);
		}
	}
}
