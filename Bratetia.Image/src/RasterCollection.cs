using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Bratetia.SimpleControls;

namespace Bratetia.Image
{
    /// <summary>
    /// Raster files of an image. New rasters are picked as files; each one is read for its extent,
    /// zone and guide-map key.
    /// </summary>
    public class RasterCollection : CollectionBase, IEditableCollection
    {
        [Browsable(false)]
        public string Caption
        {
            get { return "Ficheros Raster"; }
        }

        public Raster this[int index]
        {
            get { return (Raster)List[index]; }
        }

        public int Add(Raster value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// sender is the Image that owns the collection.
        /// </summary>
        public object[] SelectItems(object sender)
        {
            Image image = (Image)sender;
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Multiselect = true;
                dlg.Filter = "Ficheros raster (*.ecw)|*.ecw|Todos los ficheros|*.*";
                if (dlg.ShowDialog() != DialogResult.OK)
                    return null;
                object[] rasters = new object[dlg.FileNames.Length];
                for (int i = 0; i < rasters.Length; i++)
                {
                    Raster r = new Raster();
                    image.ApplyRasterInfo(r, dlg.FileNames[i]);
                    rasters[i] = r;
                }
                return rasters;
            }
        }
    }
}
