/*
 * Lets a property grid choose the personal cache folder through a folder browser dialog and
 * returns a PathDirectoryCache that carries the chosen path.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Bratetia.Data
{
    /// <summary>
    /// Modal property editor that chooses the folder of the personal cache.
    /// </summary>
    public class PathDirectoryTypeEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A null value, or one of another type, gets a new cache with an empty Path, so the
            // dialog then opens with no folder selected.
            PathDirectoryCache cache = value as PathDirectoryCache ?? new PathDirectoryCache();
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = cache.Path;
                // On cancel the original value comes back unchanged, and any new instance made
                // above is dropped.
                if (dlg.ShowDialog() != DialogResult.OK)
                    return value;
                // When value was already a PathDirectoryCache, this changes that same object, and
                // its other settings stay as they were.
                cache.Path = dlg.SelectedPath;
            }
            return cache;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the grid show a button that opens EditValue.
            return UITypeEditorEditStyle.Modal;
        }
    }
}
