/*
 * Holds the settings of a DDM clipping file, a path and a UTM zone, for editing in a property
 * grid. The path is normalised when it is assigned and is also used as the display text.
 */
using System;

namespace Bratetia.Image
{
    using Bratetia.Globalization;
    using Bratetia.SimpleControls;
    using System.ComponentModel;

    public class DdmFile : GlobalizedObject
    {
        #region Campos
        private string ruta;
        /// <summary>
        /// Stays at zone 30 until the grid or code assigns another value.
        /// </summary>
        private short huso = 30;

        #endregion

        #region Constructores
        public DdmFile()
        {
        }
        #endregion

        #region Propiedades Públicas
        [Editor(typeof(Bratetia.SimpleControls.FileNameTypeEditorEx), typeof(System.Drawing.Design.UITypeEditor))]
        [Description(@"Ruta del fichero de extensión 'DDM' que contine las capas de recortes.")]
        [DisplayName("1.- Ruta (*.DDM)")]
        [Browsable(true)]
        [Category("Atributos")]
        public string PathDDM
        {
            get { return this.ruta; }
            set
            {
                this.ruta = value;
                if (this.ruta != null)
                {
                    // Stored in upper case with outer spaces removed, so " c:/datos/a.ddm" becomes
                    // "C:/DATOS/A.DDM"; a null value stays null.
                    this.ruta = this.ruta.ToUpper().Trim();
                }
            }
        }

        [Browsable(true)]
        [DisplayName("2.- Huso")]
        [Category("Atributos")]
        [Description("Huso Utm del fichero DDM.")]
        public short Huso
        {
            get { return this.huso; }
            set { this.huso = value; }
        }
        #endregion

        #region Otros
        public override string ToString()
        {
            // A file with no path shows as an empty string rather than null.
            if (this.ruta == null)
            {
                return "";
            }
            else
            {
                return this.ruta;
            }
        }
        #endregion
    }
}
