/*
 * Fills in a missing spatial index on rows of a change data set, using catalogue tables held by a
 * ProxyServerSql. The constructor finds the default geographic codelist layer and reads its field
 * names. It then collects the administrative codelist identifiers configured for that layer.
 * Finally it loads the layer's features into a table keyed by selector value and geographic code,
 * each entry carrying a Z code computed from its bounding box. UpdateDMod walks the BESANADMOD
 * rows and copies the matching Z code into each row that has no index and whose key and identifier
 * are both known.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.Common;
using System.Security.Cryptography;
using Bratetia.Globalization;
using Bratetia.Geometry;
using Bratetia.Spatial;
using Bratetia.Data.DataUtils;

namespace Bratetia.Data
{
    public class AlphanumericDnixManager
    {
        private ProxyServerSql m_oProxyServerSql;
        private bool multiAlphacodelistAssociation;
        /// <summary>
        /// Describes the default geographic codelist layer; stays null when the catalogue has no
        /// default variable.
        /// </summary>
        private CapaCodelistGeo capageoCodedlist;
        /// <summary>
        /// Maps the IDCOD of each administrative codelist configured for the default layer to its
        /// ID_CAPA; UpdateDMod only tests a row's identifier against its keys.
        /// </summary>
        private Hashtable ht;
        /// <summary>
        /// Feature boxes of the default layer, keyed as selector value, underscore, geographic
        /// code, each holding its Z code; null, like ht, when no default layer is found.
        /// </summary>
        private Hashtable htCapasAdmin;


        public AlphanumericDnixManager(ProxyServerSql ps)
        {
            long capageo = 0;

            m_oProxyServerSql = ps;
            // A result of 0 means there is no default variable, so every lookup stays null and
            // UpdateDMod leaves all rows alone.
            capageo = diGetCapaForCodelist();
            if (capageo != 0)
            {
                // The field must be set before the calls below. diGetCodelistGeo and
                // diGetCapasadministrativas read the id through it rather than through their
                // argument. diGetCodelists needs the field names that diGetCodelistGeo fills in.
                capageoCodedlist = new CapaCodelistGeo(capageo);
                diGetCodelistGeo(capageoCodedlist);
                ht = diGetCapasadministrativas();
                htCapasAdmin = diGetCodelists(capageoCodedlist);
            }

        }

        /// <summary>
        /// Only rows whose index is null or DBNull are touched; rows that already carry an index
        /// keep it.
        /// </summary>
        public void UpdateDMod(System.Data.DataSet dsdmod)
        {
            if (dsdmod.Tables.Contains(Constantes.BESANADMOD) == false) return;
            if (multiAlphacodelistAssociation == true) return;

            System.Data.DataTable dtdmod = dsdmod.Tables[Constantes.BESANADMOD];
            DataRow dr;
            string key;

            foreach (DataRow dtDmodRow in dtdmod.Rows)
            {
                dr = dtDmodRow;

                if (dr[Constantes.BESANINDICE] == System.DBNull.Value || dr[Constantes.BESANINDICE] == null)
                {
                    // This null check also covers ht, because the constructor assigns both lookups
                    // together.
                    if (htCapasAdmin != null)
                    {
                        if (htCapasAdmin.Count != 0)
                        {
                            // Built in the same shape as the keys from diGetCodelists:
                            // CAPA_TEMATICA 12 and COLOSRED 7 give "12_7". A layer without a
                            // selector field stores keys such as "_7", which match only when
                            // CAPA_TEMATICA converts to an empty string.
                            key = Convert.ToString(dr["CAPA_TEMATICA"]) + "_" + Convert.ToString(dr["COLOSRED"]);
                            if (htCapasAdmin.ContainsKey(key) == true)
                            {
                                DatoCapaAdministrativa dca = (DatoCapaAdministrativa)htCapasAdmin[key];
                                if (ht.Contains(dr[Constantes.BESANDCOD_IDENTIFICATIVO].ToString()))
                                {
                                    dr[Constantes.BESANINDICE] = dca.ZIndex;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds an XBox from the two corners and returns the Z code that the shared Spatial.Index
        /// instance assigns to it.
        /// </summary>
        private static double GetZCode(string nombreTablaAdminiBounds, string columnaCodAdminInBounds, double X1, double Y1, double X2, double Y2)
        {
            XBox abox = new XBox(Convert.ToDouble(X1), Convert.ToDouble(Y1), Convert.ToDouble(X2), Convert.ToDouble(Y2));
            Bratetia.Spatial.Index oIndex = Bratetia.Spatial.Index.GetInstance();
            return oIndex.ZCode(abox);
        }


        /// <summary>
        /// Returns the ID_CAPA of the first GE_DT_VARIABLE row flagged PORDEFECTO = 1, or 0 when
        /// there is none; with several flagged rows, the first in the Select result wins.
        /// </summary>
        private long diGetCapaForCodelist()
        {
            DataRow[] drs = m_oProxyServerSql.dsCatalogos.Tables["GE_DT_VARIABLE"].Select("PORDEFECTO != null AND PORDEFECTO = 1");
            if (drs.Length > 0)
            {
                return Convert.ToInt64(drs[0]["ID_CAPA"]);
            }

            return 0;
        }

        /// <summary>
        /// Completes cla from the catalogue: the layer name, the geographic field id and name
        /// through GE_DT_VARIABLE and GE_DT_CAMPO, and the selector field when SELECTOR_CAMPO is
        /// set. A missing codelist or variable row raises an Exception, and a missing GE_DT_CAMPO
        /// row fails on the [0] index. Without a selector, nombreCampoSelector stays empty, which
        /// diGetCodelists treats as having no selector.
        /// </summary>
        private void diGetCodelistGeo(CapaCodelistGeo cla)
        {
            DataRow[] drs = m_oProxyServerSql.dsCatalogos.Tables["GE_DT_TEMATICOS_CODELIST"].Select("ID_CODELIST = " + cla.idCodelistGeo.ToString());
            if (drs == null || drs.Length == 0)
            {
                throw new Exception("Error");
            }
            cla.nomCapaGeo = Convert.ToString(drs[0]["NOMCOD"]);
            DataRow[] drsGeo = m_oProxyServerSql.dsCatalogos.Tables["GE_DT_VARIABLE"].Select("ID_CAPA = " + capageoCodedlist.idCodelistGeo);
            if (drsGeo == null || drsGeo.Length == 0)
            {
                throw new Exception("Error");
            }
            cla.campoGeo = Convert.ToInt64(drsGeo[0]["ID_CAMPO"]);
            cla.nombreCampoGeo = m_oProxyServerSql.dsCatalogos.Tables["GE_DT_CAMPO"].Select("ID_CAMPO = " + drsGeo[0]["ID_CAMPO"].ToString())[0]["NOMCAMPO"].ToString();
            if (drsGeo[0]["SELECTOR_CAMPO"] != System.DBNull.Value)
            {
                if (drsGeo[0]["SELECTOR_CAMPO"] != null)
                {
                    cla.campoSelector = Convert.ToInt64(drsGeo[0]["SELECTOR"]);
                    cla.nombreCampoSelector = m_oProxyServerSql.dsCatalogos.Tables["GE_DT_CAMPO"].Select("ID_CAMPO = " + drsGeo[0]["SELECTOR"].ToString())[0]["NOMCAMPO"].ToString();
                }
            }
        }

        /// <summary>
        /// Keeps each administrative codelist whose layer has a GE_DT_TEMATICOS row with CONFIG
        /// equal to the default layer id. Hashtable.Add throws if two kept rows share an IDCOD.
        /// </summary>
        private Hashtable diGetCapasadministrativas()
        {
            // Nos recorremos la tabla GE_DT_TEMATICOS y la CODELIST y obtenemos las capas
            Hashtable ht = new Hashtable();
            DataRow[] drs = m_oProxyServerSql.dsCatalogos.Tables["GE_DT_TEMATICOS_CODELIST"].Select("TIPO_CODELIST = 1");    // tipo_codelist = 1 capas administrativas
            for (int i = 0; i < drs.Length; i++)
            {
                DataRow[] drsCapa = m_oProxyServerSql.dsCatalogos.Tables["GE_DT_TEMATICOS"].Select("ID_CAPA = " + drs[i]["ID_CAPA"].ToString() + " AND CONFIG = " + capageoCodedlist.idCodelistGeo.ToString());
                if (drsCapa.Length > 0)
                {
                    ht.Add(drs[i]["IDCOD"].ToString(), System.Convert.ToInt64(drs[i]["ID_CAPA"]));
                }
            }

            return ht;
        }

        /// <summary>
        /// Keys every feature that has all four bounding-box values by selector value and
        /// geographic code. Rows with any null or DBNull corner are skipped, and when two rows
        /// share a key the first one wins.
        /// </summary>
        private Hashtable diGetCodelists(CapaCodelistGeo cla)
        {
            Hashtable ht = new Hashtable();

            DataTable dt = this.diGetFeatures(capageoCodedlist.nomCapaGeo, capageoCodedlist.idCodelistGeo);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dtrow = dt.Rows[i];
                if (dtrow["MIN_X"] != null)
                {
                    if (dtrow["MIN_X"] != System.DBNull.Value)
                    {
                        if (dtrow["MIN_Y"] != null)
                        {
                            if (dtrow["MIN_Y"] != System.DBNull.Value)
                            {
                                if (dtrow["MAX_X"] != null)
                                {
                                    if (dtrow["MAX_X"] != System.DBNull.Value)
                                    {
                                        if (dtrow["MAX_Y"] != null)
                                        {
                                            if (dtrow["MAX_Y"] != System.DBNull.Value)
                                            {
                                                double x1, y1, x2, y2;
                                                x1 = Convert.ToInt64(dtrow["MIN_X"]);
                                                y1 = Convert.ToInt64(dtrow["MIN_Y"]);
                                                x2 = Convert.ToInt64(dtrow["MAX_X"]);
                                                y2 = Convert.ToInt64(dtrow["MAX_Y"]);
                                                // The Z code is computed here, once per feature,
                                                // inside the DatoCapaAdministrativa constructor.
                                                DatoCapaAdministrativa dca = new DatoCapaAdministrativa(cla.nombreCampoGeo, cla.nombreCampoSelector, x1, y1, x2, y2);
                                                string valorSelector = cla.nombreCampoSelector.Length == 0 ? "" : dtrow[cla.nombreCampoSelector].ToString();
                                                if (ht.Contains(valorSelector + "_" + dtrow[cla.nombreCampoGeo].ToString()) == false)
                                                {
                                                    ht.Add(valorSelector + "_" + dtrow[cla.nombreCampoGeo].ToString(), dca);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ht;
        }

        /// <summary>
        /// Requests a changes data set for the single codelist id, with empty filter arrays and the
        /// current time, and returns its first table.
        /// </summary>
        private DataTable diGetFeatures(string nomcapa, long idCodelist)
        {
            return m_oProxyServerSql.GetChangesDataSet(new long[] { idCodelist }, new string[0], new string[0], DateTime.Now, null, null, 0).Tables[0];
        }

        /// <summary>
        /// Bounding box of one feature of the default layer plus the Z code derived from it, which
        /// UpdateDMod copies into rows.
        /// </summary>
        public class DatoCapaAdministrativa
        {
            public double MinX;
            public double MinY;
            public double MaxX;
            public double MaxY;
            public double ZIndex;
            public string columna = "";
            public string columnaSelectora = "";

            public DatoCapaAdministrativa(string col, string selector, double x1, double y1, double x2, double y2)
            {
                columna = col;
                columnaSelectora = selector;
                MinX = x1;
                MinY = y1;
                MaxX = x2;
                MaxY = y2;
                ZIndex = GetZCode(selector, col, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// Default geographic codelist layer: the constructor supplies its id and diGetCodelistGeo
        /// fills in the names and field ids.
        /// </summary>
        public class CapaCodelistGeo
        {
            public long idCodelistGeo;
            public long campoGeo;
            public long campoSelector;
            public string nomCapaGeo = "";
            public string nombreCampoGeo = "";
            public string nombreCampoSelector = "";

            public CapaCodelistGeo(long capageo)
            {
                idCodelistGeo = capageo;
            }
        }

    }
}
