/*
 * Admin command that, once the user confirms, writes a signed preferences file with functional
 * limitation turned off. It follows the same path as the limiting command and differs only in
 * passing false to the shared helper.
 */
namespace ZenlaVo.Common.DinaMap.WinApp.Admin
{
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.DinaMap.WinForms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.Preferences;

	public class CommandNoFunctionalLimitation : CommandBase
	{
		private readonly IXmlSigning xmlSigning;
		private static string MSG_Confirmation = "CONFIGURACION DE USUARIO CON CAPACIDADES COMPLETAS\n\n" +
			"Este comando crea una configuración de usuario con posibilidades completas\n" +
			"al que se le permite realizar labores tipicas de administracíón como crear proyectos,\n" +
			"añadir o quitar capas, etc.\n\n" +
			"Confirme que desea continuar.";

		/// <summary>
		/// Static constructor, so the message translation call runs once for the type, before any
		/// instance can show MSG_Confirmation.
		/// </summary>
		static CommandNoFunctionalLimitation()
		{
			Helpers.TranslateMessages<CommandNoFunctionalLimitation>();
		}

		public CommandNoFunctionalLimitation(
			ICommandManager commandManager,
			IPreferencesManager preferencesManager,
			IXmlSigning xmlSigning) : base(commandManager)
		{
			this.xmlSigning = xmlSigning;
			// Uses the same rule as the limiting command: hidden and disabled where this machine's
			// preferences already have functional limitation set.
			Enabled = Visible = !preferencesManager.FunctionalLimitation;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			// Answering no returns before the folder browser opens, so nothing is written.
			if (!Util.YesNoMsg(MSG_Confirmation))
				return;

			FunctionalLimitationHelper.SaveSignablePreferences(xmlSigning, false);
		}
	}
}
