#region

using System.Windows.Forms;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
    /// <summary>
    /// Diálogo de selección de directorio, con la forma de un diálogo de ficheros: InitialDirectory,
    /// Title, FileName y FileNames. Se apoya en FolderBrowserDialog, que elige un solo directorio,
    /// así que FileNames contiene el elegido aunque Multiselect esté activo.
    /// </summary>
    public class FolderSelectDialog
    {
        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        public bool Multiselect { get; set; }

        public string FileName { get; private set; }

        public string[] FileNames
        {
            get { return string.IsNullOrEmpty(FileName) ? new string[0] : new[] {FileName}; }
        }

        /// <summary>
        /// Muestra el diálogo; devuelve true si el usuario aceptó un directorio.
        /// </summary>
        public bool ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog {Description = Title, SelectedPath = InitialDirectory ?? "", ShowNewFolderButton = true})
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
