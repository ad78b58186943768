/*
 * Holds a project definition: tolerance, unit names and factor, highest layer and theme IDs, four
 * directory strings, layers, themes and layer-to-theme pairs. ReadFrom and WriteTo handle this
 * body, which XMapa embeds in map files after the map header. Open and Save add a leading Header
 * string for a standalone project file and use BinaryReader's default UTF-8 encoding.
 * CheckCompatible decides whether another project's maps can be loaded against this one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XProyecto
    {
        double m_tol;
        string m_unidades;
        string m_unidades2;
        double m_factorUni;

        int m_maxIdCapa;
        int m_maxIdTema;

        string m_dirmap;
        string m_dirsal;
        string m_dirimp;
        string m_dirras;

        public XProyecto()
        {
            this.CapasDeTemas = new SortedList<int, List<int>>();
            Temas = new SortedList<int, DdmTema>();
            Capas = new SortedList<int, DdmCapa>();
            m_unidades = "";
            m_unidades2 = "";
        }

        public override string ToString()
        {
            return FileName;
        }

        #region Propiedades

        public string FileName { get; set; }

        public string Header { get; set; }

        public string HD { get; set; }

        public SortedList<int, DdmCapa> Capas { get; private set; }

        public SortedList<int, DdmTema> Temas { get; private set; }

        public SortedList<int, List<int>> CapasDeTemas { get; private set; }
        #endregion

        #region Lectura y escritura
        public void Open(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                Header = br.ReadString();
                ReadFrom(br);
                FileName = fileName;
            }
        }

        public void Save()
        {
            using (FileStream fs = new FileStream(FileName, FileMode.Create))
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                bw.Write(Header);
                WriteTo(bw);
            }
        }

        /// <summary>
        /// The field order must match WriteTo exactly. The units string holds three colon-joined
        /// fields, read with successive ExtraeCampo calls on the same ref string. A field of "-"
        /// leaves the current value in place, which is an empty string or 0 on a new instance. For
        /// example, "m:-:1.5" sets m_unidades to "m", keeps m_unidades2, and sets the factor to
        /// 1.5.
        /// </summary>
        public void ReadFrom(BinaryReader br)
        {
            HD = br.ReadString();
            m_tol = br.ReadDouble();
            string unidades = br.ReadString();
            string campo;
            campo = Global.ExtraeCampo(ref unidades);
            if (campo != "-")
            {
                m_unidades = campo;
            }
            campo = Global.ExtraeCampo(ref unidades);
            if (campo != "-")
            {
                m_unidades2 = campo;
            }
            campo = Global.ExtraeCampo(ref unidades);
            if (campo != "-")
            {
                // The factor is parsed with the invariant culture, matching WriteTo, which always
                // writes '.' as the decimal separator.
                m_factorUni = double.Parse(campo, CultureInfo.InvariantCulture);
            }
            m_maxIdCapa = br.ReadInt32();
            m_maxIdTema = br.ReadInt32();
            m_dirmap = br.ReadString();
            m_dirsal = br.ReadString();
            m_dirimp = br.ReadString();
            m_dirras = br.ReadString();
            // Clearing first means a second read replaces the contents instead of merging. A
            // repeated key inside one file makes Add throw.
            Capas.Clear();
            int numc = br.ReadInt32();
            for (int i = 0; i < numc; i++)
            {
                int key = br.ReadInt32();
                DdmCapa lyr = new DdmCapa(key);
                lyr.ReadFrom(br);
                Capas.Add(key, lyr);
            }
            Temas.Clear();
            numc = br.ReadInt32();
            for (int i = 0; i < numc; i++)
            {
                int key = br.ReadInt32();
                DdmTema item = new DdmTema(key);
                item.ReadFrom(br);
                this.Temas.Add(key, item);
            }
            // The file stores flat (layer, theme) pairs, which are grouped here by layer. Each
            // list is then sorted so that Compare can match lists element by element no matter
            // what order the pairs had in the file.
            CapasDeTemas.Clear();
            numc = br.ReadInt32();
            for (int i = 0; i < numc; i++)
            {
                int kcapa = br.ReadInt32();
                int ktema = br.ReadInt32();
                List<int> lTemas;
                if (!CapasDeTemas.TryGetValue(kcapa, out lTemas))
                {
                    CapasDeTemas[kcapa] = lTemas = new List<int>();
                }
                lTemas.Add(ktema);
            }
            foreach (List<int> lTemas in CapasDeTemas.Values)
            {
                lTemas.Sort();
            }
        }

        public void WriteTo(BinaryWriter wr)
        {
            wr.Write(HD);
            wr.Write(m_tol);
            string strunidades = string.IsNullOrEmpty(m_unidades) ? "-" : m_unidades;
            string strunidades2 = string.IsNullOrEmpty(m_unidades2) ? "-" : m_unidades2;
            // ToString uses the current culture, so a local separator is replaced with '.'. For
            // example, "1,5" becomes "1.5", which ReadFrom parses with the invariant culture.
            string strfactor = m_factorUni.ToString();
            string decsep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (decsep!=".")
            {
                strfactor = strfactor.Replace(decsep, ".");
            }
            wr.Write(strunidades + ":" + strunidades2 + ":" + strfactor);
            wr.Write(m_maxIdCapa);
            wr.Write(m_maxIdTema);
            wr.Write(m_dirmap);
            wr.Write(m_dirsal);
            wr.Write(m_dirimp);
            wr.Write(m_dirras);

            wr.Write(this.Capas.Count);
            foreach (DdmCapa lyr in this.Capas.Values)
            {
                wr.Write(lyr.ID);
                lyr.WriteTo(wr);
            }
            wr.Write(this.Temas.Count);
            foreach (DdmTema item in this.Temas.Values)
            {
                wr.Write(item.ID);
                item.WriteTo(wr);
            }
            // The pair count is written first, as the total across all lists, because ReadFrom
            // expects one count followed by flat pairs.
            int nlineas = 0;
            foreach (List<int> lTemas in this.CapasDeTemas.Values)
            {
                nlineas += lTemas.Count;
            }

            wr.Write(nlineas);
            foreach (KeyValuePair<int, List<int>> kpctema in this.CapasDeTemas)
            {
                int kcapa = kpctema.Key;
                foreach (int ktema in kpctema.Value)
                {
                    wr.Write(kcapa);
                    wr.Write(ktema);
                }
            }
        }

        public void Close()
        {

        }

        #endregion

        #region Comparación
        /// <summary>
        /// Any two projects that pass CheckCompatible are equal, even if they differ in tolerance,
        /// units or directories.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is XProyecto)
            {
                return CheckCompatible(obj as XProyecto, out string reason);
            }
            return base.Equals(obj);
        }
        #endregion
        /// <summary>
        /// The == test is reference equality, since this class defines no operator. A different HD
        /// fails at once. Otherwise every layer and theme of pry must exist here, each theme with
        /// the same topology, and the layer-to-theme maps must match exactly. Extra layers or
        /// themes here do not fail by themselves. Each problem is appended to reason on its own
        /// line, and an empty reason means compatible.
        /// </summary>
        internal bool CheckCompatible(XProyecto pry, out string reason)
        {
            reason = "";
            //el idmapa y el idm no es necesario que coincidan
            if (this == pry)
            {
                return true;
            }
            //comprobar capas y temas que todos están
            if (HD != pry.HD)
            {
                reason = "Las versiones de los proyectos no son compatibles.";
                return false;
            }

            foreach (DdmCapa lyr in pry.Capas.Values)
            {
                if (!Capas.ContainsKey(lyr.ID))
                {
                    reason += "\n - La capa " + lyr.Nombre + " no existe";
                }
            }
            foreach (DdmTema item in pry.Temas.Values)
            {
                if (!Temas.TryGetValue(item.ID, out DdmTema tema))
                {
                    reason += "\n - El tema " + item.Nombre + " no existe";
                }
                else if (item.Topo != tema.Topo)
                {
                    reason += "\n - El tipo de topología del tema " + item.Nombre + " ha cambiado";
                }
            }
            if (!Compare(this.CapasDeTemas, pry.CapasDeTemas))
            {
                reason += "\n - La definición de temas no es compatible";
            }
            return (reason == "");
        }



        /// <summary>
        /// Requires the same number of layers, every key of temas1 present in temas2, and equal
        /// theme lists for each key. The lists are sorted on read, so comparing them in order is
        /// enough.
        /// </summary>
        static private bool Compare(SortedList<int, List<int>> temas1, SortedList<int, List<int>> temas2)
        {
            if (temas1.Count != temas2.Count)
            {
                return false;
            }
            foreach (KeyValuePair<int, List<int>> kpt in temas1)
            {
                List<int> lt1 = kpt.Value;
                if (!temas2.TryGetValue(kpt.Key, out List<int> lt2))
                {
                    return false;
                }
                if (!Compare(lt1, lt2))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Compare(List<int> list1, List<int> list2)
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                if (list1[i] != list2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
