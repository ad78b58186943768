/*
 * Saves the current application preferences to a .preferences file beside the project file. It
 * refuses when the project has no file name or when that file already exists, and it reports each
 * outcome in a message box.
 */
using System.IO;
using System;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    public class CommandCreateProjectPreferences : CommandUI
    {
        static string MSG_NoNamedProject = "Asigne un nombre al proyecto para poder salvar las opciones de la aplicación.";
        static string MSG_PreferencesSaved = "Las opciones de la aplicación para este proyecto se han salvado en el archivo '{0}'.";
        static string MSG_FileExists = "Ya existe el archivo de opciones para el proyecto '{0}'.";

        /// <summary>
        /// Runs once, before the class is first used, so the type is handed to TranslateMessages
        /// before any MSG_ text is shown.
        /// </summary>
        static CommandCreateProjectPreferences()
        {
            Helpers.TranslateMessages<CommandCreateProjectPreferences>();
        }

        public CommandCreateProjectPreferences(IFramework framework)
            : base(framework)
        {
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            string projName = Document.ProjectFileName;
            if (String.IsNullOrEmpty(projName))
            {
                Util.ErrorMsg(MSG_NoNamedProject);
                return;
            }
            // ChangeExtension keeps the folder and base name, so city.dmprj gives
            // city.preferences.
            projName = Path.ChangeExtension(projName, "preferences");
            // An existing preferences file is never overwritten; the user has to remove it before
            // saving again.
            if (File.Exists(projName))
            {
                Util.ErrorMsg(MSG_FileExists, projName);
                return;
            }

            Framework.PreferencesManager.SavePreferences(projName);
            Util.InfoMsg(MSG_PreferencesSaved, projName);
        }
    }
}
