/*
 * Removes the signature from the current project file and from the file of each listed data
 * source. It runs only if the project has a file name, its state is SignedOk, and the user
 * confirms. Afterwards it clears the document's signed flag and raises the file name notification
 * to refresh the caption. The command is available only while functional limitation is off.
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
	/// Removes the digital signature from XML files
	/// </summary>
	public class CommandUnprotectProject : CommandBase
	{
		private readonly IXmlSigning xmlSigning;
		private static string MSG_UnsavedProject = "El proyecto no tiene nombre";
		private static string MSG_NoSigned = "El archivo no está firmado";
		private static string MSG_Confirmation =
			"ELIMINAR FIRMA DIGITAL DEL PROYECTO\n\nLa firma digital de un proyecto permite detectar cuando un usuario no autorizado\n" +
			"realiza cambios sobre la estructura del mismo (añadir capas, quitar capas, etc).\n\n" +
			"Confirme que desea des-proteger este proyecto para permitir este tipo de cambios.";
		/// <summary>
		/// Copied once from preferences in the constructor, so later changes to the preference are
		/// not seen by this instance.
		/// </summary>
		private readonly bool functionalLimitation;

		static CommandUnprotectProject()
		{
			Helpers.TranslateMessages<CommandUnprotectProject>();
		}

		public CommandUnprotectProject(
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
			// A null or empty name means the project was never saved to a file.
			if (string.IsNullOrEmpty(fileName))
			{
				Util.ErrorMsg(MSG_UnsavedProject);
				return;
			}
			// This check is the reverse of the protect command: any state other than SignedOk is
			// refused with an error.
			if (xmlSigning.XmlDocumentIsSigned(fileName) != SignedState.SignedOk)
			{
				Util.ErrorMsg(MSG_NoSigned + ":\n" + fileName);
				return;
			}
			if (!Util.YesNoMsg(MSG_Confirmation))
				return;
				
			// Unsign project
			xmlSigning.UnsignXmlDocument(fileName);
			// Only the project's own state was checked. The data source files below are unsigned
			// whatever their current state.
			Document.IsSigned = false;

			// Unsign project's data sources
			foreach (DataSourceSettings ds in Document.DataSources)
			{
				// fileName is reused here, so after the loop it holds the last data source's
				// absolute path.
				fileName = Document.ConvertFileToAbsolute(ds.FileName);
				xmlSigning.UnsignXmlDocument(fileName);
			}

			// Refresh caption
			Document.NotifyProjectFileNameChanged();
		}
	}
}
