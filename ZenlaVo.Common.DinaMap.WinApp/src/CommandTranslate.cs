/*
 * Starts DictionaryEditor.exe from the application's startup folder so the translation dictionary
 * can be edited. The command saves the current dictionary, opens the editor on the quoted
 * dictionary path, and reloads the dictionary when the editor exits.
 */
#region

using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Globalization;

#endregion

namespace ZenlaVo.Common.DinaMap.WinApp
{
    public class CommandTranslate : CommandBase
    {
        #region Mensajes traducibles

        private static string MSG_FileDoesNotExist = "No existe el archivo";
        private static string MSG_Description = "Inicia el editor de diccionarios para traducir la aplicación";

        /// <summary>
        /// Field initializers run before this body, and both finish before any instance constructor
        /// reads MSG_Description.
        /// </summary>
        static CommandTranslate()
        {
            Helpers.TranslateMessages<CommandTranslate>();
        }

        #endregion

        public CommandTranslate(ICommandManager commandManager, IFramework framework)
            : base(commandManager)
        {
            Description = MSG_Description;
            // When the preferences report a functional limitation, the command is both disabled
            // and hidden.
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // Obtiene la ruta y comprueba si el archivo existe
            string exeFile = Path.Combine(Application.StartupPath, "DictionaryEditor.exe");
            // If the executable is missing, an error naming the full path is shown and nothing is
            // saved or started.
            if (!File.Exists(exeFile))
            {
                Util.ErrorMsg(MSG_FileDoesNotExist + " " + exeFile);
                return;
            }

            // Guarda el diccionario
            Translator.SaveDictionary();

            // Obtiene la ruta al archivo del diccionario
            string dictionaryFileToTranslate = "\"" + Translator.GetDictionaryFile() + "\"";

            // Ejecuta el traductor y carga el diccionario ya modificado al terminar
            var p = new Process();
            p.Exited += proc_Exited;
            // Without EnableRaisingEvents set to true, Exited is never raised and the edited
            // dictionary would not be reloaded.
            p.EnableRaisingEvents = true;
            p.StartInfo.FileName = exeFile;
            // The path is wrapped in quotes so that a path containing spaces reaches the editor as
            // a single argument.
            p.StartInfo.Arguments = dictionaryFileToTranslate;
            p.Start();
        }

        private static void proc_Exited(object sender, System.EventArgs e)
        {
            // The dictionary is reloaded whatever exit code the editor returns.
            Translator.LoadDictionary();
        }
    }
}
