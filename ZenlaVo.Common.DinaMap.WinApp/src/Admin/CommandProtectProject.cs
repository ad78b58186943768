/*
 * Signs the current project file and then the file of each data source listed in the project. It
 * runs only if the project has a file name, is not already in the SignedOk state, and the user
 * confirms. Afterwards it marks the document as signed and raises the file name notification to
 * refresh the caption. The command is available only while functional limitation is off.
 */
namespace ZenlaVo.Common.DinaMap.WinApp.Admin
{
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.DinaMap.WinForms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.Preferences;

	/// <summary>
	/// Sign XML files with a digital signature
	/// </summary>
	public class CommandProtectProject : CommandBase
	{
		private readonly IXmlSigning xmlSigning;
		private static string MSG_UnsavedProject = "El proyecto no tiene nombre";
		private static string MSG_AlreadySigned = "El archivo ya está firmado";
		private static string MSG_Confirmation = 
			"AÑADIR FIRMA DIGITAL AL PROYECTO\n\nLa firma digital de un proyecto permite detectar cuando un usuario no autorizado\n" + 
			"realiza cambios sobre la estructura del mismo (añadir capas, quitar capas, etc).\n\n" +
			"Confirme que desea proteger este proyecto para impedir este tipo de cambios.";
		/// <summary>
		/// Copied once from preferences in the constructor, so later changes to the preference are
		/// not seen by this instance.
		/// </summary>
		private readonly bool functionalLimitation;

		static CommandProtectProject()
		{
			Helpers.TranslateMessages<CommandProtectProject>();
		}

		public CommandProtectProject(
			ICommandManager commandManager,
			IPreferencesManager preferencesManager,
			IXmlSigning xmlSigning) : base(commandManager)
		{
			this.xmlSigning = xmlSigning;
			functionalLimitation = preferencesManager.FunctionalLimitation;
			// CanEnable reads only the cached flag, so this initial state matches what it reports
			// later.
			Enabled = Visible = CanEnable();
			EnabledWithVisualization = true;
		}

		protected sealed override bool CanEnable()
		{
			return !functionalLimitation;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			string fileName = Document.ProjectFileName;
			// A null or empty name means the project was never saved to a file, so there is
			// nothing to sign.
			if (string.IsNullOrEmpty(fileName))
			{
				Util.ErrorMsg(MSG_UnsavedProject);
				return;
			}
			// Only SignedOk blocks the command. Any other SignedState value falls through, and the
			// file is then unsigned and signed again below.
			if (xmlSigning.XmlDocumentIsSigned(fileName) == SignedState.SignedOk)
			{
				Util.ErrorMsg(MSG_AlreadySigned + ":\n" + fileName);
				return;
			}
			if (!Util.YesNoMsg(MSG_Confirmation))
				return;

			// Sign project
			xmlSigning.UnsignXmlDocument(fileName);
			xmlSigning.SignXmlDocument(fileName);
			Document.IsSigned = true;

			// Sign project's data sources
			foreach (DataSourceSettings ds in Document.DataSources)
			{
				// Data source names are converted to absolute paths before signing. The loop
				// reuses fileName, so after it the variable no longer holds the project path.
				fileName = Document.ConvertFileToAbsolute(ds.FileName);
				xmlSigning.UnsignXmlDocument(fileName);
				xmlSigning.SignXmlDocument(fileName);
			}

			// Refresh caption
			Document.NotifyProjectFileNameChanged();
		}
	}
}
