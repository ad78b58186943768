using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Bratetia.SimpleControls;

namespace Bratetia.Image.WMS
{
    /// <summary>
    /// Layers of a WMS server selected as images. New ones are picked from the layers the
    /// server's capabilities list.
    /// </summary>
    public class WmsImageCollection : CollectionBase, IEditableCollection
    {
        [Browsable(false)]
        public string Caption
        {
            get { return "Imágenes WMS"; }
        }

        /// <summary>
        /// sender is the WmsImageProvider that owns the collection. Layers it already has are not
        /// offered again.
        /// </summary>
        public object[] SelectItems(object sender)
        {
            WmsImageProvider wip = (WmsImageProvider)sender;
            using (Form form = new Form())
            {
                CheckedListBox layers = new CheckedListBox();
                layers.Dock = DockStyle.Fill;
                layers.CheckOnClick = true;
                foreach (string layer in wip.ReadCapabilities().Keys)
                    if (wip.FindImageByName(layer) == null)
                        layers.Items.Add(layer);
                System.Windows.Forms.Button accept = new System.Windows.Forms.Button();
                accept.Text = "Aceptar";
                accept.Dock = DockStyle.Bottom;
                accept.DialogResult = DialogResult.OK;
                form.Text = wip.Name;
                form.Controls.Add(layers);
                form.Controls.Add(accept);
                form.AcceptButton = accept;
                if (form.ShowDialog() != DialogResult.OK)
                    return null;
                List<object> images = new List<object>();
                foreach (string layer in layers.CheckedItems)
                {
                    WmsImage image = new WmsImage();
                    image.Name = layer;
                    images.Add(image);
                }
                return images.ToArray();
            }
        }
    }
}
