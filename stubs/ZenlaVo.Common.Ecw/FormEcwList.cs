// Stand-in for FormEcwList of the ECW/JPEG 2000 wrapper (ECW SDK not available): a plain dialog choosing
// a folder of .ecw/.jp2 images; it lists the images whose .geo file can be read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZenlaVo.Common.Ecw
{
    public class FormEcwList : Form
    {
        private readonly TextBox textFolder = new TextBox { Dock = DockStyle.Top };
        private readonly ListBox listImages = new ListBox { Dock = DockStyle.Fill };

        public string ImageFolder { get; private set; }
        public IList<GeoInfo> GeoInfos { get; private set; }

        public FormEcwList()
        {
            Text = "Imágenes Ecw/Jp2";
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            var buttonOk = new Button { Text = "Aceptar", DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
            var buttonBrowse = new Button { Text = "Carpeta..." };
            buttonBrowse.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        textFolder.Text = dialog.SelectedPath;
            };
            textFolder.TextChanged += (s, e) => ListImages();
            buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOk, buttonBrowse });
            Controls.Add(listImages);
            Controls.Add(textFolder);
            Controls.Add(buttons);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        private void ListImages()
        {
            ImageFolder = textFolder.Text;
            GeoInfos = new List<GeoInfo>();
            if (Directory.Exists(ImageFolder))
                foreach (string file in Directory.GetFiles(ImageFolder, "*.ecw").Concat(Directory.GetFiles(ImageFolder, "*.jp2")))
                {
                    try { GeoInfos.Add(GeoInfo.ReadInfo(file)); }
                    catch (Exception) { }
                }
            listImages.DataSource = GeoInfos.Select(info => info.ImageFileName + " (SRID " + info.SRID + ")").ToList();
        }
    }
}
