/*
 * A polyline entity made of arc segments, each with its own labels, plus labels for the whole
 * line, belonging to one theme. In binary form it is the base entity data followed by the theme
 * ID.
 */
using System.Collections.Generic;
using System.IO;
using ZenlaVo.Common.DinaMap;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XPoliLinea : XEntidad
    {
        private XTema tema;
        public XPoliLinea(XMapa mapa)
        {
            Mapa = mapa;
            ListEtiq = new List<XTexto>();
            ListArcPolPL = new List<XArcPolPL>();
        }
        public List<XArcPolPL> ListArcPolPL { get; set; }
        public List<XTexto> ListEtiq { get; set; }

        public XTema Tema
        {
            get
            {
                return tema;
            }

            set
            {
                // Salva is called before the new theme is stored. ReadFrom assigns the field
                // directly and skips this call.
                Salva();
                tema = value;
            }
        }

        public double Long { get; set; }


        public XTexto Nombre { get; set; }



        #region Lectura y escritura

        internal void ReadFrom(BinaryReader br)
        {
            //lectura en binario
            base.ReadFrom(br);
            int idt = br.ReadInt32();
            // The SortedList indexer throws KeyNotFoundException when the file names a theme ID
            // the map does not have.
            tema = Mapa.Temas[idt];
        }

        internal void WriteTo(BinaryWriter bw)
        {
            //grabacion en binario
            base.WriteTo(bw);
            bw.Write(Tema.DdmTema.ID);
        }
        #endregion

        public void Inserta(XArcPolPL ap)
        {
            ListArcPolPL.Add(ap);
        }

        /// <summary>
        /// The extent and Long are not derived here.
        /// </summary>
        internal override void RecalculaPropiedades()
        {
        }
    }
}
