using System;
using System.IO;
using System.Data;
using System.Collections;

namespace Bratetia.Image
{
    using Bratetia.Data;
    using Bratetia.Geometry;
    using Bratetia.DNecw;
    using Bratetia.Globalization;

    // Partial Image: Parte que se encarga de crear un raster buscando el envolvente de la imagen y su huso en el propio raster, y algunos métodos de ResolveData.
    public partial class Image
    {
        // Añade un raster a partir de la ruta
        public void AddRaster(string url)
        {
            Raster r = new Raster();
            ApplyRasterInfo(r, url);
            this.Rasters.Add(r);
        }

        // Completa los datos de un raster a partir de la ruta
        internal void ApplyRasterInfo(Raster r, string url)
        {

            // Asigna la ruta al raster
            r.PathName = url;

            // Asigna el nombre del archivo raster
            r.Name = Path.GetFileNameWithoutExtension(url);

            // Asigna los parámetros de la imagen del raster
            ecwRead(r);

            // Asigna el RegKey de la imagen a través de la localización de la imagen en la capa del raster
            // Asigna "" en caso de no poder calcularse el valor del RegKey
            r.IndexAtribValue = resolveRegKey(r);

        }
        // Método que lee una imagen para ser añadida a la colección de imágenes o para hacer recortes temporales
        // calculará los siguiente:
        //
        // Extensión la imagen, obtenida el fichero raster
        // Huso Utm de la imagen, obtenida del fichero raster
        private static void ecwRead(Raster r)
        {
            try
            {

                string pathEcw = r.PathName;
                EcwNet ecw;
                // Remote paths are rebuilt with forward slashes because Path.GetDirectoryName
                // returns backslashes, or nothing, for URLs.
                if (pathEcw.Contains(@"http://"))
                {
                    string serverPath;
                    serverPath = pathEcw.Substring(0, pathEcw.LastIndexOf("/"));
                    // Si no lo resuelve uso el otro método
                    if (string.IsNullOrEmpty(serverPath))
                    {
                        serverPath = r.PathName.Substring(0, r.PathName.LastIndexOf("/"));
                    }
                    // Sea lo que sea lo convierto en minúsculas
                    serverPath = Translator.T(serverPath.ToLower());
                    string fileName = Path.GetFileName(r.PathName);
                    pathEcw = serverPath + @"/" + fileName;
                }
                ecw = new EcwNet(pathEcw);
                // Only the file's extent and UTM zone are needed, so the image is opened directly
                // instead of through EcwObjectsPool and closed once read.
                if (ecw == null) throw new Exception("Imagen: " + r.PathName + " incorrecta.");

                // Datos de extensión y huso
                r.XBox = new double[] { ecw.X1, ecw.Y1, ecw.X2, ecw.Y2 };
                r.UtmZone = resolveHuso(ecw);

                // Datos completados y cerrado de la imagen aquí
                ecw.Close(true);
            }
            catch (Exception)
            {
                // Any failure, including a bad zone string, is rethrown with the path only; the
                // inner exception is not kept.
                throw new Exception("La Imagen: " + r.PathName + " ha generado una excepción al abrir el fichero.");
            }
        }

        /// <summary>
        /// Reads the UTM zone from the projection text and falls back to 30 when it is missing or
        /// has an unknown form. For the "UTM ZONE " form, the zone is taken from the two characters
        /// at offset 3 of what follows the prefix.
        /// </summary>
        private static short resolveHuso(EcwNet ecw)
        {
            string projection = ecw.Proyeccion;
            if (projection != null)
            {
                if (projection.StartsWith("DATUM, ETRS89, Huso: "))
                {
                    // short.Parse throws on a non-numeric suffix; ecwRead catches this and reports
                    // it as a file-open error.
                    return short.Parse(projection.Replace("DATUM, ETRS89, Huso: ", ""));
                }
            }
            if (projection != null && projection.StartsWith("UTM ZONE "))
            {
                projection = projection.Replace("UTM ZONE ", "");
                short huso = 30;
                if (short.TryParse(projection.Substring(3, 2), out huso))
                {
                    return huso;
                }
            }
            return 30;
        }

        #region ResolveData (Valor del RegKey, buscado en el mapa guía)
        /// <summary>
        /// Finds the guide-map parcel whose column value contains this raster's key. Returns ""
        /// when no layer or column is set or nothing matches, and throws when the guide map returns
        /// no rows, the parcel has no area, or its zone differs.
        /// </summary>
        private string resolveRegKey(Raster r)
        {
            long id = Bratetia.AliasManager.DataAliasManager.GetId(this.Layer);
            if (id <= 0 || this.Column.Length == 0) return "";

            string pathName = Path.GetFileNameWithoutExtension(r.PathName).Trim().ToUpper();
            string vr;
            vr = pathName;
            string[] split = pathName.Split(new char[] { '.' });
            vr = pathName;
            // A name part starting with '#' overrides the key. With "H0512.#A7.X", the key becomes
            // "A7". The first part is skipped.
            for (int i = 1; i < split.Length; i++)
            {
                if (split[i].StartsWith("#"))
                {
                    vr = split[i].Substring(1);
                    break;
                }
            }

            DataTable dt;
            try
            {
                DataDispatcher dispatcher = new DataDispatcher(this.dataConfiguration);
                UtmProjector projector = UtmProjector.GetInstance();
                // The raster box is converted to geographic coordinates before querying the guide
                // map.
                XBox xbox = new XBox(projector.UtmToGeo(r.Box(), r.UtmZone));
                dt = dispatcher.Data(id, xbox);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al intentar ordenar los datos de Sigpac." + ex.Message);
            }

            String s = "Imagen: " + r.PathName + " no se ha encontrado la regKey ó Cod_Sigpac en el mapa guía";

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new Exception(s);
            }
            bool ok = false;
            foreach (DataRow dr in dt.Rows)
            {
                string value = dr[this.Column].ToString().Trim().ToUpper();
                // A column value may list several keys separated by '/'; the whole value, not the
                // matched part, becomes the result.
                var value2 = value.Split(new char[] { '/' });
                ArrayList values = new ArrayList(value2);

                if (values.Contains(vr))
                {
                    vr = value;
                    ok = true;

                    GArea box = (GArea)Unpacker.UnPack(dr);
                    if (box.Surface <= 0.0)
                    {
                        throw new Exception("Imagen: " + r.PathName + ", no tiene superficie");
                    }

                    short huso2 = UtmProjector.GetInstance().GetUtmZone(box.Box);
                    if (huso2 != r.UtmZone)
                    {
                        throw new Exception("Imagen: " + r.PathName + ", no tiene el mismo huso que el mapa guia.");
                    }
                }
            }
            if (!ok) return "";
            return vr;
        }
        #endregion
    }
}
