/*
 * Shows a fixed-size dialog listing each certificate by the subject of its X.509 form.
 * SelectedCertificate maps the list's selected index back into the array passed to the
 * constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Org.Mentalis.Security.Certificates;

namespace Bratetia.Network
{
    /// <summary>
    /// Lista los certificados del almacén para que el usuario elija con cuál presentarse.
    /// </summary>
    internal class SelectCertificateFromStore : Form
    {
        private ListBox lstCertificados;
        /// <summary>
        /// Kept in the order given so that list entry i is certificate i; the list box itself holds
        /// only subject strings.
        /// </summary>
        private Certificate[] certificados;

        public SelectCertificateFromStore(Certificate[] certs)
        {
            certificados = certs;
            lstCertificados = new ListBox { Dock = DockStyle.Top, Height = 120 };
            foreach (Certificate cert in certs)
                lstCertificados.Items.Add(cert.ToX509().Subject);
            // Preselecting the first entry lets Enter accept it at once; with an empty array
            // nothing is selected, and SelectedCertificate then returns null because the index is
            // -1.
            if (certs.Length > 0)
                lstCertificados.SelectedIndex = 0;
            Button btnOk = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Location = new Point(0x37, 130) };
            Button btnCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(0xb4, 130) };
            Controls.AddRange(new Control[] { lstCertificados, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(320, 164);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Seleccione un certificado";
        }

        public Certificate SelectedCertificate
        {
            // Reads the list's current position each time, so the answer follows whatever entry is
            // selected when it is asked.
            get { return lstCertificados.SelectedIndex < 0 ? null : certificados[lstCertificados.SelectedIndex]; }
        }
    }
}
