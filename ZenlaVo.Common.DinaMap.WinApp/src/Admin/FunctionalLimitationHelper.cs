/*
 * Writes a SignablePreferences file holding the functional limitation flag into a folder the user
 * picks, signs it, and then tells the user where to copy it. Both limitation commands call it,
 * passing true or false.
 */
namespace ZenlaVo.Common.DinaMap.WinApp.Admin
{
	using System.IO;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Xml;
	using ZenlaVo.Common.DinaMap.WinForms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.Preferences;

	public static class FunctionalLimitationHelper
	{
		private static string MSG_SelectFolder = "Seleccione una carpeta para copiar el archivo de configuración.";
		private static string MSG_FileSaved = "Se ha salvado el archivo";
		private static string MSG_CopyFile = "Copie este archivo en la carpeta\n\n    D:\\Documents and Settings\\All Users\\Datos de programa\\ApoGes \n\n" +
				"del ordenador que desea configurar.";

		static FunctionalLimitationHelper()
		{
			Helpers.TranslateMessages(typeof(FunctionalLimitationHelper));
		}


		/// <summary>
		/// A null or empty result from the folder browser, as when the dialog is cancelled, returns
		/// before any file is created.
		/// </summary>
		public static void SaveSignablePreferences(IXmlSigning xmlSigning, bool functionalLimitation)
		{
			string folder = Util.GetFolderBrowser(MSG_SelectFolder);
			if (string.IsNullOrEmpty(folder))
				return;

			// The file name is fixed, so every run targets the same name inside the chosen folder.
			string fullName = Path.Combine(folder, "SignablePreferences.config");
			SignablePreferences prefs = new SignablePreferences();
			prefs.FunctionalLimitation = functionalLimitation;

			new XmlSerialization().SerializeToFile(prefs, fullName);
			// The file is signed after serialization, so the signature is applied to the content
			// just written.
			xmlSigning.SignXmlDocument(fullName);
			Util.InfoMsg(MSG_FileSaved + " " + fullName + ".\n\n" + MSG_CopyFile);
		}
	}
}
