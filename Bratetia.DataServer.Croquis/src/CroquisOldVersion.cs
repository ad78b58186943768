/*
 * Converts sketch data held in a DataSet: every table is copied, and each table with a CROQUIS
 * column gets a DN_GEOM column with rebuilt geometry strings. TraduceFicheroCroquis drives the
 * work. ExtractLineaCroquis cuts the text after the first '|' into segments, and SeparaLinea with
 * ConvertLineaCroquis rebuilds each segment from its counts and coordinates. A sketch with several
 * segments is spread over duplicated rows, one segment per row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.Specialized;

namespace Bratetia.DataServer.Croquis
{
    public static class CroquisOldVersion
    {

        /// <summary>
        /// Builds its result from copies made with DataTable.Copy. Rows whose CROQUIS is empty or
        /// null get an empty DN_GEOM.
        /// </summary>
        public static DataSet TraduceFicheroCroquis(DataSet ds)
        {
            DataSet newDS = new DataSet();
            //Recorremos todas las tablas
            foreach (DataTable table in ds.Tables)
            {
                newDS.Tables.Add(table.Copy());
                //Recorremos las columnas para encontrar Croquis;
                foreach (DataColumn column in table.Columns)
                {
                    if (column.ColumnName=="CROQUIS")
                    {
                       // A second copy gets the DN_GEOM column. At the end it replaces the plain
                       // copy added above under the same table name.
                       DataTable newTable=table.Copy();
                       //CROQUIS IGUAL A '' o null hay que poner en DN_GEOM ''

                       newTable.Columns.Add("DN_GEOM");
                       // The bound comes from the source table, so rows appended to newTable for
                       // extra segments are not visited again.
                       for (int i = 0; i < table.Rows.Count; i++)
                       {
                           DataRow row=newTable.Rows[i];
                           string croquis =row["CROQUIS"].ToString();
                           if (croquis !=""){
                                                   
                               //1º los geometrias Croquis son  númeroCaracteres;Xsuperior;Ysuperior;Xinferior;Yinferior|formato caracteristico Croquis
                               string[] croquisSplit = croquis.Split('|');
                               // The first '|' section, split by ';', supplies croquisCoor[1] for
                               // every DN_GEOM prefix. A CROQUIS with no '|' makes
                               // ExtractLineaCroquis index past the array.
                               string[] croquisCoor = croquisSplit[0].Split(';');
                               StringCollection linCroquis = ExtractLineaCroquis(croquisSplit, croquisCoor);
                               for (int j = 0; j < linCroquis.Count; j++)
                               {

                                   // The prefix's first field is always written as "2". For
                                   // example, header "7;15" and segment "1;2;10;20;30;40;" give
                                   // "2;15|1;2;10;20;30;40;".
                                   croquisCoor[0] = "2";
                                   if (j > 0)//Ponemos cada geometría en una linea
                                   {
                                       DataRow difRow = newTable.Rows.Add();
                                       for (int k = 0; k < row.ItemArray.Length; k++)
                                       {
                                           difRow[k] = row[k];
                                       }
                                       difRow["DN_GEOM"] = croquisCoor[0] + ";" + croquisCoor[1] + "|" + linCroquis[j];
                                   }
                                   else
                                   {
                                       row["DN_GEOM"] = croquisCoor[0] + ";" + croquisCoor[1] + "|" + linCroquis[j];
                                   }
                               }

                           }
                           else
                           {
                               row["DN_GEOM"] = "";
                           
                           }

                       }
                       
                       // Removing by name and then adding swaps the earlier plain copy for the
                       // version with DN_GEOM. Copy keeps the table name, so the name matches.
                       newDS.Tables.Remove(newTable.TableName);
                       newDS.Tables.Add(newTable);
                    }
                }

            }
            return newDS;
        }

        /// <summary>
        /// Consumes s1[1] one segment at a time until it is empty and returns the segments in
        /// order. s1 is the caller's array, so its element 1 ends up empty there too.
        /// </summary>
        private static StringCollection ExtractLineaCroquis(string[] s1, string[] s2)
        {
            // Both values must parse as 16-bit integers, or Convert throws and the whole
            // translation fails.
            int xSup = System.Convert.ToInt16(s2[1]);
            int ySup = System.Convert.ToInt16(s1[1].Split(';')[0]);

            StringCollection sgLinea = new StringCollection();
            int croquis =0;
            

            //El substring puede ser {tipoEntidad;númeroPuntos;x1;y1;x2;y2;x3;y3;x4;y4;device;rgb} o {númeroEntidades;númeroPuntos;x1;y1;x2;y2;x3;y3;x4;y4;x5;y5;x6;y6;x7;y7;device;rgb}
            while (s1[1] != "")
            {
                string[] tipoElem = s1[1].Split(';');
                // A numeric third field gives mode 0, where counts are read from fields 1 and 2. A
                // non-numeric or missing third field gives mode 1, where counts start at field 0.
                try
                {
                    croquis = 0;
                    System.Convert.ToInt16(tipoElem[2]);
                   
                }
                catch
                {
                    croquis = 1;
                    
                }


                string linea = SeparaLinea(s1[1],croquis);
                if (croquis==0)
                {
                    // Removes linea.Length + 1 characters. If fewer than two characters would
                    // remain, the rest is dropped and the loop ends.
                    if (linea.Length + 3 <= s1[1].Length)
                        s1[1] = s1[1].Remove(0, linea.Length + 1);
                    else
                        s1[1] = "";
                }
                else
                {
                    // Removes one character less than linea. The remainder is kept only if at
                    // least four characters would be left.
                    if (linea.Length + 2 < s1[1].Length)//miramos H
                        s1[1] = s1[1].Remove(0, linea.Length - croquis);
                    else
                        s1[1] = "";
                }


                //while queda string
                sgLinea.Add(linea);



            }


            return sgLinea;
      
        }

        /// <summary>
        /// Maps mode 0 to start index 1 and any other mode to 0. The null passed as linea is
        /// overwritten inside.
        /// </summary>
        private static string SeparaLinea(string lineaCroquis,int numCroquis)
        {
            string strLineaRes=null;
            if (numCroquis == 0)
            {
            //Croquis normal
                strLineaRes= ConvertLineaCroquis(lineaCroquis, strLineaRes, 1);
            }
            else
            {
                strLineaRes = ConvertLineaCroquis(lineaCroquis, strLineaRes, 0);
            
            }
            return strLineaRes;
        
        }

        /// <summary>
        /// Starting at index n, lin[n] is the entity count and lin[n+1] the point count, and each
        /// point adds two values. For example, n=0 and "1;2;10;20;30;40" give "1;2;10;20;30;40;".
        /// </summary>
        private static string ConvertLineaCroquis(string lineaCroquis,string linea,int n)
        {
            
            string[] lin = lineaCroquis.Split(';');
            
            linea = lin[n] + ";" + lin[n+1];

            int num2 = System.Convert.ToInt16(lin[n+1]);//geometrias de cada entidad poligonal;
            int num1 = System.Convert.ToInt16(lin[n]);//numero de entidades poligonales;
            int k = n+ 2;
            for (int i = 0; i < num1; i++)
            {
                for (int j = 0; j < num2 * 2; j++)//poner geometría
                {
                    linea = linea + ";" + lin[k];
                    k++;
                }
                // With several entities, the next entity's point count is read from lin[k + i]
                // before its coordinates are copied.
                if (num1 > 1)//logitud de poligonos individualizados
                {
                    if (i < num1 - 1)
                        num2 = System.Convert.ToInt16(lin[k + i].ToString());
                }

            }
            // Appends num1 - 1 further values after the coordinates. The result always ends with
            // ';'.
            for (int i = 0; i < num1 - 1; i++)//separar los poligonos en la linea del croquis
            { linea = linea + ";" + lin[k + i]; }

            return linea + ";";
        
        }




    }
}
